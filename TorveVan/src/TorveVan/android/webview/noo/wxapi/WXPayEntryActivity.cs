/*
 * Receives WeChat Pay results. OnCreate and OnNewIntent pass the intent to the IWXAPI held by
 * TorvevanPayWXPay, which calls OnResp. OnResp shows and logs the error code and text, sends them
 * to the JavaScript function named by TorvevanPayWXPay.CallBack, and finishes.
 */
using Android.App;
using Android.Content;
using Android.Widget;
using Android.OS;
using Com.Tencent.MM.Opensdk.Openapi;
using Com.Tencent.MM.Opensdk.Modelbase;
using com.torvevan.inkstone;
using Java.Interop;
using Torvevan;

namespace torvevan.android.webview.noo.wxapi
{
    [Activity(Label = "", Name = "torvevan.android.webview.noo.wxapi.WXPayEntryActivity", LaunchMode = Android.Content.PM.LaunchMode.SingleTask, Exported = true, Theme = "@android:style/Theme.Translucent")]
    public class WXPayEntryActivity : Activity, IWXAPIEventHandler
    {
        IWXAPI wxAPI;

        public void OnReq(BaseReq req)
        {

      
        }

        public void OnResp(BaseResp resp)
        {
  
            switch (resp.errCode)
            {
                case 0:

                    break;
                case -1:

                    break;
                case -2:

                    break;
            }


            Toast.MakeText(BaseContext, resp.ErrStr + resp.errCode, ToastLength.Long).Show();
            Logs.Log("回调:" + TorvevanPayWXPay.CallBack + "  PayCode:" + resp.errCode+ resp.ErrStr);

            // The argument is the code followed directly by the error text with no separator or
            // JSON quoting, so a code of -2 with a null ErrStr arrives as "-2".
            JSIBaseClass.InvokeJsCallback(TorvevanPayWXPay.CallBack,  resp.errCode  +resp.ErrStr);


            this.Finish();


        }




        protected override void OnCreate(Bundle savedInstanceState)
        {

            // Reuses the IWXAPI that TorvevanPayWXPay registered, so that must be set before WeChat
            // returns here.
            wxAPI = TorvevanPayWXPay.WxApi;
            base.OnCreate(savedInstanceState);
              Logs.Log("创建微信支付回调活动:");


            wxAPI.HandleIntent(this.Intent, this);
             
        }

        protected override void OnNewIntent(Android.Content.Intent intent)
        {

            base.OnNewIntent(intent);
            // Later results arrive here because SingleTask reuses the running instance.
            wxAPI.HandleIntent(intent, this);
        }
    }
}
