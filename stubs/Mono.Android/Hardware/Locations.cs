// Stand-in for Android.Locations: a GPS fix given to the device (`!geo lat lon`) reaches the GPS provider's listeners.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Host;
using Android.OS;

namespace Android.Locations
{
    public enum Availability { Available = 2 }
    public interface ILocationListener
    {
        void OnLocationChanged(Location location);
        void OnProviderDisabled(string provider);
        void OnProviderEnabled(string provider);
        void OnStatusChanged(string provider, Availability status, Bundle extras);
    }
    public class Location : Java.Lang.Object
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get; set; }
        public float Speed { get; set; }
        public float Accuracy { get; set; }
        public long Time { get; set; }
    }
    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        public const string NetworkProvider = "network";
        static readonly List<KeyValuePair<string, ILocationListener>> requests = new List<KeyValuePair<string, ILocationListener>>();
        static bool gpsAvailable;

        internal static void Reset()
        {
            lock (requests)
                requests.Clear();
            gpsAvailable = false;
        }
        /// <summary>
        /// Always true for "gps" and "network" in this stub, whereas Android reports whether the
        /// user has the provider turned on.
        /// </summary>
        public bool IsProviderEnabled(string provider) { return provider == GpsProvider || provider == NetworkProvider; }
        /// <summary>
        /// The minimum time and distance are ignored in this stub, so every fix reaches the
        /// listener, whereas Android throttles updates by them.
        /// </summary>
        public void RequestLocationUpdates(string provider, long minTimeMs, float minDistanceM, ILocationListener listener)
        {
            lock (requests)
                requests.Add(new KeyValuePair<string, ILocationListener>(provider, listener));
        }
        public void RemoveUpdates(ILocationListener listener)
        {
            lock (requests)
                requests.RemoveAll(r => r.Value == listener);
        }
        // On the UI thread, each GPS listener gets OnLocationChanged; with the first fix since Start the GPS status
        // turns Available and the listeners get OnStatusChanged("gps", Available, null) before the location.
        public static void DeviceFix(double latitude, double longitude)
        {
            Device.Post(() =>
            {
                ILocationListener[] ls;
                lock (requests)
                    ls = requests.Where(r => r.Key == GpsProvider).Select(r => r.Value).Distinct().ToArray();
                bool first = !gpsAvailable;
                gpsAvailable = true;
                foreach (var l in ls)
                {
                    if (first)
                        l.OnStatusChanged(GpsProvider, Availability.Available, null);
                    l.OnLocationChanged(new Location { Latitude = latitude, Longitude = longitude, Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() });
                }
            });
        }
    }
}
