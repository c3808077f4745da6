// Stand-in for the WeChat OpenSDK (Com.Tencent.MM.Opensdk): WeChat is installed, prints each request and answers with a user cancel through the app's entry activity.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Drawing.Imaging;
using Android.Content;
using Android.Host;
using Com.Tencent.MM.Opensdk.Modelbase;
using Com.Tencent.MM.Opensdk.Modelmsg;

namespace Com.Tencent.MM.Opensdk.Modelbase
{
    /// <summary>
    /// Nothing leaves the process. SendReq prints the request's public fields, recursing into SDK
    /// objects and measuring images, then starts the app's entry activity, whose HandleIntent
    /// builds a cancelled response.
    /// </summary>
    public abstract class BaseReq
    {
        public string Transaction;
        public abstract int Type { get; }
    }

    public class BaseResp
    {
        public int errCode;
        public string ErrStr;
        public int Type { get; internal set; }
    }
}

namespace Com.Tencent.MM.Opensdk.Modelmsg
{
    public class WXMediaMessage
    {
        public interface IMediaObject { }
        public IMediaObject mediaObject;
        public string Title, Description, MessageExt;
        public byte[] ThumbData;
        public WXMediaMessage() { }
        public WXMediaMessage(IMediaObject mediaObject) { this.mediaObject = mediaObject; }
    }

    public class WXWebpageObject : WXMediaMessage.IMediaObject { public string WebpageUrl; }
    public class WXTextObject : WXMediaMessage.IMediaObject { public string Text; }

    public class WXImageObject : WXMediaMessage.IMediaObject
    {
        public Android.Graphics.Bitmap Image;
        public WXImageObject(Android.Graphics.Bitmap bitmap) { Image = bitmap; }
    }

    public class SendMessageToWX
    {
        public class Req : BaseReq
        {
            public const int WXSceneSession = 0, WXSceneTimeline = 1;
            public WXMediaMessage Message;
            public int Scene;
            public override int Type => 2;
        }
    }

    public class SendAuth
    {
        public class Req : BaseReq
        {
            public string Scope, State;
            public override int Type => 1;
        }

        public class Resp : BaseResp
        {
            public string Code, OpenId;
        }
    }
}

namespace Com.Tencent.MM.Opensdk.Modelbiz
{
    public class WXLaunchMiniProgram
    {
        public class Req : BaseReq
        {
            public string UserName, Path, ExtData;
            public override int Type => 19;
        }
    }
}

namespace Com.Tencent.MM.Opensdk.Modelpay
{
    public class PayReq : BaseReq
    {
        public string AppId, PartnerId, PrepayId, NonceStr, TimeStamp, PackageValue, Sign, ExtData;
        public override int Type => 5;
    }
}

namespace Com.Tencent.MM.Opensdk.Openapi
{
    public interface IWXAPIEventHandler
    {
        void OnReq(BaseReq req);
        void OnResp(BaseResp resp);
    }

    public interface IWXAPI
    {
        bool IsWXAppInstalled { get; }
        bool RegisterApp(string appId);
        bool SendReq(BaseReq req);
        bool HandleIntent(Intent intent, IWXAPIEventHandler handler);
    }

    public static class WXAPIFactory
    {
        /// <summary>
        /// appId and checkSignature are ignored; the API always reports WeChat as installed and
        /// registration as successful.
        /// </summary>
        public static IWXAPI CreateWXAPI(Context context, string appId, bool checkSignature) => new WXApi(context);
    }

    class WXApi : IWXAPI
    {
        readonly Context context;
        public WXApi(Context context) { this.context = context; }
        public bool IsWXAppInstalled => true;
        public bool RegisterApp(string appId) => true;

        // WeChat gets the request, the user cancels, and WeChat answers through <package>.wxapi.WX(Pay)EntryActivity.
        public bool SendReq(BaseReq req)
        {
            Device.Print("[wechat] " + req.GetType().FullName.Split('.').Last().Replace('+', '.') + Describe(req, ""));
            var entry = Device.App.GetType("torvevan.android.webview.noo.wxapi." + (req.Type == 5 ? "WXPayEntryActivity" : "WXEntryActivity"));
            var intent = new Intent(context, entry).SetFlags(ActivityFlags.NewTask);
            intent.PutExtra("_wxapi_command_type", req.Type);
            intent.PutExtra("_wxapi_baseresp_errcode", -2);
            context.StartActivity(intent);
            return true;
        }

        public bool HandleIntent(Intent intent, IWXAPIEventHandler handler)
        {
            int type = intent.GetIntExtra("_wxapi_command_type", 0);
            var resp = type == 1 ? new SendAuth.Resp() : new BaseResp();
            resp.Type = type;
            // Only the type and error code are read back from the intent, so all other response
            // fields stay unset.
            resp.errCode = intent.GetIntExtra("_wxapi_baseresp_errcode", 0);
            handler.OnResp(resp);
            return true;
        }

        static readonly ImageFormat[] Formats = { ImageFormat.Png, ImageFormat.Jpeg, ImageFormat.Gif, ImageFormat.Bmp };

        static string Describe(object o, string prefix)
        {
            var s = "";
            foreach (var f in o.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                var v = f.GetValue(o);
                if (v is byte[] b)
                {
                    using (var img = System.Drawing.Image.FromStream(new MemoryStream(b)))
                        s += $" {prefix}{f.Name}={img.Width}x{img.Height} {Formats.FirstOrDefault(x => x.Guid == img.RawFormat.Guid)} {b.Length} bytes";
                }
                else if (v is Android.Graphics.Bitmap bm)
                    s += $" {prefix}{f.Name}={bm.Width}x{bm.Height}";
                else if (v != null && v.GetType().Assembly == typeof(WXApi).Assembly)
                    s += Describe(v, prefix + f.Name + ".");
                else if (v != null)
                    s += $" {prefix}{f.Name}={v}";
            }
            return s;
        }
    }
}
