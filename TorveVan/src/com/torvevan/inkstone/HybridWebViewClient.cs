/*
 * Manages the page lifecycle in the WebView. On the first page start it registers a set of native
 * bridge objects with the view. On each page finish without a main-frame error it rebuilds the
 * global Torvevan JavaScript namespace from each bridge's getInstance() result. Initialized and
 * Error carry state between the callbacks, and the main activity's Error, NetConnectIntent and
 * netConnectActivity tie loads to the connection screen: a main-frame error while UId is empty
 * opens NetConnectActivity, and the next clean page finish closes it. URLs that don't contain http
 * are handed to other apps instead of loading.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Content;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Android.Content.Res;
using Java.Interop;
using System;
using static Android.Support.V4.App.ActivityCompat;
using Android.Media;
using System.Collections.Generic;
using Android.Util;
using Android.Provider;
using Torvevan;

namespace com.torvevan.inkstone
{
    public class HybridWebViewClient : WebViewClient
    {
        public override void OnPageStarted(Android.Webkit.WebView view, string url, Android.Graphics.Bitmap favicon)
        {
            try
            {
                base.OnPageStarted(view, url, favicon);
                // Only the first page start registers the bridges. Setting Initialized back to 1
                // at every start, even from 2, makes OnPageFinished rebuild the namespace after
                // each load: the first load goes 0 to 1 to 2, and the next link goes 2 to 1 to 2.
                if (Initialized == 0) InitializeJSInterface(view);
                Initialized = 1;
                // Both error flags reset at every page start, so only a failure in the current
                // load can block OnPageFinished, and the stored connection-screen intent is
                // dropped with them.
                Error = 0;

                Torvevan.JSIBaseClass.MainActivity.Error = 0;
                Torvevan.JSIBaseClass.MainActivity.NetConnectIntent = null;
            }
            catch (Exception ex)
            {
                // If InitializeJSInterface throws part-way, Initialized stays 0, so the next page
                // start retries registration from the start.
                Logs.Log(ex.ToString());
            }

        }

        /// <summary>
        /// 0 means the bridges aren't registered yet, 1 means the namespace must be built on the
        /// next page finish, and 2 means it is built for the current page.
        /// </summary>
        public int Initialized = 0;
        /// <summary>
        /// Set to 1 by a main-frame error while UId is empty; while it is 1, OnPageFinished neither
        /// builds the namespace nor closes the connection screen.
        /// </summary>
        public int Error = 0;
        /// <summary>
        /// Binds one bridge object, constructed with the view, under each JavaScript name; these
        /// names must match the ones OnPageFinished calls getInstance() on.
        /// </summary>
        private void InitializeJSInterface(Android.Webkit.WebView view)
        {
            Logs.Log("开注入对象");
            Logs.Log("==========================================");
            // 注入会被重载的对象
            view.EvaluateJavascript("var Torvevan=new Object()", null);

            // 应用可修改的全局变量
            Logs.Log("注入Dbsoft.Device");
            Logs.Log("==========================================");
            view.EvaluateJavascript("Torvevan.Device=new Object()", null);

            view.AddJavascriptInterface(new TorvevanSystem(view), "dbfxsystem");
            Logs.Log("dbfxsystem");
            Logs.Log("==========================================");

            view.AddJavascriptInterface(new TorveVanNotification(view), "dbfxnotification");
            Logs.Log("dbfxnotification");
            Logs.Log("==========================================");

            view.AddJavascriptInterface(new TorvevanSystemAdvance(view), "dbfxsystemadvance");
            Logs.Log("dbfxsystemadvance");
            Logs.Log("==========================================");

            view.AddJavascriptInterface(new TorvevanSystemLocationService(view), "dbfxsystemlocation");
            Logs.Log("dbfxsystemlocation");
            Logs.Log("==========================================");

            view.AddJavascriptInterface(new TorvevanDeviceBlueTooth(view), "dbfxdevbluetooth");
            Logs.Log("dbfxdevbluetooth");
            Logs.Log("==========================================");

            view.AddJavascriptInterface(new TorvevanPrinting(view), "dbfxprinting");
            Logs.Log("dbfxprinting");
            Logs.Log("==========================================");

            view.AddJavascriptInterface(new WXSDK(view), "WXSDK");
            Logs.Log("WXSDK");
            Logs.Log("==========================================");

            view.AddJavascriptInterface(new TorvevanPayWXPay(view), "dbfxpayservice");
            Logs.Log("dbfxpayservice");
            Logs.Log("==========================================");

            view.AddJavascriptInterface(new TorvevanPayAliPay(view), "dbsoftpayalipay");
            Logs.Log("dbsoftpayalipay");
            Logs.Log("==========================================");

            view.AddJavascriptInterface(new TorvevanDevice(view), "dbsoftdevice");
            Logs.Log("dbsoftdevice");
            Logs.Log("==========================================");

            view.AddJavascriptInterface(new TorvevanSecurity(view), "dbsoftsecurity");
            Logs.Log("dbsoftsecurity");

            Initialized = 1;
            Logs.Log("==========================================");
        }
        public override void OnPageFinished(Android.Webkit.WebView view, string url)
        {

            base.OnPageFinished(view, url);
            // A failed load leaves Initialized at 1, so the next successful finish still builds
            // the namespace.
            if (Initialized == 1 && Error == 0)
            {

                Logs.Log("开注入对象");
                Logs.Log("==========================================");
                // 注入会被重载的对象--首次加载
                view.EvaluateJavascript("var Torvevan=new Object()",null);

                // 应用可修改的全局变量
                Logs.Log("注入Dbsoft.Device");
                Logs.Log("==========================================");
                view.EvaluateJavascript("Torvevan.Device=new Object()",null);

                Logs.Log("开始注入名字空间");
                Logs.Log("==========================================");

                // Each line hangs a bridge's getInstance() result under the Torvevan root;
                // Notification and Advance attach to System, so System must be assigned before
                // them, and BlueTooth needs the Device object created above.
                view.EvaluateJavascript("Torvevan.System=dbfxsystem.getInstance()",null);
                Logs.Log("Torvevan.System");
                Logs.Log("==========================================");

                view.EvaluateJavascript("Torvevan.System.Notification=dbfxnotification.getInstance()",null);
                Logs.Log("Torvevan.System.Notification");
                Logs.Log("==========================================");

                view.EvaluateJavascript("Torvevan.System.Advance=dbfxsystemadvance.getInstance()",null);
                Logs.Log("Torvevan.System.Advance");
                Logs.Log("==========================================");

                view.EvaluateJavascript("Torvevan.Device.BlueTooth=dbfxdevbluetooth.getInstance()",null);
                Logs.Log("Torvevan.Device.BlueTooth");
                Logs.Log("==========================================");

                view.EvaluateJavascript("Torvevan.Printing=dbfxprinting.getInstance()",null);
                Logs.Log("Torvevan.Printing");
                Logs.Log("==========================================");

                view.EvaluateJavascript("Torvevan.WxPay=dbfxpayservice.getInstance()",null);
                Logs.Log("Torvevan.PayService WX");
                Logs.Log("==========================================");

                view.EvaluateJavascript("Torvevan.AliPay=dbsoftpayalipay.getInstance()",null);
                Logs.Log("Torvevan.PayService Ali");
                Logs.Log("==========================================");

                view.EvaluateJavascript("Torvevan.DeviceInfo=dbsoftdevice.getInstance()", null);
                Logs.Log("Torvevan.DeviceInfo ");
                Logs.Log("==========================================");

                view.EvaluateJavascript("Torvevan.Login=WXSDK.getInstance()", null);
                Logs.Log("Torvevan.Login");
                Logs.Log("==========================================");

                view.EvaluateJavascript("Torvevan.Security=dbsoftsecurity.getInstance()", null);
                Logs.Log("Torvevan.Security");
                Logs.Log("==========================================");

                Initialized = 2;

            }

            // Runs whatever Initialized is, closing the connection screen after any error-free
            // finish and clearing the reference so a later error can open a new one.
            if (Torvevan.JSIBaseClass.MainActivity.netConnectActivity != null && Error == 0)
            {
                Torvevan.JSIBaseClass.MainActivity.netConnectActivity.Finish();
                Torvevan.JSIBaseClass.MainActivity.OverridePendingTransition(Android.Resource.Animation.FadeIn, Android.Resource.Animation.SlideOutRight);
                Torvevan.JSIBaseClass.MainActivity.netConnectActivity = null;
            }
        }

        public override void OnReceivedHttpError(Android.Webkit.WebView view, IWebResourceRequest request, WebResourceResponse errorResponse)
        {
            base.OnReceivedHttpError(view, request, errorResponse);
        }


        public override void OnReceivedError(Android.Webkit.WebView view, IWebResourceRequest request, WebResourceError error)
        {

            base.OnReceivedError(view, request, error);

            // Only main-frame failures while UId is an empty string count; subresource errors, or
            // errors once a user id exists, change nothing.
            if (request.IsForMainFrame && Torvevan.JSIBaseClass.MainActivity.UId == "") {
                Error = 1;
                Torvevan.JSIBaseClass.MainActivity.Error = 1;
                // Opens the screen only if none is showing, so repeated errors don't stack copies;
                // NetConnectActivity stores itself in netConnectActivity on create.
                if (Torvevan.JSIBaseClass.MainActivity.netConnectActivity == null)
                {
                    Torvevan.JSIBaseClass.MainActivity.NetConnectIntent = new Intent(view.Context, typeof(NetConnectActivity));
                    Torvevan.JSIBaseClass.MainActivity.StartActivity(Torvevan.JSIBaseClass.MainActivity.NetConnectIntent);
                    Torvevan.JSIBaseClass.MainActivity.OverridePendingTransition(Resource.Animation.dbwv_slide_in_left, Resource.Animation.dbwv_slide_out_right);
                }
            }
        }
        //重写shouldOverrideUrlLoading()方法，使点击网页里面的链接还是在当前的webview里跳转，不跳到浏览器那边。
        [Obsolete]
        public override bool ShouldOverrideUrlLoading(Android.Webkit.WebView view, String url)
        {

            Logs.Log("aa===================================================");
            Logs.Log(url + " " + view.OriginalUrl);
            Android.Widget.Toast.MakeText(view.Context, url, ToastLength.Long);
            // A URL containing http anywhere, https included, goes to the base call and loads in
            // place; anything else, such as tel:, is given to other apps and always reports
            // handled.
            if (url.IndexOf("http") < 0)   //处理非网页链接		
            {
                Intent intent;
                try
                {
                    // The first attempt reads the URL as an intent: URI, then adds BROWSABLE and
                    // clears the component (and the selector on newer versions), so the system
                    // picks the target from data and category.
                    intent = Intent.ParseUri(url, IntentUriType.AndroidAppScheme);

                    intent.AddCategory("android.intent.category.BROWSABLE");
                    intent.SetComponent(null);
                    if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.IceCreamSandwich)
                    {
                        intent.Selector = null;
                    }
                    // With no matching activity, or if parsing throws, control falls through to
                    // the plain-scheme attempt.
                    IList<ResolveInfo> resolves = view.Context.PackageManager.QueryIntentActivities(intent, Android.Content.PM.PackageInfoFlags.Activities);

                    if (resolves.Count > 0)
                    {
                        view.Context.StartActivity(intent);
                        return true;
                    }


                }
                catch (Exception e)
                {
                    Console.WriteLine(e.ToString());

                }

                try
                {
                    // The second attempt starts the intent in a new task without checking for
                    // handlers; if none exists, the exception is logged and the URL still counts
                    // as handled.
                    intent = Intent.ParseUri(url, IntentUriType.Scheme);
                    intent.AddCategory("android.intent.category.BROWSABLE");
                    intent.SetComponent(null);
                    intent.Selector = null;
                    intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.SingleTop);
                    view.Context.StartActivity(intent);
                }
                catch (Exception se)
                {
                    Console.WriteLine("================================");
                    Console.WriteLine(se.ToString());
                }
                return true;
            }


            return base.ShouldOverrideUrlLoading(view, url);
        }

    }
}
