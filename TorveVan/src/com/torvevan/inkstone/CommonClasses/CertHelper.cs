/*
 * Wraps a native SM2 certificate library and a remote HTTP certificate service. Every native
 * wrapper except Close and DeleteFile calls Init first. Init creates a log file in the app's
 * external files directory, then initializes the library with that directory and the device's
 * Android ID. A static flag makes later Init calls return at once after a success. Native failures
 * are shown in a long Toast and returned to the caller as the raw code, an empty string or false.
 * The four HTTP methods post a UTF-8 request body to an endpoint under ServerIP and return the
 * response text unchanged.
 */
using Android.App;
using Android.Widget;
using System;
using System.Text;
using static Android.Provider.Settings;

namespace com.torvevan.inkstone.CommonClasses
{
    /// <summary>
    /// 证书帮助类
    /// </summary>
    public class CertHelper
    {
        /// <summary>
        /// Shared by all methods. It is set to 1 only after the native Init returns 0, and set to 0
        /// by Close; no other value is ever assigned.
        /// </summary>
        public static int Initialized = 0;

        /// <summary>
        /// 初始化
        /// </summary>
        public static void Init()
        {
            // Prevents a second native Init. A failed Init leaves the flag at 0, so the next
            // wrapper call tries again.
            if (Initialized == 1)
                return;
           
            // Reads the ID through the main activity's ContentResolver, so MainActivity must be
            // set before any wrapper here is called.
            string android_id = Secure.GetString(Torvevan.JSIBaseClass.MainActivity.ContentResolver, Secure.AndroidId);

            // The path ends in "/" so the same string serves as the prefix for the log file name
            // below and as the directory passed to the native Init.
            string path = Torvevan.JSIBaseClass.MainActivity.BaseContext.GetExternalFilesDir(null).Path + "/";
            Java.IO.File _file = new Java.IO.File(path + "priritro.log");
            // Creates the log file empty if it is missing, so it exists before the native library
            // is initialized.
            if (!_file.Exists())
            {
                _file.CreateNewFile();
            }
            Console.WriteLine(path);
            Console.WriteLine(android_id);
            // JAVA外存路径必须是绝对路径
            long err = Com.Synovel.Mobile.Priritro.Jni.PririTroJNI.Init(path, android_id);
            Console.WriteLine("成功:" + err);
            // Any nonzero result is an error code and is shown to the user. Only 0 marks the
            // helper as initialized.
            if (err != 0)
                Toast.MakeText(Torvevan.JSIBaseClass.MainActivity.BaseContext, "初始化证书SDK错误，错误代码:" + err, ToastLength.Long).Show();
            else
                Initialized = 1;
        }

        /// <summary>
        /// 关闭
        /// </summary>
        public static void Close()
        {
            // The flag is cleared before the native Close, so the next wrapper call runs Init
            // again.
            Initialized = 0;
            Com.Synovel.Mobile.Priritro.Jni.PririTroJNI.Close();
        }

        /// <summary>
        /// 创建P10证书
        /// </summary>
        /// <param name="dn">DN信息</param>
        /// <param name="pwd">密码</param>
        /// <returns>P10证书</returns>
        public static String CreateSM2P10(String dn, String pwd)
        {
            Init();

            // Clears the error file for this password before the request is generated. DeleteFile
            // does not call Init itself and relies on the Init just above.
            DeleteFile(pwd);

            String ret = Com.Synovel.Mobile.Priritro.Jni.PririTroJNI.CreateSM2P10(dn, pwd);
            // An empty string is the only failure signal. It is still returned, so callers must
            // test for "" themselves.
            if (ret == "")
            {
                System.Console.WriteLine("创建P10证书错误! " + ret);
                System.Console.WriteLine("===============================================");
                Android.Widget.Toast.MakeText(Torvevan.JSIBaseClass.MainActivity.BaseContext, "创建P10证书错误!" + ret, ToastLength.Long).Show();
            }
            else
            {
                System.Console.WriteLine("创建P10证书成功! ");
                System.Console.WriteLine("===============================================");
                System.Console.WriteLine(ret);
            }
            return ret;
        }

        /// <summary>
        /// 清除错误文件
        /// </summary>
        /// <param name="pwd">文件密码</param>
        public static void DeleteFile(String pwd)
        {
            // A nonzero code is shown as a Toast but not returned, so CreateSM2P10 goes on even if
            // clearing fails.
            long err = Com.Synovel.Mobile.Priritro.Jni.PririTroJNI.DeleteErrorFile(pwd);
            if (err != 0)
                Toast.MakeText(Torvevan.JSIBaseClass.MainActivity.BaseContext, "清除错误文件失败，错误代码:" + err, ToastLength.Long).Show();
        }

        /// <summary>
        /// 导入证书
        /// </summary>
        /// <param name="containername">容器名</param>
        /// <param name="szp7b">证书</param>
        /// <param name="pwd">密码</param>
        /// <returns></returns>
        public static int ImportSM2Cert(String containername, String szp7b, String pwd)
        {
            Init();
            long err = Com.Synovel.Mobile.Priritro.Jni.PririTroJNI.ImportSM2Cert(containername, szp7b, pwd);
            if (err != 0)
                Toast.MakeText(Torvevan.JSIBaseClass.MainActivity.BaseContext, "证书导入失败，错误代码:" + err, ToastLength.Long).Show();
            // Narrows the native long to int. Convert.ToInt32 throws OverflowException for a code
            // outside the int range, for example 4294967296.
            return System.Convert.ToInt32(err);
        }

        /// <summary>
        /// 获取证书列表
        /// </summary>
        /// <param name="pwd">密码</param>
        /// <returns></returns>
        public static String GetCertList(String pwd)
        {
            Init();
            String retjson = Com.Synovel.Mobile.Priritro.Jni.PririTroJNI.GetCertList(pwd);
            // An empty result is returned unchanged. GetCert passes it straight to the JSONObject
            // constructor, which cannot parse an empty string.
            if (retjson == "")
                Toast.MakeText(Torvevan.JSIBaseClass.MainActivity.BaseContext, "清除错误文件失败，错误代码:" + retjson, ToastLength.Long).Show();
            return retjson;
        }

        /// <summary>
        /// 获取证书信息
        /// </summary>
        /// <param name="strCert"></param>
        /// <returns></returns>
        public static String GetCertInfo(String strCert)
        {
            Init();

            String retjson = Com.Synovel.Mobile.Priritro.Jni.PririTroJNI.GetCertInfo(strCert);
            if (retjson == "")
                Toast.MakeText(Torvevan.JSIBaseClass.MainActivity.BaseContext, "清除错误文件失败，错误代码:" + retjson, ToastLength.Long).Show();
            return retjson;
        }

        /// <summary>
        /// 获取证书信息
        /// </summary>
        /// <param name="certname">容器名</param>
        /// <param name="pwd">密码</param>
        /// <returns></returns>
        public static Org.Json.JSONObject GetCert(String certname, String pwd)
        {
            // Initialization happens inside GetCertList. The reply must be a JSON object with a
            // "list" array whose elements carry "containername".
            String retjson = GetCertList(pwd);
            var jsonRet = new Org.Json.JSONObject(retjson);
            var list = jsonRet.GetJSONArray("list");
            Org.Json.JSONObject item = null;
            // Linear scan that stops at the first element whose containername equals certname.
            for (int i = 0; i < list.Length(); i++)
            {
                item = list.GetJSONObject(i);
                if (item.GetString("containername") == certname)
                {
                    break;
                }
            }
            // Without a match the loop leaves item on the last element, so this check turns a miss
            // into null. For example, with list [A, B] and certname C, item ends as B and becomes
            // null. An empty list leaves item null from the start.
            if (item != null && item.GetString("containername") != certname)
                item = null;
            return item;
        }

        /// <summary>
        /// 获取签名结果CMS格式
        /// </summary>
        /// <param name="containername"></param>
        /// <param name="pwd"></param>
        /// <param name="src"></param>
        /// <param name="isDETACHED"></param>
        /// <returns></returns>
        public static String SM2SignP7(String containername, String pwd, String src, Boolean isDETACHED)
        {
            Init();
            // src must be Base64. FromBase64String throws FormatException on invalid text, and the
            // decoded bytes are what gets signed.
            byte[] psrc = Convert.FromBase64String(src);
            String signed = Com.Synovel.Mobile.Priritro.Jni.PririTroJNI.SM2SignP7(containername, pwd, psrc, isDETACHED);
            // Failure is reported as an empty string, both to the user and to the caller.
            if (signed == "")
                Toast.MakeText(Torvevan.JSIBaseClass.MainActivity.BaseContext, "清除错误文件失败，错误代码:" + signed, ToastLength.Long).Show();
            return signed;
        }

        /// <summary>
        /// 获取签名结果
        /// </summary>
        /// <param name="containername"></param>
        /// <param name="pwd"></param>
        /// <param name="src"></param>
        /// <returns></returns>
        public static String SM2SignP1(String containername, String pwd, String src)
        {
            Init();
            // Same input handling as SM2SignP7: the Base64-decoded bytes are signed with the named
            // container and password.
            byte[] psrc = Convert.FromBase64String(src);
            String signed = Com.Synovel.Mobile.Priritro.Jni.PririTroJNI.SM2SignP1(containername, pwd, psrc);
            if (signed == "")
                Toast.MakeText(Torvevan.JSIBaseClass.MainActivity.BaseContext, "清除错误文件失败，错误代码:" + signed, ToastLength.Long).Show();
            return signed;
        }

        /// <summary>
        /// 根据原文验证签名是否正确
        /// </summary>
        /// <param name="cert">签名证书</param>
        /// <param name="sign">签名</param>
        /// <param name="src">原文</param>
        /// <returns></returns>
        public static Boolean SM2VerifyP1(String cert, String sign, String src)
        {
            Init();
            // Only the original text is Base64-decoded. cert and sign are passed to the native
            // check unchanged.
            byte[] psrc = Convert.FromBase64String(src);
            Boolean verified = Com.Synovel.Mobile.Priritro.Jni.PririTroJNI.SM2VerifyP1(cert, sign, psrc);
            // A false result is shown to the user and then returned, so callers get no further
            // detail.
            if (!verified)
            {
                Toast.MakeText(Torvevan.JSIBaseClass.MainActivity.BaseContext, "签名验签失败", ToastLength.Long).Show();
            }
            return verified;
        }

        /// <summary>
        /// 解析CMS签名验证并返回签名者证书
        /// </summary>
        /// <param name="sign">P7格式签名</param>
        /// <param name="src">原文(非必需)</param>
        /// <returns></returns>
        public static Boolean SM2VerifyP7(String sign, String src)
        {
            Init();
            // An empty src decodes to a zero-length array, but a null src throws
            // ArgumentNullException. Callers without original text must therefore pass "" rather
            // than null.
            byte[] psrc = Convert.FromBase64String(src);
            Boolean verified = Com.Synovel.Mobile.Priritro.Jni.PririTroJNI.SM2VerifyP7(sign, psrc);
            if (!verified)
            {
                Toast.MakeText(Torvevan.JSIBaseClass.MainActivity.BaseContext, "签名验签失败", ToastLength.Long).Show();
            }
            return verified;
        }

        public static long ChangePWD(String oldpwd, String newpwd)
        {
            Init();
            // Returns the raw native code, 0 on success. Nonzero codes are also shown in a Toast.
            long err = Com.Synovel.Mobile.Priritro.Jni.PririTroJNI.ChangePWD(oldpwd, newpwd);
            if (err != 0)
                Toast.MakeText(Torvevan.JSIBaseClass.MainActivity.BaseContext, "清除错误文件失败，错误代码:" + err, ToastLength.Long).Show();
            return err;
        }

        /// <summary>
        /// Host and port placed into all four endpoint URLs below. Changing it redirects every
        /// request.
        /// </summary>
        public static String ServerIP = "203.0.113.10:8180";

        /// <summary>
        /// 申请证书
        /// </summary>
        /// <param name="req">{"p10":"","email":"","phone":"","uid":"","signature":""}</param>
        /// <returns>{"code": 1, "message": "申请成功", "data": {"user_cert": "MIID4wYKKoEcz1UGAQQCAqCCA9MwggPPAgEB"}}</returns>
        public static String RequestCert(String req)
        {
            // The endpoint path is the only part that differs from the other three HTTP methods.
            String url = string.Format("http://{0}/mobileserver/restful/btk/applycert", ServerIP);
            var client = new System.Net.WebClient();
            // Only this method writes its request and response to the console.
            Console.WriteLine("申请证书入参:" + req);
            var post_data = Encoding.UTF8.GetBytes(req);
            // UploadData(string, byte[]) sends a synchronous POST and blocks the calling thread.
            // Network or HTTP errors surface as WebException.
            var response = client.UploadData(url, post_data);
            // The response is decoded as UTF-8 and returned without any check of its code field.
            String sret = Encoding.UTF8.GetString(response);
            Console.WriteLine("申请证书出参:" + sret);
            return sret;
        }

        /// <summary>
        /// 更新证书（请求证书续期：证书更新）
        /// </summary>
        /// <param name="req">{"p10":"","email":"","phone":"","serial":"","signature":""}</param>
        /// <returns>{"code": 1, "message": "证书更新成功", "data": {"user_cert": "MIID4wYKKoEcz1UGAQQCAqCCA9MwggPPAgEB"} }</returns>
        public static String UpdateCert(String req)
        {
            // Same blocking POST pattern as RequestCert, but it goes to the update endpoint and
            // does no console logging.
            String url = string.Format("http://{0}/mobileserver/restful/btk/updatecert", ServerIP);
            var client = new System.Net.WebClient();
            var post_data = Encoding.UTF8.GetBytes(req);
            var response = client.UploadData(url, post_data);
            return Encoding.UTF8.GetString(response);
        }

        /// <summary>
        /// 获取证书验证签名
        /// </summary>
        /// <param name="req">{"content":"","signature":"","uid":""}  signature是Base64二进制字符串</param>
        /// <returns></returns>
        public static String VerifyP1(String req)
        {
            // Server-side P1 verification. The JSON body is sent as given, so the caller must
            // Base64-encode the signature.
            String url = string.Format("http://{0}/mobileserver/restful/btk/verify_p1", ServerIP);
            var client = new System.Net.WebClient();
            var post_data = Encoding.UTF8.GetBytes(req);
            var response = client.UploadData(url, post_data);
            return Encoding.UTF8.GetString(response);
        }

        /// <summary>
        /// 获取(带原文/不带原文)P7格式的签名的验证
        /// </summary>
        /// <param name="req">{"signature":"","content":""}  content是可选部分base64编码的原文  signature是base64编码的P7格式的signature</param>
        /// <returns></returns>
        public static String VerifyP7(String req)
        {
            // Server-side P7 verification. The content field is optional in the body, unlike the
            // local SM2VerifyP7, which needs a non-null src.
            String url = string.Format("http://{0}/mobileserver/restful/btk/verify_p7", ServerIP);
            var client = new System.Net.WebClient();
            var post_data = Encoding.UTF8.GetBytes(req);
            var response = client.UploadData(url, post_data);
            return Encoding.UTF8.GetString(response);
        }
    }
}
