/*
 * Shows the room title, creates an engine with a quality handler bound to this activity, and joins
 * the configured room. Quality updates arrive through OnLastmileQuality. The engine is held in a
 * field so OnDestroy can leave and release it.
 */
using Android.App;
using Android.OS;
using Android.Widget;
using DT.Xamarin.Agora;
using TorveVan.Agora.Shared;
using TorveVan.Agora.Shared.Helpers;

namespace com.torvevan.inkstone.dbfx.VideoCall
{
    //视频通话：加入房间，显示标题和网络质量
    [Activity(Label = "视频通话")]
    public class VideoCallActivity : Activity
    {
        RtcEngine rtcEngine = null;
        TextView txvQuality = null;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.VideoCall);
            FindViewById<TextView>(Resource.Id.txvRoomTitle).Text = AgoraSettings.Current.RoomTitle;
            txvQuality = FindViewById<TextView>(Resource.Id.txvQuality);
            rtcEngine = RtcEngine.Create(BaseContext, AgoraTestConstants.AgoraAPI, new AgoraQualityHandler(this));
            // The room name passes through UpdateToLegalMediaString before joining.
            rtcEngine.JoinChannel(AgoraTestConstants.Token, MediaCharacter.UpdateToLegalMediaString(AgoraSettings.Current.RoomName), string.Empty, 0);
        }

        public void OnLastmileQuality(int quality)
        {
            // RunOnUiThread lets any thread update the view. The int is cast to AgoraQuality, so
            // its enum name is displayed.
            RunOnUiThread(() => txvQuality.Text = ((AgoraQuality)quality).ToString());
        }

        protected override void OnDestroy()
        {
            // Leaves the channel before the static Destroy releases the engine.
            rtcEngine.LeaveChannel();
            RtcEngine.Destroy();
            base.OnDestroy();
        }
    }
}
