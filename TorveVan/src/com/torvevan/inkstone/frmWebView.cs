/*
 * Shows a full-screen JavaScript-enabled WebView that loads the address in the Uri extra. The
 * plain WebViewClient keeps link navigation inside this view instead of handing it to another app.
 */
using Android.App;
using Android.OS;
using Android.Webkit;

namespace com.torvevan.inkstone
{
    //打开指定网址(Uri)的浏览页面
    [Activity(Label = "青石砚台")]
    public class frmWebView : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            var webView = new WebView(this);
            webView.Settings.JavaScriptEnabled = true;
            webView.SetWebViewClient(new WebViewClient());
            SetContentView(webView);
            webView.LoadUrl(Intent.GetStringExtra("Uri"));
        }
    }
}
