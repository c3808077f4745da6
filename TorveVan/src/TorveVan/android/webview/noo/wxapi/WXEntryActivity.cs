/*
 * Handles callbacks from WeChat for this app's entry point. OnCreate and OnNewIntent pass each
 * incoming intent to an IWXAPI registered with WXSDK.WX_APPId, which calls back OnReq or OnResp.
 * Share results (type 2) are only logged. For login results (type 1), the auth code and open id go
 * to a login service, and its reply is passed to the JavaScript function named by
 * WXSDK.LoginCallBack. The activity finishes after every response.
 */
using System;
using Android.App;
using Android.OS;
using Android.Widget;
using Com.Tencent.MM.Opensdk.Modelbase;
using Com.Tencent.MM.Opensdk.Modelmsg;
using Com.Tencent.MM.Opensdk.Openapi;
using Org.Json;
using System.Net;
using Newtonsoft.Json;

using Android.Graphics;
using Torvevan;
using System.Json;
using com.torvevan.inkstone;
using Xamarin.Essentials;

namespace torvevan.android.webview.noo.wxapi
{



    /// <summary>
    /// SingleTask means a later callback reaches a running instance through OnNewIntent instead of
    /// a new activity.
    /// </summary>
    [Activity(Label = "", Name = "torvevan.android.webview.noo.wxapi.WXEntryActivity", LaunchMode = Android.Content.PM.LaunchMode.SingleTask, Exported = true, Theme = "@android:style/Theme.Translucent")]
    public class WXEntryActivity : Activity, IWXAPIEventHandler
    {


        private IWXAPI wxAPI;


        protected override void OnCreate(Bundle savedInstanceState)
        {

            base.OnCreate(savedInstanceState);
            Logs.Log("WXEntryActivity Create:");



            wxAPI = WXAPIFactory.CreateWXAPI(this, Torvevan.WXSDK.WX_APPId, true);
            wxAPI.RegisterApp(Torvevan.WXSDK.WX_APPId);
            wxAPI.HandleIntent(this.Intent, this);

        }

        protected override void OnNewIntent(Android.Content.Intent intent)
        {

            base.OnNewIntent(intent);
            // Each new intent is handled by the same wxAPI created in OnCreate.
            wxAPI.HandleIntent(intent, this);


        }

        public void OnReq(BaseReq req)
        {

            Logs.Log("WXEntryActivity onReq:" + (req == null ? null : req.ToString()));

        }
        public void OnResp(BaseResp resp)
        {
            if (resp.Type == 2) 
            {

                Logs.Log("微信分享操作.....");

          
            }
            else if (resp.Type == 1)
            {
                Logs.Log("微信登录操作.....");

                // The cast holds because type 1 is the auth command, whose response class is
                // SendAuth.Resp.
                SendAuth.Resp authResp = (SendAuth.Resp)resp;



               
                Logs.Log("Open Id:" + authResp.OpenId);
                RegisterUserInfo(authResp.OpenId, authResp.Code, Torvevan.WXSDK.WX_APPId);
            }

            // Finishing after each response, after the login request has returned, sends the user
            // back to the previous screen.
            this.Finish();
        }
        /// <summary>
        /// Swaps the auth code at the login service and passes the raw response text to
        /// WXSDK.LoginCallBack. The download blocks the calling thread. If the request fails or
        /// the body is not valid JSON, the callback gets the error message as a string.
        /// </summary>
        private void RegisterUserInfo(string openid, string code, string appid)
        {


            try
            {
                WebClient wc = new WebClient();
                string url = "https://wechat-login.example/wxlogin.ashx?code=" + code + "&openid=" + openid + "&appid=" + appid;

                var wxcallback = wc.DownloadString(url);



                Toast.MakeText(BaseContext, wxcallback, ToastLength.Long);

               // The result is discarded; the call only makes a non-JSON reply throw into the
               // catch.
               JsonValue.Parse(wxcallback);



                JSIBaseClass.InvokeJsCallback(WXSDK.LoginCallBack, wxcallback);

            }
            catch (Exception e)
            {
                Toast.MakeText(BaseContext, e.ToString(), ToastLength.Long).Show();
                // The message is serialized as a JSON string literal, so the callback receives a
                // quoted, escaped string.
                JSIBaseClass.InvokeJsCallback(WXSDK.LoginCallBack, JsonConvert.SerializeObject(e.Message));

            }




        }


    }




}
