/*
 * Starts a WeChat Pay request from a web page call. It builds a PayReq from the order fields the
 * page supplies and hands it to the WeChat SDK.
 */
using Android.Content;
using Android.Webkit;
using Com.Tencent.MM.Opensdk.Modelbase;
using Com.Tencent.MM.Opensdk.Modelpay;
using Com.Tencent.MM.Opensdk.Openapi;
using Java.Interop;

namespace Torvevan
{
    public class TorvevanPayWXPay : JSIBaseClass
    {
        /// <summary>
        /// Public static and overwritten on every wxPay call, so only the latest payment's callback
        /// name and API object are held.
        /// </summary>
        public static string CallBack = "";
        public static IWXAPI WxApi = null;
        public TorvevanPayWXPay(WebView webv) : base()
        {
            this.webView = webv;
            this.context = webv.Context.ApplicationContext;
            this.Name = "WxPay";
        }
        [Java.Interop.Export("wxPay")]
        [Android.Webkit.JavascriptInterface]
        public void wxPay(string cb, string appId, string mchId, string Prepay_Id, string packageValue, string nonce_str, 
                   string timestamp, string signCode)
        {
            CallBack = cb;
            IWXAPI api = WXAPIFactory.CreateWXAPI(context, appId,false);

            WxApi = api;

                        PayReq request = new PayReq();
                        request.AppId = appId;
                        request.PartnerId = mchId;
                        request.PrepayId = Prepay_Id;
                        request.NonceStr = nonce_str;
                        request.TimeStamp = timestamp;
                        request.PackageValue = packageValue;
                        request.Sign = signCode;
                        request.ExtData = "app data"; // optional

                        // The app id is registered before SendReq. The request is only dispatched
                        // here; no payment outcome comes back from this method.
                        api.RegisterApp(appId);

                        api.SendReq(request);  //唤起微信支付

        }
    }


}
