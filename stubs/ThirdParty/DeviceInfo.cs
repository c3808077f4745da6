// Stand-in for Plugin.DeviceInfo and Xamarin.Essentials.DeviceInfo (the served ones throw outside Android): read from the device.
using Android.OS;
using Android.Provider;

namespace Plugin.DeviceInfo.Abstractions
{
    /// <summary>
    /// Platform here is a plain string, unlike Essentials' DevicePlatform.
    /// </summary>
    public interface IDeviceInfo
    {
        string Id { get; }
    }
}

namespace Plugin.DeviceInfo
{
    public static class CrossDeviceInfo
    {
        public static Abstractions.IDeviceInfo Current { get; } = new Info();

        class Info : Abstractions.IDeviceInfo
        {
            public string Id => Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Settings.Secure.AndroidId);
        }
    }
}

namespace Xamarin.Essentials
{
    public static class DeviceInfo
    {
        public static string Platform => "Android";
        public static string VersionString => Build.VERSION.Release;
    }
}

namespace Xamarin.Android.Net
{
    class Empty { }
}
