/*
 * Runs a started, non-bindable background service that talks to a push server over UDP. One thread
 * sends the device's identity every two seconds while a user id is set, and another blocks on the
 * same client to receive messages and forward them into the page's JavaScript. The static
 * IsRunning flag limits the threads to one pair per process and ends both loops when the service
 * is destroyed.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Util;
using Torvevan;
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace com.torvevan.inkstone

{
    [Service(Exported = true, Name = "torvevan.android.webview.noo.MsgService")]
    public class MsgService : Service
    {
        private const int NOTIFICATION_ID = 0;
        /// <summary>
        /// Shared by both threads, so replies to the port the heartbeat sends from reach
        /// ReceiveService.
        /// </summary>
        private UdpClient uc = new UdpClient(AddressFamily.InterNetwork);
        public static bool IsRunning = false;


        private static string Manufacturer = "";
        private static string Model = "";
        private static string Hardware = "";
        private static string Token = "";
        private static string OS = "";
        public override IBinder OnBind(Intent intent)
        {
            Logs.Log("开始深蓝消息服务");
            return null;
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            // Refreshed on every start command; the running heartbeat reads these statics, so it
            // picks up new values.
            Token = Android.Provider.Settings.Secure.GetString(this.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
            Manufacturer = Build.Manufacturer;
            Hardware = Build.Hardware;//硬件名称(bullhead)
            Model = Build.Model; // 型号 (Nexus 5X)
            OS = Xamarin.Essentials.DeviceInfo.Platform.ToString() + " | " + Xamarin.Essentials.DeviceInfo.VersionString;
            // A repeated start command only logs, so no second pair of threads is spawned.
            if (!IsRunning)
            {
                IsRunning = true;
                Thread T2 = new Thread(new ThreadStart(HeartBeatService));
                T2.IsBackground = true;
                T2.Start();

                T2 = new Thread(new ThreadStart(ReceiveService));
                T2.IsBackground = true;
                T2.Start();

                Logs.Log("开始深蓝消息服务");
            }
            else
            {

                Logs.Log("深蓝消息服务运行中");
            }


            SetForeground(true);

            // Sticky asks the system to recreate the service after it is killed.
            return StartCommandResult.Sticky;
        }



        public void HeartBeatService()
        {
            uc.Client.SendTimeout = 500;
            while (IsRunning)
            {
                try
                {
                    // Nothing is sent until the main activity exists with a non-empty UId, but
                    // each round still sleeps two seconds.
                    if (Torvevan.JSIBaseClass.MainActivity != null && Torvevan.JSIBaseClass.MainActivity.UId != "")
                    {
                        string a = "{\"T\":\"WTUP\",\"UId\":\"" + Torvevan.JSIBaseClass.MainActivity.UId +
                            "\",\"Manufacturer\":\"" + Manufacturer +
                            "\",\"Model\":\"" + Model +
                            "\",\"Hardware\":\"" + Hardware +
                            "\",\"Token\":\"" + Token +
                            "\",\"OS\":\"" + OS + "\"" +
                            "}";
                        byte[] bFlag = Encoding.UTF8.GetBytes(a);
                        Logs.Log(a);
                        uc.Send(bFlag, bFlag.Length, "push.service.example", 5200);
                    }
                }
                catch (Exception ex) {
                    Logs.Log(ex.ToString());
                }
                Thread.Sleep(2000);
            }
        }


        public void ReceiveService()
        {
            //接收数据
            IPEndPoint RemoteIpep = new IPEndPoint(IPAddress.Any, 0);
            while (IsRunning)
            {
                try
                {
                    byte[] bytRecv = uc.Receive(ref RemoteIpep);
                    string message = Encoding.UTF8.GetString(bytRecv);

                    // Drops payloads containing exactly "T" : 0 with spaces around the colon; any
                    // other payload is quoted as a JS string literal and parsed with JSON.parse in
                    // the page.
                    if (message.IndexOf("\"T\" : 0") < 0)
                    {
                        Logs.Log(message);
                        Torvevan.JSIBaseClass.MainActivity.ExecuteJs("DBFX.Notifications.MsgCallback(JSON.parse(" + Org.Json.JSONObject.Quote(message) + "))");
                    }
                }
                catch (Exception ex)
                {
                    Logs.Log(ex.ToString());
                    // Pausing after a failure keeps errors from spinning the loop; once OnDestroy
                    // closes the client, Receive throws and the cleared IsRunning ends the loop.
                    Thread.Sleep(500);
                }

            }
        }

        public override void OnCreate()
        {
            base.OnCreate();
        }

        public override void OnDestroy()
        {

            Logs.Log("深蓝消息服务 销毁");
            // Cleared before Close so both loops see the stop when the close interrupts a blocked
            // Receive.
            IsRunning = false;
            uc.Close();
            base.OnDestroy();
        }



    }
}
