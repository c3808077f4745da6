/*
 * Runs an Alipay payment from a JavaScript call, writes each entry of the SDK's result dictionary
 * to the log, and hands back the result entry to the named JavaScript callback inside a JSON
 * envelope.
 */
using System.Collections.Generic;
using Android.Webkit;
using com.torvevan.inkstone;
using Com.Alipay.Sdk.App;
using Newtonsoft.Json;

namespace Torvevan
{
    /// <summary>
    /// 支付宝支付
    /// </summary>
    public class TorvevanPayAliPay : JSIBaseClass
    {
        public TorvevanPayAliPay(WebView webv)
        {
            webView = webv;
            context = webv.Context.ApplicationContext;
            Name = "AliPay";
        }





        [Android.Webkit.JavascriptInterface]
        [Java.Interop.Export("aliPay")]
        public void aliPay( string cb, string payinfo)
        {


            var alipay = new PayTask(JSIBaseClass.MainActivity);
            IDictionary<string, string> result = alipay.PayV2(payinfo, false);



            
            Logs.Log("支付宝支付结果:");
           
            foreach (var str in result.Keys) Logs.Log(str + ":" + result[str]);

           


            // State is 0 whatever resultStatus holds. The result string is serialized again, so an
            // empty result arrives as {"State":0,"JSonData":""}.
            string ret = "{\"State\":0,\"JSonData\":" + JsonConvert.SerializeObject(result["result"]) + "}";
        
            
            
            Logs.Log(ret);

            JSIBaseClass.InvokeJsCallback(cb, ret);



        }


    }
}
