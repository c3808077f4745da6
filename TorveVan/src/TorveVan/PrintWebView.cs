/*
 * Wraps the WebView passed to its constructor, keeping it in a private field for its page-setting
 * and print methods.
 */
using Android.Content;
using Android.Webkit;
using Android.Widget;
using Android.Graphics.Pdf;
using com.torvevan.inkstone;
using Java.Util.Prefs;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Torvevan
{
    /// <summary>
    /// 持有用于打印的webview
    /// </summary>
    public class PrintWebView
    {
        private WebView printWebView = null;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="webview"></param>
        public PrintWebView(WebView webview)
        {
            // The reference is kept as given, and no setup of the view happens here.
            printWebView = webview;

        }

        public void PageSetting()
        {
        }

        public void Print()
        {
        }

    }
}
