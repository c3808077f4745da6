/*
 * Hosts the app's home page in a JavaScript-enabled WebView and stores this activity and that view
 * in JSIBaseClass's static fields. HomeUrl is loaded from configuration. ExecuteJs and
 * SetRuntimeMode marshal their work onto the UI thread, so they can be called from background
 * threads.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Webkit;
using Torvevan;

namespace com.torvevan.inkstone
{
    //主界面：承载应用页面的WebView
    [Activity(Label = "青石砚台", MainLauncher = true, Icon = "@drawable/icon")]
    public class MainActivity : Activity
    {
        public static string DeviceSN => Build.Serial;
        public string HomeUrl = "";
        public string UId = "";
        public int Error = 0;
        public Intent NetConnectIntent = null;
        public NetConnectActivity netConnectActivity = null;
        public WebView PrintWebView = null;
        //主界面停止时通知
        public event Action ActivityStop;
        WebView webView = null;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.Main);
            webView = FindViewById<WebView>(Resource.Id.webView);
            PrintWebView = FindViewById<WebView>(Resource.Id.printWebView);
            JSIBaseClass.MainActivity = this;
            JSIBaseClass.WebView = webView;
            webView.Settings.JavaScriptEnabled = true;
            webView.SetWebViewClient(new HybridWebViewClient());
            // The second argument is passed to GetConfiguration as the default address.
            HomeUrl = InkstoneConfig.GetConfiguration("HomeUrl", "https://lc.example");
            //启动画面
            StartActivity(new Intent(this, typeof(Splash)));
            webView.LoadUrl(HomeUrl);
        }

        //在主WebView中执行脚本
        public void ExecuteJs(string js)
        {
            // EvaluateJavascript must run on the UI thread, and the script's result is handed to
            // JSCallBack.
            RunOnUiThread(() => webView.EvaluateJavascript(js, new JSCallBack()));
        }

        //重新加载首页
        public void SetRuntimeMode()
        {
            RunOnUiThread(() => webView.LoadUrl(HomeUrl));
        }

        protected override void OnStop()
        {
            base.OnStop();
            // Subscribers are notified after the base stop, and nothing happens when none are
            // attached.
            ActivityStop?.Invoke();
        }
    }
}
