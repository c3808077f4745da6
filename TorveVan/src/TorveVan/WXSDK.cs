/*
 * Exposes WeChat sharing, login, install checks and mini-program launching to JavaScript running
 * in a WebView. Each exported method builds an SDK request object, such as a webpage, text or
 * image message, an auth request or a mini-program launch. It then hands that object to the lazily
 * created API handle, which is registered with the app id on first use, so registration always
 * comes before the first request. UShare dispatches either to SharePage or to the system share
 * sheet. The only state is that API handle and the static login callback string.
 */
using Java.Interop;
using System;
using System.IO;
using Xamarin.Android.Net;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Android.App;
using Android.Widget;
using Android.OS;
using Android.Content;
using Android.Net;
using Android.Runtime;
using Android.Telephony;
using Android.Support.V4.App;
using Android.Content.PM;
using Android.Webkit;
using Android.Support.V4.Widget;
using System.Net;  
using Xamarin.Essentials;
using Com.Tencent.MM.Opensdk.Openapi;
using Com.Tencent.MM.Opensdk.Modelmsg;
using Com.Tencent.MM.Opensdk.Modelbase;
using Com.Tencent.MM.Opensdk.Modelbiz;
using Android.Graphics;

namespace Torvevan
{
    public class WXSDK : JSIBaseClass
    {
        /// <summary>
        /// Read only when the API handle is first created, so changing it afterwards has no effect
        /// on an instance that already holds a handle.
        /// </summary>
        public static string WX_APPId = "YOUR_WECHAT_APP_ID";

        /// <summary>
        /// Backing field for WXAPI, null until first use; WXLogin reads it directly after its own
        /// WXAPI access has filled it.
        /// </summary>
        IWXAPI wxAPI = null;
        /// <summary>
        /// Keeps the view in the inherited webView field, plus its application context, which
        /// outlives any activity, for creating the API handle.
        /// </summary>
        public WXSDK(Android.Webkit.WebView webv)
            : base()
        {
            webView = webv;
            context = webv.Context.ApplicationContext;
        }


        private IWXAPI WXAPI
        {
            get
            {
                if (wxAPI == null)
                {
                    // Created once per instance and registered straight away, so every SendReq
                    // below goes through a registered handle.
                    wxAPI = Com.Tencent.MM.Opensdk.Openapi.WXAPIFactory.CreateWXAPI(this.context, WXSDK.WX_APPId, false);
                    wxAPI.RegisterApp(WXSDK.WX_APPId);
                }

                return wxAPI;
            }
        }

        /// <summary>
        /// Shares a link card: friendsCircle true posts to the timeline scene, false sends to a
        /// chat session, and the page url is also placed in MessageExt. Only an empty imgurl skips
        /// the thumbnail; any other value is downloaded synchronously into ThumbData.
        /// </summary>
        [JavascriptInterface, Export("SharePage")]
        public void SharePage(string url, string title,string description,string imgurl,bool friendsCircle)
        {
            //分享好友                 
            WXWebpageObject webpage = new WXWebpageObject();
            webpage.WebpageUrl = url;
            var msg = new WXMediaMessage(webpage);
            msg.Title = title;
            msg.Description = description;
            msg.MessageExt = url;
            if (imgurl != "")
                msg.ThumbData = GetThumbData(imgurl);

            SendMessageToWX.Req req = new SendMessageToWX.Req();
            // The tick count changes every 100 ns, so successive shares normally get different
            // transaction ids.
            req.Transaction = DateTime.Now.Ticks.ToString();
            req.Message = msg;
            req.Scene = friendsCircle ? SendMessageToWX.Req.WXSceneTimeline : SendMessageToWX.Req.WXSceneSession;
            WXAPI.SendReq(req);
        }

        /// <summary>
        /// Same as SharePage, except that MessageExt carries the supplied code instead of the url.
        /// </summary>
        [JavascriptInterface, Export("SharePage2Code")]
        public void SharePage2Code(string url, string title, string description, string imgurl, bool friendsCircle, string code)
        {
            //分享好友                 
            WXWebpageObject webpage = new WXWebpageObject();
            webpage.WebpageUrl = url;
            var msg = new WXMediaMessage(webpage);
            msg.Title = title;
            msg.Description = description;
            msg.MessageExt = code;
            if (imgurl != "")
                msg.ThumbData = GetThumbData(imgurl);

            SendMessageToWX.Req req = new SendMessageToWX.Req();
            req.Transaction = DateTime.Now.Ticks.ToString();
            req.Message = msg;
            req.Scene = friendsCircle ? SendMessageToWX.Req.WXSceneTimeline : SendMessageToWX.Req.WXSceneSession;
            WXAPI.SendReq(req);
        }

        /// <summary>
        /// Sends plain text to a chat session, with the same text used as the description, and
        /// labels the request with a fresh GUID.
        /// </summary>
        [JavascriptInterface, Export("ShareMsg")]
        public void ShareMsg(string msgstr)
        {
            WXTextObject textObj=new WXTextObject();
            textObj.Text= msgstr;

            WXMediaMessage msg=new WXMediaMessage();

            msg.mediaObject= textObj;
            msg.Description = msgstr;

            SendMessageToWX.Req req = new SendMessageToWX.Req();
            req.Transaction = Guid.NewGuid().ToString(); //唯一识别
            req.Message = msg;
            req.Scene = SendMessageToWX.Req.WXSceneSession;//对话
            WXAPI.SendReq(req);
        }

        /// <summary>
        /// Downloads the image once and decodes it. The full bitmap is sent as the image, while a
        /// 50x50 PNG copy becomes the thumbnail. The quality argument 0 has no effect for PNG,
        /// which is lossless.
        /// </summary>
        [JavascriptInterface, Export("ShareImage")]
        public void ShareImage(string imgurl)
        {
            var stream = new MemoryStream(GetThumbData(imgurl));
            var bitmap = BitmapFactory.DecodeStream(stream);

            // Filtering smooths the downscale, but the aspect ratio is not kept, so a 400x200
            // image becomes a squashed 50x50 thumbnail.
            var thumbBitmap = Bitmap.CreateScaledBitmap(bitmap, 50, 50, true);
            stream = new MemoryStream ();
            thumbBitmap.Compress(Bitmap.CompressFormat.Png, 0, stream);
            byte[] thumbData = stream.ToArray();

            WXImageObject imageObj = new WXImageObject(bitmap);           

            WXMediaMessage msg = new WXMediaMessage();
            msg.mediaObject = imageObj;
            msg.ThumbData = thumbData;

            SendMessageToWX.Req req = new SendMessageToWX.Req();
            req.Transaction= Guid.NewGuid().ToString(); 
            req.Message = msg;
            req.Scene = SendMessageToWX.Req.WXSceneSession;//对话
            WXAPI.SendReq(req);
        }

        /// <summary>
        /// Blocking download of the whole resource into memory; any network or URL error propagates
        /// as an exception to the calling share method.
        /// </summary>
        byte[] GetThumbData(string imgurl)
        {
            return new WebClient().DownloadData(imgurl);
        }


        /// <summary>
        /// Same answer as IsWXAppInstalled, under a second JavaScript name.
        /// </summary>
        [JavascriptInterface, Export("CheckWXExist")]
        public string CheckWXExist()
        {
            return IsWXAppInstalled();
        }

        /// <summary>
        /// Static, so the callback string from the last successful WXLogin call is shared by all
        /// instances and remains after the call returns.
        /// </summary>
        public static string LoginCallBack;
        /// <summary>
        /// Starts a WeChat authorization for user info. When the app isn't installed it returns at
        /// once, and the callback is not stored.
        /// </summary>
        [JavascriptInterface, Export("WXLogin")]
        public void WXLogin(string callback)
        {
            if (!WXAPI.IsWXAppInstalled)
                return;

            LoginCallBack = callback;
            SendAuth.Req req = new SendAuth.Req();
            req.Scope = "snsapi_userinfo";
            var stateBytes = new byte[4];
            using (var rng = System.Security.Cryptography.RandomNumberGenerator.Create())
                rng.GetBytes(stateBytes);
            // Masking with int.MaxValue clears the sign bit, so the state is never negative; bytes
            // FF FF FF FF read as -1 and become 2147483647.
            req.State = (BitConverter.ToInt32(stateBytes, 0) & int.MaxValue).ToString();
            wxAPI.SendReq(req);


        }
        /// <summary>
        /// Returns "1" or "0" as text so the JavaScript caller gets a plain string.
        /// </summary>
        [JavascriptInterface, Export("IsWXAppInstalled")]
        public string IsWXAppInstalled()
        {
            if (WXAPI.IsWXAppInstalled)
                return "1";
            else
                return "0";
        }

        /// <summary>
        /// mode "0" shares to the timeline and "1" to a chat; any other value, null included, opens
        /// the system share chooser.
        /// </summary>
        [JavascriptInterface, Export("UShare")]
        public void UShare(string title, string descr, string thumImage, string webpageUrl, string mode)
        {
            if (mode == "0")
            {
                SharePage(webpageUrl, title, descr, thumImage, true);
            }
            else if (mode == "1")
            {
                SharePage(webpageUrl, title, descr, thumImage, false);
            }
            else
            {
                //分享系统页面
                Intent intent = new Intent();
                intent.SetAction("android.intent.action.SEND");
                intent.SetType("image/*");
                // In the chooser branch, thumImage is parsed as the image Uri to attach, and the
                // page url goes in as the text extra.
                var imgUri = Android.Net.Uri.Parse(thumImage);
                intent.PutExtra(Intent.ExtraStream, imgUri);
                intent.PutExtra("android.intent.extra.SUBJECT", title);
                intent.PutExtra("android.intent.extra.TEXT", webpageUrl);
                intent.SetFlags(ActivityFlags.NewTask);

                intent = Intent.CreateChooser(intent, "分享");
                MainActivity.StartActivity(intent);
            }
        }

        //打开微信小程序
        [JavascriptInterface, Export("NavToMiniProgram")]
        public void NavToMiniProgram(string mpid, string path, string exdata)
        {
            // Launches the mini program identified by mpid, optionally at path, and passes exdata
            // through unchanged.
            WXLaunchMiniProgram.Req req = new WXLaunchMiniProgram.Req();
            req.UserName = mpid; // 填小程序原始id
            req.Path = path; //拉起小程序页面的可带参路径，不填默认拉起小程序首页
            req.ExtData = exdata; // 可选打开 开发者服务器返回的可选信息
            WXAPI.SendReq(req);

        }

    }
}
