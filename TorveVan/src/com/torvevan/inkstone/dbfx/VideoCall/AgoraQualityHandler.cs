using Android.App;

using Android.Bluetooth;

using Android.Content;

using Android.Content.PM;

using Android.Media;

using Android.OS;

using Android.Runtime;

using Android.Support.V7.App;

using Android.Util;

using Android.Views;

using Android.Widget;












using DT.Xamarin.Agora;






using Xamarin.Essentials;

namespace com.torvevan.inkstone.dbfx.VideoCall
{
    /// <summary>
    /// Forwards only last-mile network quality readings from the Agora engine to the owning
    /// video-call screen.
    /// </summary>
    public class AgoraQualityHandler : DT.Xamarin.Agora.IRtcEngineEventHandler
    {
        VideoCallActivity _context;

        public AgoraQualityHandler(VideoCallActivity activity)
        {
            _context = activity;
        }

        /// <summary>
        /// p0 is the quality value passed by the SDK and is forwarded unchanged; the activity must
        /// still be usable when the callback arrives.
        /// </summary>
        public override void OnLastmileQuality(int p0)
        {
            _context.OnLastmileQuality(p0);
        }
    }
}
