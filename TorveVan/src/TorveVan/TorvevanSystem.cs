/*
 * Script-callable system bridge for the WebView. It covers cache clearing, switching and reading
 * the home URL, per-name configuration files, the device id, phone calls and SMS, reading
 * contacts, fingerprint verification and opening PDFs in DBPdfViewer. File and contact access go
 * through the application context, while dialogs, permission requests and activity launches go
 * through MainActivity. Methods returning int use 1 for success or acceptance and 0 for failure.
 */
using System;
using System.Linq;
using System.Text;

using Android.Content;
using Android.Webkit;
using Java.Interop;
using com.torvevan.inkstone;
using Android.Net;
using System.IO.Compression;
using Android.Support.V4.App;
using Xamarin.Essentials;
using System.Net.Http;
using Android.App;
using Android.Hardware.Fingerprints;
using Android.OS;
using Android.Locations;
using Android.Support.V4.Content;
using Android.Bluetooth;
using Java.Util;
using Android.Nfc.Tech;
using Android.Telephony;
using Android.Database;
using static Android.Provider.ContactsContract;
using Android.Support.V4.Content.PM;
using Android.Graphics;
using Android.Widget;
using static Android.Provider.Settings;
using Android.Content.PM;
using Plugin.DeviceInfo;
using Android.Nfc;

namespace Torvevan
{
    /// <summary>
    /// 系统接口类，包括系统设置、获取运行参数等功能
    /// </summary>
    public class TorvevanSystem : JSIBaseClass
    {
        public TorvevanSystem(WebView webv)
        {
            webView = webv;
            // The application context outlives any single activity, so the files and content
            // resolver used here do not depend on which screen is showing.
            context = webv.Context.ApplicationContext;
        }

        /// <summary>
        /// 清除程序的缓存
        /// </summary>
        /// <returns></returns>
        [Export]
        [JavascriptInterface]
        public int clearWebCache()
        {
            Logs.Log("----------------------------------------------");
            Logs.Log("Clear Cache! " + DateTime.Now.ToString());
            // Script interface methods run off the UI thread, while WebView calls and dialogs need
            // it. The work is therefore posted, and 1 is returned before it completes.
            MainActivity.RunOnUiThread(() =>
            {
                webView.ClearCache(true);
                // The SplashSN setting is blanked together with the web cache.
                InkstoneConfig.SetConfiguration("SplashSN", "");
                DialogHelper.ShowTipsDialog(MainActivity, Resource.Layout.dlg_success, MainActivity.Title, "缓存清除完成");
            });
            return 1;
        }

        /// <summary>
        /// 设置系统运行模式，并重新加载应用
        /// </summary>
        /// <param name="homeurl"></param>
        /// <returns></returns>
        [Export]
        [JavascriptInterface]
        public int setRuntimeMode(string homeurl)
        {
            //询问是否真的要进行运行模式设置
            DialogHelper.ShowQuestion(MainActivity, MainActivity.Title, "确定", "取消", "设置运行模式将重新加载应用，真的要设置运行模式吗？", (isOk) =>
            {
                if (isOk)
                {
                    // An empty argument keeps the current home URL, which is still saved and
                    // reapplied.
                    if (homeurl == "")
                        homeurl = MainActivity.HomeUrl;

                    MainActivity.HomeUrl = homeurl;
                    InkstoneConfig.SetConfiguration("HomeUrl", MainActivity.HomeUrl);
                    MainActivity.SetRuntimeMode();
                }
            });

            return 1;
        }

        /// <summary>
        /// 获取系统运行模式，为网址形式
        /// </summary>
        /// <returns></returns>
        [Export]
        [JavascriptInterface]
        public string getRuntimeMode()
        {
            // Reads the saved home URL, or the built-in default when none has been saved.
            return InkstoneConfig.GetConfiguration("HomeUrl", "https://lc.example");
        }

        /// <summary>
        /// 获取设备的Token
        /// </summary>
        /// <returns></returns>
        [Export]
        [JavascriptInterface]
        public string getToken()
        {
            // Returns the Android ID secure setting, a 64-bit value in hex form, as the token.
            return Android.Provider.Settings.Secure.GetString(MainActivity.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
        }

        /// <summary>
        /// 导航到指定的网址
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        [Export]
        [JavascriptInterface]
        public string navigate(string url, string userAgent)
        {
            return "0";
        }

        /// <summary>
        /// 保存配置信息
        /// </summary>
        /// <param name="name"></param>
        /// <param name="jsondata"></param>
        /// <returns></returns>
        [Export]
        [JavascriptInterface]
        public int saveConfiguration(string name, string jsondata)
        {
            try
            {
                Logs.Log("----------------------------------------------");
                Logs.Log("Save Configuration! " + DateTime.Now.ToString());

                // Each name maps to its own file in app-private storage; for example, "user"
                // becomes "user.cfg".
                var filename = name + ".cfg";
                // Opening without the append flag truncates the file, so every save replaces its
                // whole content with the new UTF-8 text.
                var fs = context.OpenFileOutput(filename, FileCreationMode.MultiProcess);
                var bytes = Encoding.UTF8.GetBytes(jsondata);
                fs.Write(bytes, 0, bytes.Length);
                fs.Close();
            }
            catch (Exception ex)
            {
                Logs.Log(ex.ToString());
                // Any failure, such as a file that cannot be opened, is logged and reported as 0.
                return 0;
            }

            return 1;
        }

        /// <summary>
        /// 获取配置信息
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        [Export]
        [JavascriptInterface]
        public string loadConfiguration(string name)
        {
            // Stays empty when the file does not exist or cannot be read, so a caller cannot tell
            // a missing file from an empty one.
            string content = "";

            try
            {
                Logs.Log("----------------------------------------------");
                Logs.Log("Get Configuration! " + DateTime.Now.ToString());
                var filename = name + ".cfg";
                var fs = context.OpenFileInput(filename);
                var data = new System.IO.MemoryStream();

                fs.CopyTo(data);
                fs.Close();
                content = Encoding.UTF8.GetString(data.ToArray());
                Logs.Log(content);
            }
            catch (Exception ex)
            {
                Logs.Log(ex.ToString());
            }

            return content;

        }

        /// <summary>
        /// Tells the MainActivity to call a number via Call App
        /// </summary>
        /// <param name="Phone">Supplied Phone number</param>
        [Export]
        [JavascriptInterface]
        public void call(string Phone)
        {
            // Without the call permission, it only asks for it under request code 700 and returns.
            // The script must call again after the user grants it.
            if (MainActivity.PackageManager.CheckPermission(Android.Manifest.Permission.CallPhone, MainActivity.PackageName) != Android.Content.PM.Permission.Granted)
            {
                Logs.Log("没有定位权限");
                MainActivity.RequestPermissions(new string[] { Android.Manifest.Permission.CallPhone }, 700);
            }
            else
            {
                // ActionCall dials straight away instead of opening the dialer for confirmation.
                Intent callIntent = new Intent(Intent.ActionCall);
                callIntent.SetData(Android.Net.Uri.Parse("tel:" + Phone));
                MainActivity.StartActivity(callIntent);
            }

        }

        /// <summary>
        /// 打开短信窗口
        /// </summary>
        /// <param name="Phone"></param>
        /// <param name="Message"></param>
        [Export]
        [JavascriptInterface]
        public void sendSms(string Phone, string Message)
        {
            Android.Net.Uri uri = Android.Net.Uri.Parse("smsto:" + Phone);
            // SendTo with an smsto URI opens the messaging app with the recipient and body filled
            // in; the user still has to send it.
            Intent it = new Intent(Intent.ActionSendto, uri);
            it.PutExtra("sms_body", Message);
            MainActivity.StartActivity(it);
        }

        /// <summary>
        /// 获取手机通讯录
        /// </summary>
        /// <param name="mContext"></param>
        /// <returns></returns>
        [Export]
        [JavascriptInterface]
        public string getContracts(Context mContext)
        {
            // Builds a JSON array by hand, for example [{"Name":"A","PhoneNumber":"123"}]. With no
            // usable rows or a null cursor, it returns "[]".
            StringBuilder sb = new StringBuilder();
            sb.Append("[");

            ContentResolver cr = context.ContentResolver;
            // The phone content URI has one row per phone number, so a contact with two numbers
            // appears twice.
            ICursor cursor = cr.Query(Android.Provider.ContactsContract.CommonDataKinds.Phone.ContentUri, null, null, null, null);

            if (cursor != null)
            {
                string lmjson = "";
                while (cursor.MoveToNext())
                {
                    var nameFieldIndex = cursor.GetColumnIndex("search_display_name");

                    //得到联系人名称
                    String name = cursor.GetString(nameFieldIndex);
                    //得到手机号码
                    String number = cursor.GetString(cursor.GetColumnIndex(Android.Provider.ContactsContract.CommonDataKinds.Phone.Number));

                    //当手机通讯录没有手机号码的时候再次循环
                    if (Android.Text.TextUtils.IsEmpty(number))
                        continue;
                    else
                    {
                        //将名称以及电话号码加入到联系人列表中
                        sb.Append(lmjson + "{\"Name\":" + Newtonsoft.Json.JsonConvert.SerializeObject(name) + ",\"PhoneNumber\":" + Newtonsoft.Json.JsonConvert.SerializeObject(number) + "}");
                        // lmjson is empty before the first entry and a comma after it, so entries
                        // are separated with no leading or trailing comma.
                        lmjson = ",";
                    }
                }

                cursor.Close();
            }

            sb.Append("]");

            return sb.ToString();


        }

        /// <summary>
        /// 使用Touch ID指纹进行验证
        /// </summary>
        /// <param name="callback"></param>
        [Export]
        [JavascriptInterface]
        public void systemTouchID(string callback)
        {

            var fpm = context.GetSystemService(Context.FingerprintService) as FingerprintManager;

            CancellationSignal cancellationSignal = new CancellationSignal();

            AlertDialog faDialog = null;
            //启动指纹验证进行对话框
            DialogHelper.ShowDialog(MainActivity, Resource.Layout.fingerprint_authforterm_dialog, (isOk) =>
            {
                // When DialogHelper reports the dialog's result, the signal is cancelled, which
                // ends any fingerprint scan still running.
                cancellationSignal.Cancel();
            }, (AlertDialog dialog) =>
            {
                faDialog = dialog;
                // Authentication starts only once the dialog exists, because AuthCallBack needs it
                // to show failures and to close it on success. It runs with no crypto object,
                // flags 0 and the default handler.
                fpm.Authenticate(null, cancellationSignal, 0, new AuthCallBack(dialog), null);
            });

        }

        /// <summary>
        /// 调用PDF TOOLS打开PDF文件
        /// </summary>
        /// <param name="uri"></param>
        [Export]
        [JavascriptInterface]
        public void loadPdfFromUri(string uri)
        {
            Logs.Log("PDF Uri:" + uri);
            // Opens DBPdfViewer with the given string in its "PdfUri" extra, under request code 1.
            Intent intent = new Intent(context, typeof(DBPdfViewer));
            intent.PutExtra("PdfUri", uri);
            MainActivity.StartActivityForResult(intent, 1);
        }

    }
}
