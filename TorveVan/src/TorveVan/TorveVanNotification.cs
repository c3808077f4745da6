/*
 * Script-callable notification service for a WebView. The constructor registers a notification
 * channel, and showNotification posts a notification into that channel that reopens the main
 * activity when tapped. Each notification is keyed by the caller's id string as its tag, plus a
 * number from GetMsgId. That number is the id itself when it is numeric, and otherwise a
 * per-instance counter.
 */
using System;
using System.Linq;

using Android.Content;
using Android.OS;
using Android.Webkit;
using Java.Interop;
using com.torvevan.inkstone;
using Android.Support.V4.App;
using Android.App;

namespace Torvevan
{
    /// <summary>
    /// 消息服务
    /// </summary>
    public class TorveVanNotification : JSIBaseClass
    {
        /// <summary>
        /// Fallback notification number for non-numeric ids. It starts at 1 and increases after
        /// every successful post, whether the id was numeric or not.
        /// </summary>
        private int Line = 1;
        NotificationChannel channel = null;
        public TorveVanNotification(WebView webv)
        {
            webView = webv;
            context = webv.Context;
            Name = "TorveVanNotification";
            CreateNotificationChannel();
        }

        /// <summary>
        /// 显示消息
        /// </summary>
        /// <param name="title"></param>
        /// <param name="content"></param>
        /// <param name="mode"></param>
        [Export("showNotification")]
        [JavascriptInterface]
        public void ShowNotification(string id,string title, string content, string mode)
        {
            Logs.Log("=============================================================");
            Logs.Log("Create Notification" + id);
            try {
                // Request code 0 with UpdateCurrent means all these notifications share one
                // PendingIntent, which is refreshed on each call.
                var pendingIntent = PendingIntent.GetActivity(MainActivity, 0, new Intent(context, typeof(com.torvevan.inkstone.MainActivity)), PendingIntentFlags.UpdateCurrent);
                long[] v = { 5};
                // The channel id here must match the one created in CreateNotificationChannel, or
                // on Android 8.0 and later the notification is not shown.
                NotificationCompat.Builder builder = new NotificationCompat.Builder(context, "InkStone")
                    .SetAutoCancel(true)
                    .SetContentIntent(pendingIntent)
                    .SetContentTitle(title)
                    .SetBadgeIconType(10)
                    .SetContentText(content)
                    .SetVibrate(v)
                    .SetDefaults((int)NotificationDefaults.All)
                    .SetSmallIcon(Resource.Mipmap.ic_notif_small);

                NotificationManagerCompat notificationManager = NotificationManagerCompat.From(context);

                // The same tag and number replace an earlier notification: showing id "42" twice
                // updates one entry, while each non-numeric id gets a new counter value.
                notificationManager.Notify(id,GetMsgId(id, Line), builder.Build());
          
                Line++;
            }
            catch (Exception e)
            {
                Logs.Log("Exception:" + e.ToString());
            }


        }

        /// <summary>
        /// 获取消息ID
        /// </summary>
        /// <param name="id"></param>
        /// <param name="id2"></param>
        /// <returns></returns>
        private int GetMsgId(string id,int id2)
        {
            // For example, "42" gives 42, while "abc" or a value beyond Int32 range throws and
            // falls back to id2. A null id converts to 0.
            int msgid = 0;
            try
            {
                msgid = Convert.ToInt32(id);
            }
            catch
            {
                msgid = id2;
            }

            return msgid;
            
        }

        /// <summary>
        /// 创建通知发送列
        /// </summary>
        public void CreateNotificationChannel()
        {
            // Channels exist only from Android 8.0 onward. On older versions nothing is
            // registered, and the builder's channel id is ignored.
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
                return;

            string name = "inkstoneView";
            String description = "torvevan.inkstone";
            channel = new NotificationChannel("InkStone",name, NotificationImportance.Default)
            {
                Description = description
            };

            channel.EnableVibration(true);
            channel.EnableLights(true);
            //退出应用程序后应用ICON依然显示数字标记
            channel.SetShowBadge(true);
            NotificationManager notificationManager = (NotificationManager)context.GetSystemService(Context.NotificationService);
            notificationManager.CreateNotificationChannel(channel);
        }
    }
}
