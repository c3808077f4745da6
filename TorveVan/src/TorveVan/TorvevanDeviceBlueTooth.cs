/*
 * Gives the web page a bridge call that opens the Bluetooth explorer screen, plus a static lookup
 * that returns the bonded device chosen as the default printer.
 */
using Android.Bluetooth;
using Android.Content;
using Android.Webkit;
using com.torvevan.inkstone;

namespace Torvevan
{
    //蓝牙
    public class TorvevanDeviceBlueTooth : JSIBaseClass
    {
       
        public TorvevanDeviceBlueTooth() : base() { }
        public TorvevanDeviceBlueTooth(WebView webv) : base()
        {
            this.webView = webv;
            this.context = webv.Context;
        }
        //获取为默认打印机的蓝牙设备
        public static BluetoothDevice getDefaultDevice()
        {
            BluetoothDevice device = null;
            var deviceaddr = global::com.torvevan.inkstone.InkstoneConfig.GetConfiguration("DefaultBluetoothDevice", "");
            var bluetoothManager = (BluetoothManager)MainActivity.GetSystemService(Context.BluetoothService);

            // Checks bonded devices against the saved DefaultBluetoothDevice address. With no
            // saved address every device matches, so the last one enumerated is returned. If the
            // saved device is no longer bonded, the result is null.
            foreach (var item in bluetoothManager.Adapter.BondedDevices)
            {
                if (item.Address == deviceaddr || deviceaddr == "")
                {
                    device = item;
                }
            }

            return device;
        }

        [Java.Interop.Export("openSetView")]
        [Android.Webkit.JavascriptInterface]
        public void openSetView(string callback)
        {
            com.torvevan.inkstone.Logs.Log("==================================");
            com.torvevan.inkstone.Logs.Log("加载扫码");
            // Starts BTExplorerActivity with request code 33 and passes the page's callback name
            // as JsCallBack.
            var intent = new Intent(context, typeof(BTExplorerActivity));
            intent.PutExtra("JsCallBack", callback);
            MainActivity.StartActivityForResult(intent, 33);
        }
    }
}
