/*
 * Drives the barcode scanner, picture capture with upload, GPS callbacks and CameraActivity
 * through the emulated device. Each test starts the app with Page, feeds pictures or fixes in with
 * Device.Input commands such as "!camera path" and "!geo lat lon", calls the JavaScript bridge,
 * and then asserts on the lines the device logs. Pictures are drawn with System.Drawing into
 * temporary PNG files. Uploads are caught by a one-shot HTTP listener on the loopback address, and
 * the test reads the parsed form fields only after the page callback has fired.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Android.Host;
using Xunit;
using ZXing;

namespace TorveVan.Tests
{
    // Barcode scan, picture capture and upload, location, CameraActivity.
    [Collection("device")]
    public class CameraTests
    {
        /// <summary>
        /// The page callbacks log what the app hands back, so results show up as console lines such
        /// as "cb &lt;text&gt;", "st gps Available" or "loc 30.27,120.15", which the tests wait
        /// for.
        /// </summary>
        const string Page = "<script>function cb(x) { console.log('cb ' + x); } function st(x) { console.log('st ' + x.provider + ' ' + x.status); } function loc(x) { console.log('loc ' + x.latitude + ',' + x.longitude); }</script>";

        static string Png(Action<Graphics> draw, int w = 400, int h = 200)
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            using (var b = new Bitmap(w, h))
            {
                using (var g = Graphics.FromImage(b))
                {
                    // The canvas starts all white, so draw only paints what differs and every
                    // undrawn pixel reads as white.
                    g.Clear(Color.White);
                    draw(g);
                }
                b.Save(path, System.Drawing.Imaging.ImageFormat.Png);
            }
            return path;
        }

        static string Code(BarcodeFormat format, string text)
        {
            // UTF-8 lets non-ASCII text survive encoding and decoding. The 300x200 code is pasted
            // at (50, 50) on a 400x300 white canvas, which leaves a 50 px white border all round.
            var writer = new BarcodeWriter { Format = format, Options = new ZXing.QrCode.QrCodeEncodingOptions { Width = 300, Height = 200, CharacterSet = "UTF-8" } };
            return Png(g => g.DrawImage(writer.Write(text), 50, 50), 400, 300);
        }

        // Stripes red | green | blue (100, 200, 100 px wide).
        static string Stripes()
        {
            // In every stripe picture, pixel column 3 is red and columns 100 to 299 are green,
            // which the crop assertions below rely on.
            return Png(g =>
            {
                g.FillRectangle(Brushes.Red, 0, 0, 100, 200);
                g.FillRectangle(Brushes.Lime, 100, 0, 200, 200);
                g.FillRectangle(Brushes.Blue, 300, 0, 100, 200);
            });
        }

        // One POST on 127.0.0.1 answered with reply; its form fields land in form.
        static string Listen(string reply, Dictionary<string, string> form)
        {
            // Binding to port 0 makes the system pick a free port. It is released at once so
            // HttpListener can take it, and the prefix ends in a slash as HttpListener requires.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/upload/";
            probe.Stop();
            var l = new HttpListener();
            l.Prefixes.Add(url);
            l.Start();
            // Only one request is handled. The body is read as URL-encoded form data: each pair is
            // split on '=' and '+' is turned back into a space before unescaping. The fields are
            // stored before the reply is written, so once the page has logged the reply, form is
            // filled.
            l.BeginGetContext(ar =>
            {
                var c = l.EndGetContext(ar);
                foreach (var kv in new StreamReader(c.Request.InputStream).ReadToEnd().Split('&').Select(p => p.Split('=')))
                    form[kv[0]] = Uri.UnescapeDataString(kv[1].Replace('+', ' '));
                var b = Encoding.UTF8.GetBytes(reply);
                c.Response.ContentLength64 = b.Length;
                c.Response.OutputStream.Write(b, 0, b.Length);
                c.Response.Close();
            }, null);
            return url;
        }

        static Bitmap Uploaded(Dictionary<string, string> form)
        {
            // The "Image" field carries the uploaded picture as Base64, and the caller disposes
            // the Bitmap.
            return new Bitmap(new MemoryStream(Convert.FromBase64String(form["Image"])));
        }

        static bool Printed(string text)
        {
            // Looks at the log once, after Device.Idle(), instead of waiting for a line, so it
            // suits assertions that something did not appear.
            Device.Idle();
            return Device.Snapshot().Any(l => l.Contains(text));
        }

        [Fact]
        public void BarCodeScanReadsQrCode()
        {
            DeviceRun.Start(Page);
            DeviceRun.Js("Torvevan.System.Advance.barCodeScan('cb')");
            Assert.True(Device.WaitFor("[activity] shown Torvevan.BCScannerActivity"));
            Device.Input("!camera " + Code(BarcodeFormat.QR_CODE, "扫码 QR-42"));
            Assert.True(Device.WaitFor("[console] cb 扫码 QR-42", 10000));
            // Success shows as the callback with the exact text, including its non-ASCII part,
            // plus a 100 ms vibration and the scanner finishing.
            Assert.True(Device.WaitFor("[vibrate] 100 ms"));
            Assert.True(Device.WaitFor("[activity] finished Torvevan.BCScannerActivity"));
        }

        [Fact]
        public void BarCodeScanKeepsScanningWithoutCodeThenReadsBarcodeWithTorch()
        {
            DeviceRun.Start(Page);
            Device.Input("!camera " + Stripes());
            DeviceRun.Js("Torvevan.System.Advance.barCodeScan('cb')");
            Assert.True(Device.WaitFor("[activity] shown Torvevan.BCScannerActivity"));
            // The stripes hold no code, so after two seconds of frames the scanner must still be
            // open and the callback must not have run.
            Device.Input("!wait 2000");
            Assert.False(Printed("[console] cb"));
            Assert.False(Printed("[activity] finished Torvevan.BCScannerActivity"));
            Device.Input("!tap btnFlash");
            Assert.True(Device.WaitFor("[camera] torch on"));
            // A CODE_128 barcode checks that one-dimensional codes are read too, here with the
            // torch on.
            Device.Input("!camera " + Code(BarcodeFormat.CODE_128, "ABC-12345"));
            Assert.True(Device.WaitFor("[console] cb ABC-12345", 10000));
            Assert.True(Device.WaitFor("[activity] finished Torvevan.BCScannerActivity"));
        }

        [Fact]
        public void BarCodeScanSurvivesFlashBeforeTheCameraAndGoingAway()
        {
            DeviceRun.Start(Page);
            DeviceRun.Js("Torvevan.System.Advance.barCodeScan('cb')");
            // The torch is switched on before any picture is fed. The scanner is then covered by
            // another activity and brought back, after which scanning must still deliver its
            // result with no crash line.
            Device.Input("!tap btnFlash");
            Assert.True(Device.WaitFor("[camera] torch on"));
            Device.Input("!start Torvevan.ImageIdentifyActivity");
            Device.Input("!wait 300");
            Device.Input("!back");
            Device.Input("!camera " + Code(BarcodeFormat.QR_CODE, "back again"));
            Assert.True(Device.WaitFor("[console] cb back again", 10000));
            Assert.False(Printed("[crash]"));
        }

        [Fact]
        public void Take2PickImageUploadsCentreCroppedPicture()
        {
            DeviceRun.Start(Page);
            Device.Input("!camera " + Stripes());
            var form = new Dictionary<string, string>();
            var url = Listen("已上传 42", form);
            DeviceRun.Js("Torvevan.System.Advance.take2PickImage('cb', '" + url + "', 100, 100, 0, 1)");
            Assert.True(Device.WaitFor("[console] cb 已上传 42", 10000));
            Assert.True(Device.WaitFor("[activity] finished com.torvevan.inkstone.ImageCropper"));
            Assert.Equal("", form["MsgBody"]);
            using (var b = Uploaded(form))
            {
                Assert.Equal(new Size(100, 100), b.Size);
                // A centre crop of the 400x200 stripes to a square keeps x 100 to 299, which is
                // all green. After scaling to 100x100, even column 3 is green rather than red.
                Assert.True(b.GetPixel(3, 50).G > 200 && b.GetPixel(3, 50).R < 60);
            }
        }

        [Fact]
        public void PickingImageUploadsGalleryPictureWithBody()
        {
            DeviceRun.Start(Page);
            Device.Input("!camera " + Stripes());
            var form = new Dictionary<string, string>();
            var url = Listen("ok", form);
            DeviceRun.Js("Torvevan.System.Advance.pickingImage('cb', '" + url + "', '订单 7', 80, 60)");
            Assert.True(Device.WaitFor("[console] cb ok", 10000));
            Assert.True(Device.WaitFor("[activity] finished com.torvevan.inkstone.ImagePickerActivity"));
            Assert.Equal("订单 7", form["MsgBody"]);
            using (var b = Uploaded(form))
            {
                Assert.Equal(new Size(80, 60), b.Size);
                // Column 3 is still red, so the picked picture keeps its left edge instead of
                // being centre cropped as in take2PickImage.
                Assert.True(b.GetPixel(3, 30).R > 200);
            }
            // A second pick, with a portrait blue picture and a taller target, must also upload at
            // exactly the requested size and without a crash.
            Device.Input("!camera " + Png(g => g.Clear(Color.Blue), 480, 640));
            form = new Dictionary<string, string>();
            url = Listen("ok 2", form);
            DeviceRun.Js("Torvevan.System.Advance.pickingImage('cb', '" + url + "', '订单 8', 90, 160)");
            Assert.True(Device.WaitFor("[console] cb ok 2", 10000));
            Assert.False(Printed("[crash]"));
            using (var b = Uploaded(form))
            {
                Assert.Equal(new Size(90, 160), b.Size);
                Assert.True(b.GetPixel(3, 30).B > 200);
            }
        }

        [Fact]
        public void CancelledCameraFinishesWithoutCallback()
        {
            DeviceRun.Start(Page);
            var form = new Dictionary<string, string>();
            var url = Listen("never", form);
            // No "!camera" picture is set before this call. The cropper must still finish, with no
            // callback and no POST reaching the listener.
            DeviceRun.Js("Torvevan.System.Advance.cameraStart('cb', '" + url + "', 'x', 10, 10)");
            Assert.True(Device.WaitFor("[activity] finished com.torvevan.inkstone.ImageCropper"));
            Assert.False(Printed("[console] cb"));
            Assert.Empty(form);
        }

        [Fact]
        public void GpsFixesReachCallbacksUntilMainActivityStops()
        {
            DeviceRun.Start(Page);
            // The device thread is switched to a culture that writes decimals with a comma, so the
            // "30.27,120.15" line below shows the coordinates reach the page whatever the culture.
            Device.Invoke(() => System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE"));
            Assert.Equal("1", DeviceRun.Js("dbfxsystemlocation.registerReceiveGPS('st', 'loc')"));
            Device.Input("!geo 30.27 120.15");
            Assert.True(Device.WaitFor("[console] st gps Available"));
            Assert.True(Device.WaitFor("[console] loc 30.27,120.15"));
            Assert.True(Device.WaitFor("[activity] finished com.torvevan.inkstone.Splash"));
            // Once the splash has finished, starting another activity moves the main activity
            // away, and a later fix must no longer reach loc.
            Device.Input("!start Torvevan.ImageIdentifyActivity");
            Device.Input("!geo 31.5 121.5");
            Assert.False(Printed("[console] loc 31.5"));
        }

        [Fact]
        public void LocationBeforeAnyFixCallsNothingBack()
        {
            DeviceRun.Start(Page);
            // Without any "!geo" input there is no fix, so neither the status callback nor the
            // location callback may run.
            Assert.Equal("1", DeviceRun.Js("dbfxsystemlocation.registerReceiveGPS('st', 'loc')"));
            Assert.False(Printed("[console] loc"));
            Assert.False(Printed("[console] st"));
        }

        [Fact]
        public void CameraActivityShowsPictureSampledDownToFit()
        {
            DeviceRun.Start(Page);
            // Two sizes no wider than 800 px are expected back unchanged, and the wider picture is
            // expected at half its size.
            foreach (var size in new[] { new Size(800, 600), new Size(240, 240), new Size(1600, 1200) })
            {
                Device.Input("!camera " + Png(g => { }, size.Width, size.Height));
                Device.Input("!start com.torvevan.inkstone.CameraActivity");
                Device.Idle();
                var shown = Device.Invoke(() => ((Android.Graphics.Drawables.BitmapDrawable)Device.Top.FindViewById<Android.Widget.ImageView>(com.torvevan.inkstone.Resource.Id.imageView1).Drawable).Bitmap);
                // Sampled down to fit 400x400: 1600x1200 by 1200 / 400 = 3, rounded down to 2.
                Assert.Equal(size.Width > 800 ? new Size(800, 600) : size, new Size(shown.Width, shown.Height));
            }
        }
    }
}
