/*
 * Base for objects that WebView script can call: getInstance hands back the object itself,
 * setUserId stores the user id on the shared MainActivity, and InvokeJsCallback runs script in the
 * page. The static MainActivity field must be set before InvokeJsCallback or setUserId runs,
 * because both go through it.
 */
using System;
using Android.Content;
using Android.Support.V4.Content;
using Android.Support.V4.App;
using Java.Interop;
using Android.Webkit;

namespace Torvevan
{
    /// <summary>
    /// Javascript基础类，所有JSModule都需要从该类进行派生
    /// </summary>
    public class JSIBaseClass : Java.Lang.Object
    {
        //webView自身引用
        public WebView webView = null;
        public Context context = null;
        //JS接口的对象名
        public string Name = "";

        //System
        public static com.torvevan.inkstone.MainActivity MainActivity;
        public static WebView WebView;

        /// <summary>
        /// 获取实例对象
        /// </summary>
        /// <returns></returns>
        [Export("getInstance")]
        [JavascriptInterface]
        public virtual Java.Lang.Object getInstance()
        {
            com.torvevan.inkstone.Logs.Log("================================================");
            com.torvevan.inkstone.Logs.Log("获取对象实例:" + Name);
            return this;
        }


        /// <summary>
        /// 回调JS
        /// </summary>
        /// <param name="jscb"></param>
        /// <param name="paras"></param>
        public static void InvokeJsCallback(string jscb, string paras)
        {
            // paras is inserted as-is, so it must already be valid script text: jscb "onScan" with
            // paras "\"abc\"" gives onScan("abc").
            var js = jscb + "(" + paras + ")";
            MainActivity.ExecuteJs(js);
        }

        //保存登录用户名
        [Export]
        [JavascriptInterface]
        public void setUserId(string uid)
        {
            // Goes through the static MainActivity, not this object's own context field.
            MainActivity.UId = uid;
            com.torvevan.inkstone.Logs.Log("用户Id:" + uid);

        }

    }
}
