// The shared test fixture: a fresh device with the app installed, MainActivity launched on a page of the test's own, JS run in its WebView.
using System;
using System.IO;
using System.Threading;
using Android.Host;
using com.torvevan.inkstone;
using Torvevan;

namespace TorveVan.Tests
{
    public static class DeviceRun
    {
        public const string Ready = "<script>console.log('ready')</script>";

        // A page file beside the device's data folder; its file:// url.
        public static string Page(string html)
        {
            var path = Path.Combine(Path.GetDirectoryName(Device.DataDir), "page-" + Guid.NewGuid().ToString("N") + ".html");
            File.WriteAllText(path, html);
            return new Uri(path).AbsoluteUri;
        }

        // setup runs on the new device before the launch (e.g. more InkstoneConfig); waitSplash waits for Splash to close.
        public static MainActivity Start(string html = null, Action setup = null, bool waitSplash = true)
        {
            var dir = Path.Combine(Path.GetTempPath(), "torvevan-" + Guid.NewGuid().ToString("N"));
            Device.Start(Path.Combine(dir, "data"), typeof(MainActivity).Assembly);
            InkstoneConfig.SetConfiguration("HomeUrl", Page(html ?? Ready));
            InkstoneConfig.SetConfiguration("TimeOut", "1");
            setup?.Invoke();
            var app = (MainActivity)Device.Launch();
            for (int i = 0; i < 200 && Js("typeof Torvevan == 'object' && typeof Torvevan.System == 'object'") != "true"; i++)
                Thread.Sleep(50);
            if (waitSplash)
                Device.WaitFor("[activity] finished com.torvevan.inkstone.Splash");
            Device.Idle();
            return app;
        }

        // The JSON of the result, or "Error: <message>".
        public static string Js(string code)
        {
            return JSIBaseClass.WebView.Evaluate(code);
        }
    }
}
