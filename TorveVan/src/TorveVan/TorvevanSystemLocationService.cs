/*
 * Location provider for WebView scripts. registerReceiveGPS stores two script callback names and
 * starts network and GPS updates. After that, each fix is turned into a JSON string and sent to
 * the location callback, and provider status changes go to the status callback. Permissions are
 * requested at construction, but updates start only when they are already granted and GPS is on.
 * Updates are removed when MainActivity raises ActivityStop, and the latest fix is cached so that
 * a later registration receives it at once.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Locations;
using com.torvevan.inkstone;
using Javax.Security.Auth;

using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Content.PM;
using Java.Interop;
using Android.Webkit;

namespace Torvevan
{
    /// <summary>
    /// 系统定位类
    /// </summary>
    public class TorvevanSystemLocationService : JSIBaseClass, ILocationListener
    {
        //
        // Constants
        //

        protected const int REQUEST_ID = 0;
        LocationManager lm = null;
        /// <summary>
        /// All of these must be granted for CheckPermissions to return true.
        /// </summary>
        protected string[] REQUEST_PERMISSIONS = new String[]
{
        Android.Manifest.Permission.AccessFineLocation,
        Android.Manifest.Permission.AccessNetworkState
};

        /// <summary>
        /// The last fix and its JSON form, replayed to callbacks that register later.
        /// </summary>
        private Android.Locations.Location currentLocation = null;
        private string currentLocationStr = "";
        /// <summary>
        /// Script callback names; an empty string means none is registered.
        /// </summary>
        private string callBackGPSStatus = "";
        private string callBackGPSLocation = "";

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="webv"></param>
        public TorvevanSystemLocationService(WebView webv)
        {
            webView = webv;
            context = webv.Context;
            try
            {
                // Blocks until CheckPermissions finishes. Its result is ignored, and any exception
                // arrives wrapped by Wait and is only logged.
                CheckPermissions().Wait();
            }
            catch(Exception ex)
            {

                Logs.Log(ex.ToString());
            }

            
        }

        /// <summary>
        /// 启动Location监控服务
        /// </summary>
        public void InitializeLocation()
        {

            lm = (LocationManager)context.GetSystemService(Context.LocationService);
            bool gps_enabled = lm.IsProviderEnabled(LocationManager.GpsProvider);

            // Passing false checks without prompting, so while permission is still pending nothing
            // starts and registerReceiveGPS has to be called again.
            if (gps_enabled && CheckPermissions(false).Result)
            {
                lm = (LocationManager)context.GetSystemService(Context.LocationService);
                // Both providers report to this same listener at most every 2000 ms, and only
                // after a move of at least 1 metre.
                lm.RequestLocationUpdates(LocationManager.NetworkProvider, 2000, 1, this);
                //注册位置监听事件  
                lm.RequestLocationUpdates(LocationManager.GpsProvider, 2000, 1, this);

                MainActivity.ActivityStop += MainActivity_ActivityStop;
                
            }
        }

        private static readonly int RC_LAST_LOCATION_PERMISSION_CHECK = 1000;

        /// <summary>
        /// 是否有指定的所有的权限
        /// </summary>
        /// <param name="requestPermissions">true:在没有指定权限的情况下对映弹出询问界面, false:不询问</param>
        /// <returns>true:全部授权, false:没有全部授权</returns>
        protected async Task<bool> CheckPermissions(bool requestPermissions = true)
        {
            // True only when every permission in REQUEST_PERMISSIONS is already granted.
            bool isGranted = REQUEST_PERMISSIONS.Select(permission => ContextCompat.CheckSelfPermission(context, permission) == Android.Content.PM.Permission.Granted).All(granted => granted);

            // 没有授权相应权限
            if (requestPermissions && !isGranted)
            {
                // The user answers this request later, so the returned value still reflects the
                // state before that answer.
                ActivityCompat.RequestPermissions(MainActivity, REQUEST_PERMISSIONS, REQUEST_ID);

            }

            return isGranted;
        }

        private void MainActivity_ActivityStop()
        {
            lm.RemoveUpdates(this);
        }

        //  获取Location  
        public void OnLocationChanged(Location location)
        {
            currentLocation = location;
            // Invariant culture keeps "." as the decimal separator, e.g.
            // {"latitude":31.2,"longitude":121.5,...}. The time is in milliseconds since the Unix
            // epoch, UTC.
            currentLocationStr = "{\"latitude\":" + currentLocation.Latitude.ToString(CultureInfo.InvariantCulture) + ",\"longitude\":" 
                + currentLocation.Longitude.ToString(CultureInfo.InvariantCulture) + ",\"speed\":" + currentLocation.Speed.ToString(CultureInfo.InvariantCulture)
                + ",\"accuracy\":" + currentLocation.Accuracy.ToString(CultureInfo.InvariantCulture) + ",\"altitude\":" + currentLocation.Altitude.ToString(CultureInfo.InvariantCulture)
                + ",\"time\":" + currentLocation.Time.ToString() + "}";
            InvokeJsCallback(callBackGPSLocation, currentLocationStr);
            Logs.Log(currentLocationStr);
        }

        public void OnProviderDisabled(string provider)
        {
        }

        /// <summary>
        /// 当定位开启后，记录定位提供器
        /// </summary>
        /// <param name="provider"></param>
        public void OnProviderEnabled(string provider)
        {
            Logs.Log(provider);
        }

        /// <summary>
        /// 当定位状态发生变化时，记录相应参数，并回传
        /// </summary>
        /// <param name="provider"></param>
        /// <param name="status"></param>
        /// <param name="extras"></param>
        public void OnStatusChanged(string provider, [GeneratedEnum] Availability status, Bundle extras)
        {
            // Status changes are forwarded only after a status callback name has been registered.
            if (callBackGPSStatus != "")
            {
                var st = "{\"provider\":\"" + provider + "\",\"status\":\"" + status.ToString() + "\"}";
                InvokeJsCallback(callBackGPSStatus, st);
                Logs.Log(st);
            }
        }

        /// <summary>
        /// 注册GPS接收
        /// </summary>
        /// <param name="cbGPSStatus"></param>
        /// <param name="cbGPSLocation"></param>
        /// <returns></returns>
        [Export]
        [JavascriptInterface]
        public int registerReceiveGPS(string cbGPSStatus, string cbGPSLocation)
        {
            callBackGPSLocation = cbGPSLocation;
            callBackGPSStatus = cbGPSStatus;
            InitializeLocation();
            // A fix cached from an earlier registration is sent at once, so the page does not wait
            // for the next update.
            if (currentLocation != null)
            {
                if (callBackGPSLocation != "")
                {
                    Logs.Log(currentLocationStr);
                    InvokeJsCallback(cbGPSLocation, currentLocationStr);
                }
            }

            // Always returns 1, whether or not updates actually started.
            return 1;
        }
    }
}
