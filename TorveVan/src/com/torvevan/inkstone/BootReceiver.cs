/*
 * On device boot, posts a fixed auto-cancelling notification and then starts MsgService. Using id
 * 0 means a later post with the same id replaces this one rather than adding another.
 */
using Android.App;
using Android.Content;

namespace com.torvevan.inkstone
{
    [BroadcastReceiver(Name = "torvevan.android.webview.noo.BootReceiver")]
    [IntentFilter(new[] { Intent.ActionBootCompleted })]
    public class BootReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            Notification.Builder builder = new Notification.Builder(context)
                .SetContentTitle("Sample Notification")
                .SetContentText("BroadcastReceiver")
                .SetSmallIcon(Resource.Drawable.icon)
                .SetAutoCancel(true);

            NotificationManager notificationManager = (NotificationManager)context.GetSystemService(Context.NotificationService);
            notificationManager.Notify(0, builder.Build());

            context.StartService(new Intent(context, typeof(MsgService)));
        }
    }
}
