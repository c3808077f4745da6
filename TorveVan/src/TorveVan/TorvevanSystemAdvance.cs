/*
 * Opens native screens when the web page asks: a barcode scanner, a camera or image picker with
 * cropping and upload settings, and a video call. It also switches screen orientation. Each method
 * only packs its arguments into Intent extras or shared settings and starts the activity through
 * MainActivity.StartActivityForResult. Request code 32 is used for the scanner and 1 for the other
 * screens. The page's callback name travels with the intent under JsCallBack or Callback.
 */
using System;
using Android.Content;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Java.Interop;
using Newtonsoft.Json;
using Org.Json;
using com.torvevan.inkstone;
using com.torvevan.inkstone.dbfx.VideoCall;

namespace Torvevan
{
    //系统高级设置
    public class TorvevanSystemAdvance : JSIBaseClass
    {
        public TorvevanSystemAdvance(WebView webv) : base()
        { this.webView = webv;
            this.context = webv.Context;
        }

        [Java.Interop.Export("barCodeScan")]
        [Android.Webkit.JavascriptInterface]
        public void barCodeScan(string callback)
        {
            com.torvevan.inkstone.Logs.Log("==================================");
            com.torvevan.inkstone.Logs.Log("加载扫码");
            var intent = new Intent(context, typeof(BCScannerActivity));
            intent.PutExtra("JsCallBack", callback);
            MainActivity.StartActivityForResult(intent, 32);
         }
        [Java.Interop.Export("cameraStart")]
        [Android.Webkit.JavascriptInterface]
        public void cameraStart(string callback,string url,string msgbody, int w,int h)
        {
            com.torvevan.inkstone.Logs.Log("==========================================");
            com.torvevan.inkstone.Logs.Log("开始加载相机");
            var intent = new Intent(context, typeof(com.torvevan.inkstone.ImageCropper));
            // Mode '0' goes with ImageCropper and '1' with ImagePickerActivity. W and H are passed
            // as ints, exactly as the page gave them.
            intent.PutExtra("Mode", "0");
            intent.PutExtra("Callback", callback);
            intent.PutExtra("UploadUrl", url);
            intent.PutExtra("MsgBody", msgbody);
            intent.PutExtra("W", w);
            intent.PutExtra("H", h);
            MainActivity.StartActivityForResult(intent, 1);
        }
        [Java.Interop.Export("pickingImage")]
        [Android.Webkit.JavascriptInterface]
        public void pickingImage(string callback, string url, string msgbody, int w, int h)
        {
            com.torvevan.inkstone.Logs.Log("==========================================");
            com.torvevan.inkstone.Logs.Log("浏览图片");
            var intent = new Intent(context, typeof(com.torvevan.inkstone.ImagePickerActivity));
            intent.PutExtra("Mode", "1");
            intent.PutExtra("Callback", callback);
            intent.PutExtra("UploadUrl", url);
            intent.PutExtra("MsgBody", msgbody);
            intent.PutExtra("W", w);
            intent.PutExtra("H", h);
            MainActivity.StartActivityForResult(intent, 1);
        }
       
        [Java.Interop.Export("take2PickImage")]
        [Android.Webkit.JavascriptInterface]
        public void take2PickImage(string callback, string url, int w, int h,int croppermode,int aspectratio)
        {
            com.torvevan.inkstone.Logs.Log("==========================================");
            com.torvevan.inkstone.Logs.Log("开始选择图片");
            var intent = new Intent(context, typeof(com.torvevan.inkstone.ImageCropper));
            // Same launch as cameraStart, but with an empty MsgBody and two extra ints for the
            // crop mode and aspect ratio.
            intent.PutExtra("Mode", "0");
            intent.PutExtra("Callback", callback);
            intent.PutExtra("UploadUrl", url);
            intent.PutExtra("MsgBody", "");
            intent.PutExtra("W", w);
            intent.PutExtra("H", h);
            intent.PutExtra("CropperMode", croppermode);
            intent.PutExtra("FixAspectRatio", aspectratio);
            MainActivity.StartActivityForResult(intent, 1);
        }
        [Java.Interop.Export("makeVideoCall")]
        [Android.Webkit.JavascriptInterface]
        public void makeVideoCall(string uid,string appid,string roomid, string title = "",string logourl = "")
        {
            try
            {
                // Room, app id, title and logo are written to shared static settings before the
                // activity starts. Any exception is shown as a toast with its full text.
                TorveVan.Agora.Shared.Helpers.AgoraSettings.Current.RoomName = roomid;
                TorveVan.Agora.Shared.AgoraTestConstants.AgoraAPI = appid;
                TorveVan.Agora.Shared.Helpers.AgoraSettings.Current.RoomTitle = title;
                TorveVan.Agora.Shared.Helpers.AgoraSettings.Current.RemoteLogo = logourl;
                var intent = new Intent(context, typeof(VideoCallActivity));
                MainActivity.StartActivityForResult(intent, 1);
            }
            catch (Exception e)
            {
                Android.Widget.Toast.MakeText(context, e.ToString(), ToastLength.Long).Show();
            }
        }
        [Java.Interop.Export("setScreenOrientation")]
        [Android.Webkit.JavascriptInterface]
        public void setScreenOrientation(string mode)
        {
            try
            {
                // Only '1' selects landscape; anything else, including an empty or null value,
                // selects portrait.
                if (mode == "1")
                    MainActivity.RequestedOrientation = Android.Content.PM.ScreenOrientation.Landscape;
                else
                    MainActivity.RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;
            }
            catch (Exception e)
            {
                Android.Widget.Toast.MakeText(context, e.ToString(), ToastLength.Long).Show();
            }
        }

    }
}
