/*
 * Exposes certificate functions to the web page through CertHelper: requesting and installing an
 * SM2 certificate, SM2 signing and verifying, renewing, and listing or reading stored
 * certificates. Every bridge method returns a JSON string indented by four spaces. State is 0 on
 * success and -1 on failure, usually with an Exception message. setCertServerIP sets a static
 * CertHelper value, so it applies to every later call.
 */
using System;
using Android.Content;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Java.Interop;
using Newtonsoft.Json;
using Org.Json;
using com.torvevan.inkstone;
using com.torvevan.inkstone.CommonClasses;
using com.torvevan.inkstone.dbfx.VideoCall;

namespace Torvevan
{
    //数字证书与签名
    public class TorvevanSecurity : JSIBaseClass
    {
        public TorvevanSecurity(WebView webv) : base()
        {
            this.webView = webv;
            this.context = webv.Context;
        }
        /// <summary>
        /// Logs a separator line and otherwise returns the base instance unchanged.
        /// </summary>
        public override Java.Lang.Object getInstance()
        {
            System.Console.WriteLine("||||||||||||||||||||||||||||||||||||||||||||");
            return base.getInstance();

        }
        [Java.Interop.Export("setCertServerIP")]
        [Android.Webkit.JavascriptInterface]
        public void setCertServerIP(string serverIP)
        {
            CertHelper.ServerIP = serverIP;
        }
        [Java.Interop.Export("requestCert")]
        [Android.Webkit.JavascriptInterface]
        public string requestCert(string dn, string pwd)
        {
            // The steps are: read DN from the input JSON, create a P10 request, and put its p10
            // into the same input object. That object goes to CertHelper.RequestCert, and the
            // returned data is imported into the container named in the P10 result. The installed
            // certificate is then read back to fill CertInfo.
            JSONObject json = new JSONObject();
            try
            {
                Console.WriteLine(dn);
                Console.WriteLine("-------------------------------------------");
                JSONObject result = new JSONObject(dn);
                string dispname = result.GetString("DN");
                string rtnp10 = CertHelper.CreateSM2P10(dispname, pwd);

                // An empty string from CreateSM2P10 marks failure and skips the request entirely.
                if (rtnp10 != "")
                {
                    JSONObject p10obj = new JSONObject(rtnp10);
                    result.Put("P10", p10obj.GetString("p10"));
                    rtnp10 = CertHelper.RequestCert(result.ToString());
                    JSONObject reqCertObj = new JSONObject(rtnp10);
                    string certp7b = reqCertObj.GetString("data");
                    string containername = p10obj.GetString("containername");
                    var rtn = CertHelper.ImportSM2Cert(containername, certp7b, pwd);
                    // An import result of 0 means success. P10, CertChain and DeviceSN are
                    // attached afterwards whether or not the import succeeded.
                    if (rtn == 0)
                    {
                        json.Put("State", 0);
                        var rtnObj = CertHelper.GetCert(containername, pwd);
                        // If no certificate can be read back after the import, State is still 0
                        // and CertInfo holds the text '{}'.
                        if (rtnObj != null)
                        {
                            var certInfo = CertHelper.GetCertInfo(rtnObj.GetString("cert"));
                            json.Put("CertInfo", certInfo);
                        }
                        else
                        {
                            json.Put("CertInfo", "{}");
                        }
                    }
                    else
                    {
                        json.Put("State", -1);
                        json.Put("Exception", "创建P10证书失败！");
                    }
                    json.Put("P10", p10obj);
                    json.Put("CertChain", reqCertObj);
                    json.Put("DeviceSN", com.torvevan.inkstone.MainActivity.DeviceSN);
                }
                else
                {
                    json.Put("State", -1);
                    json.Put("Exception", "创建P10证书失败！");
                }

            }
            catch (Exception ex)
            {
                json.Put("State", -1);
                json.Put("Exception", ex.ToString());

            }
            return json.ToString(4);
        }
        [Java.Interop.Export("signature")]
        [Android.Webkit.JavascriptInterface]
        public string signature(string srcData, string pwd, string certName)
        {
            JSONObject json = new JSONObject();
            try
            {
                var rtn = CertHelper.SM2SignP7(certName, pwd, srcData, false);
                // An empty signature counts as failure, and the message includes the certificate
                // name and the source data.
                if (rtn != "")
                {
                    json.Put("State", 0);
                    json.Put("SignData", rtn);
                    json.Put("Exception", "");
                }
                else
                {
                    json.Put("State", -1);
                    json.Put("Exception", "签名失败 " + certName + " 不存在！ |  " + srcData);
                }
            }
            catch (Exception ex)
            {
                json.Put("State", -1);
                json.Put("Exception", "签名失败 " + ex.ToString());

            }
            return json.ToString(4);
        }
        [Java.Interop.Export("verifySignature")]
        [Android.Webkit.JavascriptInterface]
        public string verifySignature(string signData, string srcData)
        {
            JSONObject json = new JSONObject();
            try
            {
                // A false result and a thrown exception both give State -1, each with its own
                // message.
                var rtn = CertHelper.SM2VerifyP7(signData, srcData);
                if (rtn)
                {
                    json.Put("State", 0);
                    json.Put("Exception", "");
                }
                else
                {
                    json.Put("State", -1);
                    json.Put("Exception", "验签失败，签名无效！");
                }
            }
            catch (Exception ex)
            {
                json.Put("State", -1);
                json.Put("Exception", "验签失败 " + ex.ToString());

            }
            return json.ToString(4);
        }
        [Java.Interop.Export("updateCert")]
        [Android.Webkit.JavascriptInterface]
        public string updateCert(string req)
        {
            JSONObject json = new JSONObject();
            // There is no try block here, so unparsable helper output or a missing status, data or
            // message key throws to the caller. A status of '0' returns data as CertData; any
            // other status returns message as Exception.
            var rtn = CertHelper.UpdateCert(req);
            JSONObject rtns = new JSONObject(rtn);
            if (rtns.GetString("status") == "0")
            {
                json.Put("State", 0);
                json.Put("Exception", "");
                json.Put("CertData", rtns.GetString("data"));
            }
            else
            {
                json.Put("State", -1);
                json.Put("Exception", rtns.GetString("message"));
            }

            return json.ToString(4);
        }


        //获取设备中所有证书
        [Java.Interop.Export("getCerts")]
        [Android.Webkit.JavascriptInterface]
        public string getCerts(string pwd)
        {
            JSONObject json = new JSONObject();
            var rtn = CertHelper.GetCertList(pwd);
            JSONObject rtns = new JSONObject(rtn);
            // State is always 0, and the helper's list array is passed through as Certs.
            json.Put("State", 0);

            json.Put("Certs", rtns.GetJSONArray("list"));
            return json.ToString(4);
        }

        [Java.Interop.Export("getCert")]
        [Android.Webkit.JavascriptInterface]
        public string getCert(string certname, string pwd)
        {
            JSONObject json = new JSONObject();
            json.Put("State", 0);
            json.Put("Exception", "");
            // Whatever CertHelper.GetCert returns is stored under Cert, and State is 0 regardless.
            json.Put("Cert", CertHelper.GetCert(certname, pwd));
            return json.ToString(4);
        }
    }
}
