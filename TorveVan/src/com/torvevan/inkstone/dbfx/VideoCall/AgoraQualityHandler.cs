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
        /// The quality value passed by the SDK is forwarded unchanged; the activity must
        /// still be usable when the callback arrives.
        /// </summary>
        public override void OnLastmileQuality(int quality)
        {
            _context.OnLastmileQuality(quality);
        }
    }
}
