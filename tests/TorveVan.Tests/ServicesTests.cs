/*
 * Calls the PDF viewer, video call, sharing, login, payment, device info and orientation services
 * the way a page does, through DeviceRun.Js. For each outside call it checks the log line the
 * emulated device writes, such as "[wechat] ...", "[intent] ..." or "[console] ...". Page's done
 * callback logs JSON.stringify of its argument, so string results appear in quotes and numbers
 * appear bare.
 */
using System.IO;
using System.Linq;
using Android.Host;
using Android.Widget;
using com.torvevan.inkstone;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using Xunit;

namespace TorveVan.Tests
{
    // The PDF viewer, the video call, the screen orientation, WeChat, Alipay and the device info, called as a page calls them.
    [Collection("device")]
    public class ServicesTests
    {
        const string Page = "<script>function done(r){console.log('done '+JSON.stringify(r))}</script>";
        const string EntryShown = "[activity] shown torvevan.android.webview.noo.wxapi.WXEntryActivity";

        /// <summary>
        /// Takes the newest matching log line; Last throws InvalidOperationException when none
        /// matches.
        /// </summary>
        static string Line(string start) => Device.Snapshot().Last(l => l.StartsWith(start));

        static string Picture(int w, int h)
        {
            // Every call overwrites the same blank pic.png at the given size, so logged sizes such
            // as "120x80" can be checked.
            var path = Path.Combine(Device.DataDir, "pic.png");
            using (var bmp = new System.Drawing.Bitmap(w, h))
                bmp.Save(path, System.Drawing.Imaging.ImageFormat.Png);
            return "file://" + path;
        }

        [Fact]
        public void LoadPdfFromUriShowsNameAndPages()
        {
            DeviceRun.Start();
            var builder = new PdfDocumentBuilder();
            var font = builder.AddStandard14Font(Standard14Font.Helvetica);
            // Three A4 pages, only the first holding text, give the "1/3" page count in the viewer
            // title.
            builder.AddPage(PageSize.A4).AddText("one", 12, new UglyToad.PdfPig.Core.PdfPoint(25, 700), font);
            builder.AddPage(PageSize.A4);
            builder.AddPage(PageSize.A4);
            var path = Path.Combine(Device.DataDir, "report.pdf");
            File.WriteAllBytes(path, builder.Build());
            DeviceRun.Js($"Torvevan.System.loadPdfFromUri('file://{path}')");
            Assert.True(Device.WaitFor("[activity] shown Torvevan.DBPdfViewer"));
            Assert.Equal("report.pdf 1/3", Device.Invoke(() => Device.Top.Title));
            Device.Input("!back");
            // A file that does not exist still opens the viewer, which keeps its plain "PdfViewer"
            // title and logs no crash.
            DeviceRun.Js("Torvevan.System.loadPdfFromUri('file:///no/such.pdf')");
            Device.Idle();
            Assert.Equal("Torvevan.DBPdfViewer PdfViewer", Device.Invoke(() => Device.Top.GetType().FullName + " " + Device.Top.Title));
            Assert.DoesNotContain(Device.Snapshot(), l => l.StartsWith("[crash]"));
        }

        [Fact]
        public void MakeVideoCallJoinsTheLegalRoomAndShowsQuality()
        {
            DeviceRun.Start();
            DeviceRun.Js("Torvevan.System.Advance.makeVideoCall('u1', 'app42', 'Room 7*', 'Weekly', '')");
            // The room passed as "Room 7*" is joined as "Room7", with the space and the asterisk
            // dropped, while the title shown is the fourth argument.
            Assert.True(Device.WaitFor("[agora] join Room7 app=app42"));
            Device.Idle();
            var texts = Device.Invoke(() => new[] { Resource.Id.txvRoomTitle, Resource.Id.txvQuality }.Select(id => Device.Top.FindViewById<TextView>(id).Text).ToArray());
            Assert.Equal(new[] { "Weekly", "Excellent" }, texts);
            Device.Input("!back");
            Assert.True(Device.WaitFor("[agora] leave Room7"));
        }

        [Fact]
        public void WeChatSharesCarryWhatWasPassed()
        {
            DeviceRun.Start();
            var pic = Picture(120, 80);
            DeviceRun.Js($"Torvevan.Login.SharePage('https://a.example/p', 'T1', 'D1', '{pic}', true)");
            Assert.True(Device.WaitFor("[wechat] SendMessageToWX.Req Message.mediaObject.WebpageUrl=https://a.example/p Message.Title=T1 Message.Description=D1 Message.MessageExt=https://a.example/p Message.ThumbData=120x80 Png"));
            // The last argument true gives Scene=1, and false in the calls below gives Scene=0.
            Assert.Contains(" Scene=1 ", Line("[wechat]"));
            Assert.True(Device.WaitFor("[activity] finished torvevan.android.webview.noo.wxapi.WXEntryActivity"));
            // SharePage2Code puts its last argument into MessageExt where SharePage puts the URL,
            // and it accepts an empty image URL.
            DeviceRun.Js($"Torvevan.Login.SharePage2Code('https://a.example/q', 'T2', 'D2', '', false, 'C9')");
            Assert.True(Device.WaitFor("Message.MessageExt=C9 Scene=0 "));
            DeviceRun.Js("Torvevan.Login.ShareMsg('hello')");
            Assert.True(Device.WaitFor("[wechat] SendMessageToWX.Req Message.mediaObject.Text=hello Message.Description=hello Scene=0 "));
            DeviceRun.Js($"Torvevan.Login.ShareImage('{pic}')");
            // An image share carries the picture at its own 120x80 size plus a 50x50 thumbnail.
            Assert.True(Device.WaitFor("Message.mediaObject.Image=120x80 Message.ThumbData=50x50 Png "));
            DeviceRun.Js($"Torvevan.Login.UShare('T3', 'D3', '{pic}', 'https://a.example/u', '1')");
            Assert.True(Device.WaitFor("Message.mediaObject.WebpageUrl=https://a.example/u Message.Title=T3 Message.Description=D3"));
            DeviceRun.Js($"Torvevan.Login.UShare('T4', 'D4', '{pic}', 'https://a.example/v', '2')");
            Assert.True(Device.WaitFor("https://a.example/v"));
            // With type '2', UShare goes out as an Android intent carrying the picture as
            // EXTRA_STREAM instead of as a request. That is why the newest line naming this URL
            // starts with "[intent]".
            Assert.StartsWith("[intent]", Device.Snapshot().Last(l => l.Contains("https://a.example/v")));
            Assert.Contains("android.intent.extra.STREAM=" + pic + ";", Line("[intent]"));
            DeviceRun.Js("Torvevan.Login.NavToMiniProgram('gh_1', 'pages/a?x=1', 'ext')");
            Assert.True(Device.WaitFor("[wechat] WXLaunchMiniProgram.Req UserName=gh_1 Path=pages/a?x=1 ExtData=ext"));
        }

        [Fact]
        public void ShareWithEmptyImageUrlSendsNoThumbnail()
        {
            DeviceRun.Start();
            DeviceRun.Js("Torvevan.Login.SharePage('https://a.example/p', 'T', 'D', '', false)");
            Assert.True(Device.WaitFor("[wechat] SendMessageToWX.Req"));
            Assert.DoesNotContain("ThumbData", Line("[wechat]"));
        }

        [Fact]
        public void WeChatIsInstalled()
        {
            DeviceRun.Start();
            // Both checks answer the JSON string "1", hence the quotes.
            Assert.Equal("\"1\"", DeviceRun.Js("Torvevan.Login.CheckWXExist()"));
            Assert.Equal("\"1\"", DeviceRun.Js("Torvevan.Login.IsWXAppInstalled()"));
        }

        [Fact]
        public void WXLoginSendsAuthAndTheEntryTakesTheAnswer()
        {
            DeviceRun.Start(Page);
            DeviceRun.Js("Torvevan.Login.WXLogin('done')");
            Assert.True(Device.WaitFor("[wechat] SendAuth.Req Scope=snsapi_userinfo State="));
            Assert.True(Device.WaitFor(EntryShown));
            // The entry activity hands the answer on and is given up to 30 seconds to finish.
            Assert.True(Device.WaitFor("[activity] finished torvevan.android.webview.noo.wxapi.WXEntryActivity", 30000));
            // The login server can't be reached: the page is told so.
            Assert.True(Device.WaitFor("[console] done \""));
            Assert.True(Device.WaitFor("[toast] System.Net.WebException"));
        }

        [Fact]
        public void WxPayAnswerReachesTheCallbackUnpaid()
        {
            DeviceRun.Start(Page);
            DeviceRun.Js("Torvevan.WxPay.wxPay('done', 'wxA1', 'm1', 'pp1', 'Sign=WXPay', 'n1', '1700000000', 's1')");
            // The arguments are mapped by position, so the one after the prepay id, 'Sign=WXPay',
            // becomes PackageValue and the next one NonceStr. The log lists the fields in the
            // request's own order.
            Assert.True(Device.WaitFor("[wechat] PayReq AppId=wxA1 PartnerId=m1 PrepayId=pp1 NonceStr=n1 TimeStamp=1700000000 PackageValue=Sign=WXPay Sign=s1"));
            // No payment completes here, so the callback receives -2.
            Assert.True(Device.WaitFor("[console] done -2"));
        }

        [Fact]
        public void AliPayHandsTheUnpaidResultToTheCallback()
        {
            DeviceRun.Start(Page);
            DeviceRun.Js("Torvevan.AliPay.aliPay('done', 'app_id=1&biz_content=x')");
            Assert.True(Device.WaitFor("[alipay] PayV2 app_id=1&biz_content=x"));
            // The order string is handed on unchanged, and the unpaid result reaches the callback
            // as State 0 with an empty JSonData.
            Assert.True(Device.WaitFor("[console] done {\"State\":0,\"JSonData\":\"\"}"));
        }

        [Fact]
        public void DeviceIdAndSerial()
        {
            DeviceRun.Start();
            var id = DeviceRun.Js("Torvevan.DeviceInfo.getDeviceId()");
            // The expected values are the trimmed contents of the device's android_id and serial
            // files, returned as JSON strings.
            Assert.Equal("\"" + File.ReadAllText(Path.Combine(Device.DataDir, "android_id")).Trim() + "\"", id);
            var sn = DeviceRun.Js("Torvevan.DeviceInfo.getDeviceSN()");
            Assert.Equal("\"" + File.ReadAllText(Path.Combine(Device.DataDir, "serial")).Trim() + "\"", sn);
        }

        [Fact]
        public void SetScreenOrientationTurnsMainActivity()
        {
            var main = DeviceRun.Start();
            DeviceRun.Js("Torvevan.System.Advance.setScreenOrientation('1')");
            // "1" requests landscape and "0" portrait, read back from the activity object that
            // DeviceRun.Start returned.
            Assert.Equal(Android.Content.PM.ScreenOrientation.Landscape, main.RequestedOrientation);
            DeviceRun.Js("Torvevan.System.Advance.setScreenOrientation('0')");
            Assert.Equal(Android.Content.PM.ScreenOrientation.Portrait, main.RequestedOrientation);
        }
    }
}
