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

using Clj.Jab.Audiometer.Droid.Libs;

using com.torvevan.inkstone.dbfx.Bluetooth;

using com.torvevan.inkstone.dbfx.Compat;

using com.torvevan.inkstone.dbfx.Const;

using com.torvevan.inkstone.dbfx.Devices;

using com.torvevan.inkstone.dbfx.Entity;

using com.torvevan.inkstone.dbfx.Env;

using com.torvevan.inkstone.dbfx.EventHandlers;

using com.torvevan.inkstone.dbfx.Media;

using com.torvevan.inkstone.dbfx.Util;

using TorveVan.Jab.Droid.TestForms;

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
