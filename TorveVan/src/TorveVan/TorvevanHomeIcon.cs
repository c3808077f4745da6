/*
 * Exposes addIcon and addIconByIconUrl to scripts in the WebView given to the constructor, taking
 * a title, an icon or icon URL, and a target URL.
 */
using Android.Webkit;
using Java.Interop;
using Android.Graphics;
using com.torvevan.inkstone;



namespace Torvevan
{
    /// <summary>
    /// 桌面图标接口类
    /// </summary>
    public class TorvevanHomeIcon : JSIBaseClass
    {
        public TorvevanHomeIcon(WebView webv)
        {
            webView = webv;
        }

        [Export]
        [JavascriptInterface]
        public void addIcon(string Title, string Icon, string Url)
        {
        }

        [Export]
        [JavascriptInterface]
        public void addIconByIconUrl(string Title, string IconUrl, string Url)
        {
        }

    }
}
