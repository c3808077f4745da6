/*
 * End-to-end tests that drive the app shell through the device harness and check its log lines,
 * screen text, files and fields. Each test starts the app with DeviceRun.Start, then acts as a
 * page or user would: running script in the page, loading URLs, tapping controls or sending boot
 * and fingerprint input. Device.WaitFor, Device.Snapshot and Device.Screen observe the result.
 * Serve supplies extra loopback pages, and Load swaps the home URL on the device thread. The class
 * joins the "device" collection, so its tests do not run in parallel with others in that
 * collection.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Android.Host;
using com.torvevan.inkstone;
using Newtonsoft.Json;
using Xunit;

namespace TorveVan.Tests
{
    // The app shell and Torvevan.System, called as a page calls them.
    [Collection("device")]
    public class ShellTests
    {
        /// <summary>
        /// A loopback URL on port 1; every test that loads it expects the load to fail.
        /// </summary>
        const string Bad = "http://127.0.0.1:1/";
        const string Shown = "[activity] shown com.torvevan.inkstone.";
        const string Finished = "[activity] finished com.torvevan.inkstone.";

        /// <summary>
        /// Results come back JSON-encoded, so a string result arrives quoted, as in "\"object\"".
        /// </summary>
        static string Js(string code) => DeviceRun.Js(code);
        /// <summary>
        /// Counts matching log lines from a fresh snapshot, so it includes every line logged since
        /// start, not just new ones.
        /// </summary>
        static int Count(string text) => Device.Snapshot().Count(l => l.Contains(text));

        // An http page on 127.0.0.1 that answers every request with html.
        static string Serve(string html)
        {
            // Binding port 0 makes the OS choose a free port; the probe only reads that number and
            // releases it so HttpListener can take it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            // The loop ends only when GetContext throws; the empty catch lets the thread exit
            // quietly. Being a background thread, it never keeps the test process alive.
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var c = listener.GetContext();
                        var body = Encoding.UTF8.GetBytes(html);
                        c.Response.ContentType = "text/html; charset=utf-8";
                        c.Response.OutputStream.Write(body, 0, body.Length);
                        c.Response.Close();
                    }
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true }.Start();
            return url;
        }

        static void Load(MainActivity app, string url)
        {
            // HomeUrl and SetRuntimeMode run on the device thread; Idle then waits until the
            // resulting load has been handled before the test asserts.
            Device.Invoke(() =>
            {
                app.HomeUrl = url;
                app.SetRuntimeMode();
            });
            Device.Idle();
        }

        [Fact]
        public void StartShowsSplashThenNamesTheBridge()
        {
            var app = DeviceRun.Start();
            var lines = Device.Snapshot();
            // MainActivity must be shown before Splash, so the splash sits on top of the
            // already-created main activity.
            Assert.True(Array.IndexOf(lines, Shown + "MainActivity") < Array.IndexOf(lines, Shown + "Splash"));
            Assert.Contains("[console] ready", lines);
            Assert.Contains(Finished + "Splash", lines);
            // Once the splash finishes, the app returned by Start is the top activity again.
            Assert.Same(app, Device.Invoke(() => Device.Top));
            Assert.Equal("\"object\"", Js("typeof Torvevan.Security"));
            Assert.Equal("\"object\"", Js("typeof Torvevan.System.Notification"));
        }

        [Fact]
        public void SplashTapOpensSplashUri()
        {
            // waitSplash is false so the splash is still up when the tap arrives.
            DeviceRun.Start(setup: () =>
            {
                InkstoneConfig.SetConfiguration("TimeOut", "4");
                InkstoneConfig.SetConfiguration("SplashUri", DeviceRun.Page("<script>console.log('splash page')</script>"));
            }, waitSplash: false);
            // The screen shows the configured TimeOut value after a slash.
            Assert.Contains("/4\"", Device.Screen());
            // An empty reply means the tap was accepted.
            Assert.Equal("", Device.Input("!tap imgCover"));
            Assert.True(Device.WaitFor(Shown + "frmWebView"));
            Assert.True(Device.WaitFor("[console] splash page"));
        }

        [Fact]
        public void FailedLoadOpensNetConnectAndItsButtonRetries()
        {
            var app = DeviceRun.Start();
            var good = app.HomeUrl;
            Load(app, Bad);
            Assert.True(Device.WaitFor(Shown + "NetConnectActivity"));
            // HomeUrl is restored before the retry so the retry button reloads a working page.
            // "[console] ready" then appears twice: once at start and once after the retry.
            Device.Invoke(() => app.HomeUrl = good);
            Device.Input("!tap btnNetConnect");
            Assert.True(Device.WaitFor(Finished + "NetConnectActivity"));
            Assert.Equal(2, Count("[console] ready"));
            // Closing the activity also clears the app's reference to it.
            Assert.Null(app.netConnectActivity);
        }

        [Fact]
        public void GoodLoadClosesNetConnect()
        {
            var app = DeviceRun.Start();
            var good = app.HomeUrl;
            Load(app, Bad);
            Assert.True(Device.WaitFor(Shown + "NetConnectActivity"));
            // A successful load alone closes the error screen, without any tap.
            Load(app, good);
            Assert.True(Device.WaitFor(Finished + "NetConnectActivity"));
        }

        [Fact]
        public void FailedImageOnAGoodPageOpensNoNetConnect()
        {
            var app = DeviceRun.Start();
            Load(app, DeviceRun.Page("<img src=\"" + Bad + "logo.png\"><script>console.log('with image')</script>"));
            Assert.True(Device.WaitFor("[console] with image"));
            // Only a failing main-page load opens the error screen; a failing image inside a page
            // that loads does not.
            Assert.Equal(0, Count("NetConnectActivity"));
        }

        [Fact]
        public void FailedLoadWithUserIdStaysOnMain()
        {
            var app = DeviceRun.Start();
            // With a user id set, a failing load leaves the main activity on top and opens no
            // error screen.
            Js("Torvevan.System.setUserId('u1')");
            Load(app, Bad);
            Assert.Equal(0, Count("NetConnectActivity"));
            Assert.Same(app, Device.Invoke(() => Device.Top));
        }

        [Fact]
        public void NonHttpLinksStartIntentsHttpLinksStay()
        {
            DeviceRun.Start();
            Js("location.href = 'tel:10086'");
            Assert.True(Device.WaitFor("[intent] android.intent.action.VIEW tel:10086"));
            Js("location.href = 'intent:#Intent;component=torvevan.android.webview.noo/Torvevan.ImageIdentifyActivity;end'");
            Device.Idle();
            // The count stays at 1 and the named component never appears, so the intent: link
            // started neither a second VIEW intent nor that activity.
            Assert.Equal(1, Count("[intent] android.intent.action.VIEW tel:10086"));
            Assert.Equal(0, Count("ImageIdentifyActivity"));
            var url = Serve("<script>console.log('second page')</script>");
            Js("location.href = '" + url + "'");
            Assert.True(Device.WaitFor("[console] second page"));
            // An http link is loaded inside the web view and produces no VIEW intent.
            Assert.Equal(0, Count("[intent] android.intent.action.VIEW " + url));
        }

        [Fact]
        public void BootStartsMsgServiceWhoseMessagesReachThePage()
        {
            // The start page defines the DBFX.Notifications.MsgCallback hook that incoming service
            // messages are passed to.
            DeviceRun.Start("<script>var DBFX = { Notifications: { MsgCallback: function (m) { console.log('push ' + m.text); } } };</script>");
            // The UDP socket on port 5200 is bound before boot so the service's datagrams have a
            // receiver from the start.
            using (var server = new UdpClient(new IPEndPoint(IPAddress.Loopback, 5200)))
            {
                Device.Input("!boot");
                Assert.True(Device.WaitFor("[notification] 0 Sample Notification | BroadcastReceiver"));
                Assert.True(Device.WaitFor("[service] started com.torvevan.inkstone.MsgService"));
                Js("Torvevan.System.setUserId('u42')");
                // Each Receive waits at most 8000 ms and throws if nothing arrives, which fails
                // the test instead of hanging it.
                server.Client.ReceiveTimeout = 8000;
                IPEndPoint from = null;
                string beat;
                // Datagrams sent before setUserId carry another UId, so they are skipped until one
                // names u42.
                do
                    beat = Encoding.UTF8.GetString(server.Receive(ref from));
                while (!beat.Contains("\"UId\":\"u42\""));
                Assert.Contains("\"T\":\"WTUP\"", beat);
                var msg = Encoding.UTF8.GetBytes("{\"text\":\"hi there\"}");
                // The reply goes back to the endpoint the heartbeat came from. The service passes
                // its parsed JSON to the page callback, which logs "push hi there".
                server.Send(msg, msg.Length, from);
                Assert.True(Device.WaitFor("[console] push hi there"));
            }
        }

        [Fact]
        public void EveryBridgeObjectGivesItselfAndSetsTheUserId()
        {
            var app = DeviceRun.Start();
            Assert.Equal("true", Js("Torvevan.System === dbfxsystem.getInstance()"));
            foreach (var name in new[] { "dbfxsystem", "dbfxnotification", "dbfxsystemadvance", "dbfxsystemlocation", "dbfxdevbluetooth", "dbfxprinting", "WXSDK", "dbfxpayservice", "dbsoftpayalipay", "dbsoftdevice", "dbsoftsecurity" })
            {
                // Each getInstance returns the same object on repeated calls. setUserId on any of
                // these objects writes the same app.UId, which the next assertion reads back.
                Assert.Equal("true", Js(name + ".getInstance() === " + name + ".getInstance()"));
                Js(name + ".setUserId('id-" + name + "')");
                Assert.Equal("id-" + name, app.UId);
            }
        }

        [Fact]
        public void ClearWebCacheShowsTipsAndResetsSplashSN()
        {
            DeviceRun.Start();
            InkstoneConfig.SetConfiguration("SplashSN", "42");
            Assert.Equal("1", Js("Torvevan.System.clearWebCache()"));
            Assert.True(Device.WaitFor("[dialog] 青石砚台 | 缓存清除完成 | 确定"));
            // Passing the default "x" shows the key still exists with an empty value rather than
            // being removed.
            Assert.Equal("", InkstoneConfig.GetConfiguration("SplashSN", "x"));
            Device.Input("!tap button1");
            Assert.True(Device.WaitFor("[dialog] closed 青石砚台"));
        }

        [Fact]
        public void SetRuntimeModeAsksThenReloads()
        {
            var app = DeviceRun.Start();
            var two = DeviceRun.Page("<script>console.log('page two')</script>");
            Js("Torvevan.System.setRuntimeMode('" + two + "')");
            Assert.True(Device.WaitFor("[dialog] 青石砚台 | 设置运行模式将重新加载应用，真的要设置运行模式吗？ | 确定, 取消"));
            Device.Input("!tap button1");
            Assert.True(Device.WaitFor("[console] page two"));
            // getRuntimeMode returns the new URL as a JSON string, hence the SerializeObject
            // comparison.
            Assert.Equal(JsonConvert.SerializeObject(two), Js("Torvevan.System.getRuntimeMode()"));

            Js("Torvevan.System.setRuntimeMode('" + Bad + "')");
            // button2 cancels, so the runtime mode keeps the earlier value.
            Device.Input("!tap button2");
            Assert.Equal(JsonConvert.SerializeObject(two), Js("Torvevan.System.getRuntimeMode()"));

            // Confirming an empty URL keeps HomeUrl unchanged and reloads the current page, which
            // is why "page two" is logged twice.
            Js("Torvevan.System.setRuntimeMode('')");
            Device.Input("!tap button1");
            Assert.Equal(two, app.HomeUrl);
            Assert.Equal(2, Count("[console] page two"));
        }

        [Fact]
        public void GetTokenIsTheAndroidId()
        {
            DeviceRun.Start();
            var token = JsonConvert.DeserializeObject<string>(Js("Torvevan.System.getToken()"));
            // The token is 16 lowercase hex characters and equals the device's android_id file.
            Assert.Matches("^[0-9a-f]{16}$", token);
            Assert.Equal(token, File.ReadAllText(Path.Combine(Device.DataDir, "android_id")));
        }

        [Fact]
        public void ConfigurationRoundTripsThroughFiles()
        {
            DeviceRun.Start();
            Assert.Equal("1", Js("Torvevan.System.saveConfiguration('shop', '{\"n\":\"茶\"}')"));
            // Configuration is stored as raw text in files/<name>.cfg under the data directory.
            Assert.Equal("{\"n\":\"茶\"}", File.ReadAllText(Path.Combine(Device.DataDir, "files", "shop.cfg")));
            Assert.Equal("{\"n\":\"茶\"}", JsonConvert.DeserializeObject<string>(Js("Torvevan.System.loadConfiguration('shop')")));
            // Array(3001).join('茶') puts the character between 3001 empty slots, giving 3000
            // characters, which checks that long values survive unchanged.
            Js("Torvevan.System.saveConfiguration('big', Array(3001).join('茶'))");
            Assert.Equal(new string('茶', 3000), JsonConvert.DeserializeObject<string>(Js("Torvevan.System.loadConfiguration('big')")));
        }

        [Fact]
        public void LoadConfigurationOfUnknownNameIsEmpty()
        {
            DeviceRun.Start();
            // An unknown name yields an empty string, seen here JSON-encoded as "\"\"".
            Assert.Equal("\"\"", Js("Torvevan.System.loadConfiguration('nothing')"));
        }

        [Fact]
        public void CallAsksForPermissionThenCallsAndSmsOpensMessages()
        {
            DeviceRun.Start();
            // The first call only requests CALL_PHONE and starts no CALL intent; the second call,
            // made after permission is granted, dials.
            Js("Torvevan.System.call('10086')");
            Assert.True(Device.WaitFor("[permission] android.permission.CALL_PHONE granted"));
            Assert.Equal(0, Count("[intent] android.intent.action.CALL"));
            Js("Torvevan.System.call('10086')");
            Assert.True(Device.WaitFor("[intent] android.intent.action.CALL tel:10086"));
            Js("Torvevan.System.sendSms('10010', '你好')");
            Assert.True(Device.WaitFor("[intent] android.intent.action.SENDTO smsto:10010 sms_body=你好"));
        }

        [Fact]
        public void GetContractsListsContactsWithNumbers()
        {
            DeviceRun.Start();
            // Bo has no number; the third name contains quotes and a backslash.
            File.WriteAllText(Path.Combine(Device.DataDir, "contacts.json"), "[{\"name\":\"Ann\",\"number\":\"123\"},{\"name\":\"Bo\"},{\"name\":\"Cy \\\"C\\\" \\\\ 2\",\"number\":\"789\"}]");
            // Contacts without a number are dropped, keys become Name and PhoneNumber, and special
            // characters are escaped. The result is a JSON string holding a JSON array, so it is
            // decoded once before comparing.
            Assert.Equal("[{\"Name\":\"Ann\",\"PhoneNumber\":\"123\"},{\"Name\":\"Cy \\\"C\\\" \\\\ 2\",\"PhoneNumber\":\"789\"}]", JsonConvert.DeserializeObject<string>(Js("Torvevan.System.getContracts()")));
        }

        [Fact]
        public void SystemTouchIdRetriesThenCloses()
        {
            DeviceRun.Start();
            Js("Torvevan.System.systemTouchID('cb')");
            // The fingerprint dialog has an empty title and message and one cancel button.
            Assert.True(Device.WaitFor("[dialog]  |  | 取消"));
            Device.Input("!finger no");
            // A failed match keeps the dialog open and shows a retry status; a match then closes
            // it.
            Assert.Contains("fingerprint_status \"指纹未识别，请重试!\"", Device.Screen());
            Device.Input("!finger ok");
            Assert.True(Device.WaitFor("[dialog] closed "));
            Assert.DoesNotContain("dialog", Device.Screen());
        }

        [Fact]
        public void ShowNotificationMakesTheChannelOnce()
        {
            DeviceRun.Start();
            Js("Torvevan.System.Notification.showNotification('7', 'Hello', 'World', '')");
            Js("Torvevan.System.Notification.showNotification('news', 'T2', 'B2', '')");
            Assert.True(Device.WaitFor("[notification] 7 Hello | World"));
            // The non-numeric id 'news' is shown with id 2, as the test expects.
            Assert.True(Device.WaitFor("[notification] 2 T2 | B2"));
            // Two notifications create the channel only once.
            Assert.Equal(1, Count("[channel] InkStone inkstoneView"));
        }
    }
}
