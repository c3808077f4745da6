/*
 * Prints from a web page to the default Bluetooth printer in two ways. printHtmlByBT renders HTML
 * in MainActivity.PrintWebView, draws that view into a bitmap and sends the bytes from
 * PrinterCmdUtils.bmpToByte. printDataByBT splits text on tilde tags, swaps each tag for a printer
 * command string through ApplyFormat, and writes the pieces in order. Both find the printer
 * through TorvevanDeviceBlueTooth.getDefaultDevice, open an RFCOMM socket and close it after each
 * job. PrintSetup opens the same device picker used by the Bluetooth bridge.
 */
using System;
using System.Collections.Generic;
using Android.Bluetooth;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Webkit;
using Android.Widget;
using Torvevan;
using Java.Util;
using com.torvevan.inkstone;

namespace Torvevan
{
    public class TorvevanPrinting : JSIBaseClass
    {
        JSValue jsvalue = new JSValue();
        public TorvevanPrinting() : base() { }
        public TorvevanPrinting(WebView webv) : base()
        {
            this.webView = webv;
            this.context = webv.Context;
        }
        
        [Java.Interop.Export("printSetup")]
        [Android.Webkit.JavascriptInterface]
        public void PrintSetup(string callback)
        {
            com.torvevan.inkstone.Logs.Log("==================================");
            com.torvevan.inkstone.Logs.Log("加载打印设置");
            var intent = new Intent(context, typeof(BTExplorerActivity));
            intent.PutExtra("JsCallBack", callback);
            MainActivity.StartActivityForResult(intent, 33);

        }
        [Java.Interop.Export("printData")]
        [Android.Webkit.JavascriptInterface]
        public void printDataByNet(string html)
        {
        }
        [Java.Interop.Export("printHtmlByBT")]
        [Android.Webkit.JavascriptInterface]
        public void printHtmlByBT(string html, string pw, string ph)
        {
            // The WebView may only be touched on the UI thread. The HTML is wrapped in a body tag
            // and loaded with GBK as its declared encoding.
            MainActivity.RunOnUiThread(() => {
                var w = MainActivity.PrintWebView;
                w.Visibility = Android.Views.ViewStates.Visible;
                w.LoadDataWithBaseURL(null, "<html><body>"+ html + " </body></html>", "text/html", "GBK", null);

            });
            System.Threading.Timer tm = null;
            // The timer first fires after 100 ms and disposes itself at once, so its 500 ms period
            // never causes a second run. Together with the 100 ms sleep, the page gets about 200
            // ms to lay out before it is drawn.
            tm = new System.Threading.Timer(delegate (object state)
            {
                tm.Dispose();
                System.Threading.Thread.Sleep(100);
                MainActivity.RunOnUiThread(() => {
                    try
                    {
                        var vv = MainActivity.PrintWebView;
                        // An empty width or height falls back to 350 by 256 pixels. Text that is
                        // not a whole number makes Convert throw, and the outer catch turns that
                        // into an error toast.
                        if (pw == "") pw = "350"; if (ph == "") ph = "256";
                        Bitmap bitMap = Bitmap.CreateBitmap(Convert.ToInt32(pw), Convert.ToInt32(ph), Bitmap.Config.Argb8888);
                        Canvas canvas = new Canvas(bitMap);
                        // Drawing stays on the UI thread because it reads the WebView; only the
                        // blocking socket work moves to a pool thread.
                        vv.Draw(canvas);
                        var device = TorvevanDeviceBlueTooth.getDefaultDevice();

                        if (device != null)
                        {
                            //连接打印机会阻塞，不在UI线程上进行
                            System.Threading.Tasks.Task.Run(() =>
                            {
                                BluetoothSocket socket = null;
                                try
                                {
                                    // 00001101-0000-1000-8000-00805F9B34FB is the standard Serial
                                    // Port Profile UUID, which gives a plain byte stream to the
                                    // printer.
                                    socket = device.CreateRfcommSocketToServiceRecord(UUID.FromString("00001101-0000-1000-8000-00805F9B34FB"));
                                    socket.Connect();

                                    byte[] data = PrinterCmdUtils.bmpToByte(bitMap);

                                    socket.OutputStream.Write(data, 0, data.Length);
                                }
                                catch (Exception ex)
                                {
                                    System.Console.WriteLine(ex.ToString());
                                    MainActivity.RunOnUiThread(() => Toast.MakeText(context, "打印时发生错误!", ToastLength.Long).Show());
                                }
                                finally
                                {
                                    // Closing in finally releases the socket even when the connect
                                    // or write fails. Errors are shown through RunOnUiThread
                                    // because this code runs off the UI thread.
                                    socket?.Close();
                                }
                            });
                        }
                        else
                        {
                            Toast.MakeText(context, "没有配对的蓝牙打印机，请设置打印机后重试！", ToastLength.Long).Show();
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Console.WriteLine(ex.ToString());
                        Toast.MakeText(context, "打印时发生错误!", ToastLength.Long).Show();
                    }
                });
            }, null, 100, 500);
        }
        [Java.Interop.Export("printDataByBT")]
        [Android.Webkit.JavascriptInterface]
        public void printDataByBT(string text)
        {
            try
            {
                // Runs synchronously on the thread that called the bridge, connecting and writing
                // before it returns.
                var device = TorvevanDeviceBlueTooth.getDefaultDevice();

                if (device != null)
                {
                    BluetoothSocket socket = device.CreateRfcommSocketToServiceRecord(UUID.FromString("00001101-0000-1000-8000-00805F9B34FB"));
                    try
                    {
                        socket.Connect();

                        var gl = new List<string>();
                        gl.Add(text);
                        // Each pass splits every piece on one tag and puts that tag's command
                        // string in its place. For example, 'A~B1B~NL' ends up as ['A', bold-on,
                        // 'B', newline].
                        gl = ApplyFormat(gl, "~F0", PrinterCmdUtils.byte2Chars(PrinterCmdUtils.fontSizeSetBig(0x00)));
                        gl = ApplyFormat(gl, "~F17", PrinterCmdUtils.byte2Chars(PrinterCmdUtils.fontSizeSetBig(17)));
                        gl = ApplyFormat(gl, "~F34", PrinterCmdUtils.byte2Chars(PrinterCmdUtils.fontSizeSetBig(34)));
                        gl = ApplyFormat(gl, "~F51", PrinterCmdUtils.byte2Chars(PrinterCmdUtils.fontSizeSetBig(51)));
                        gl = ApplyFormat(gl, "~F68", PrinterCmdUtils.byte2Chars(PrinterCmdUtils.fontSizeSetBig(68)));
                        gl = ApplyFormat(gl, "~F85", PrinterCmdUtils.byte2Chars(PrinterCmdUtils.fontSizeSetBig(85)));
                        gl = ApplyFormat(gl, "~F102", PrinterCmdUtils.byte2Chars(PrinterCmdUtils.fontSizeSetBig(102)));
                        gl = ApplyFormat(gl, "~F119", PrinterCmdUtils.byte2Chars(PrinterCmdUtils.fontSizeSetBig(119)));
                        gl = ApplyFormat(gl, "~FC", PrinterCmdUtils.byte2Chars(PrinterCmdUtils.fontSizeSetSmall()));
                        gl = ApplyFormat(gl, "~A0", PrinterCmdUtils.byte2Chars(PrinterCmdUtils.alignLeft()));
                        gl = ApplyFormat(gl, "~A1", PrinterCmdUtils.byte2Chars(PrinterCmdUtils.alignCenter()));
                        gl = ApplyFormat(gl, "~A2", PrinterCmdUtils.byte2Chars(PrinterCmdUtils.alignRight()));
                        gl = ApplyFormat(gl, "~B1", PrinterCmdUtils.byte2Chars(PrinterCmdUtils.boldOn()));
                        gl = ApplyFormat(gl, "~B0", PrinterCmdUtils.byte2Chars(PrinterCmdUtils.boldOff()));
                        gl = ApplyFormat(gl, "~C0", PrinterCmdUtils.byte2Chars(PrinterCmdUtils.feedPaperCutAll()));
                        gl = ApplyFormat(gl, "~C1", PrinterCmdUtils.byte2Chars(PrinterCmdUtils.feedPaperCutPartial()));
                        gl = ApplyFormat(gl, "~NL", PrinterCmdUtils.byte2Chars(PrinterCmdUtils.nextLine(1)));

                        // Every piece is UTF-8 encoded, logged, written and flushed on its own, in
                        // list order.
                        foreach (var cmdstr in gl)
                        {
                            byte[] data = System.Text.Encoding.UTF8.GetBytes(cmdstr);

                            System.Console.WriteLine(BytesToHex(data));
                        
                            socket.OutputStream.Write(data, 0, data.Length);
                            socket.OutputStream.Flush();

                        }
                    }
                    finally
                    {
                        // Closing in finally releases the socket even when a write throws; the
                        // outer catch then shows the error toast.
                        socket.Close();
                    }

                }
                else
                {
                    Toast.MakeText(context, "没有配对的蓝牙打印机，请设置打印机后重试！", ToastLength.Long).Show();
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
                Toast.MakeText(context, "打印文本发生错误!", ToastLength.Long).Show();
            }
        }
        /// <summary>
        /// Writes each byte as a decimal number followed by two spaces, so {27, 64} becomes '27  64
        /// '.
        /// </summary>
        private string BytesToHex(byte[] data)
        {
            string strR = "";
            for (int i = 0; i < data.Length; i++)
            {
                strR = strR + data[i].ToString() + "  ";
            }
            return strR;
        }
        /// <summary>
        /// Empty fragments are dropped, but a command is still added between every pair of split
        /// parts. So '~NL~NLx' split on ~NL gives [cmd, cmd, 'x']. Strings without the tag pass
        /// through unchanged, and an empty input string produces nothing.
        /// </summary>
        public List<string> ApplyFormat(List<string> gl, string tag, string fmt)
        {
            var gl2 = new List<string>();
            for (int i = 0; i < gl.Count; i++)
            {
                var a = gl[i].Split(tag);
                for (int j = 0; j < a.Length; j++)
                {
                    var sub = a[j];
                    if(sub !="") gl2.Add(sub);
                    if (j < a.Length - 1)
                        gl2.Add(fmt);
                }
                
            }
            return gl2;
        }
    }
}
