/*
 * Bridges WebView's asynchronous script-result callback to a plain JSValue holder, storing
 * whatever the platform delivers in the holder's Value.
 */
using System;

using Android.Content;
using Android.Runtime;
using Android.Webkit;
using Java.Interop;

namespace Torvevan
{
    /// <summary>
    /// JS异步回调类
    /// </summary>
    public class JSCallBack : Java.Lang.Object, IValueCallback
    {

        private JSValue JSValue = null;

        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        public JSCallBack()
        {

        }


        /// <summary>
        /// 构造函数
        /// </summary>
        public JSCallBack(JSValue jsValue)
        {
            this.JSValue = jsValue;
        }
        #endregion

        /// <summary>
        /// 系统回调方法
        /// </summary>
        /// <param name="value"></param>
        public void OnReceiveValue(Java.Lang.Object value)
        {
            // Without a holder, as with the parameterless constructor, the delivered result is
            // discarded.
            if (this.JSValue != null)
                this.JSValue.Value = value;


        }
    }
}
