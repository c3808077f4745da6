// The host's part: starts the device with the app installed, launches the launcher activity, then reads lines:
// "!..." is a device input (!tap, !item, !back, !start, !boot, !geo, !finger, !camera, !bt, !screen, !wait), anything else is JavaScript run in the main WebView.
using System;
using System.IO;
using Android.Host;

namespace AndroidHost
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var data = args.Length > 1 && args[0] == "--data" ? args[1]
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "torvevan-device");
            Device.Start(Path.GetFullPath(data), typeof(com.torvevan.inkstone.MainActivity).Assembly);
            Device.Launch();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line == "")
                    continue;
                try
                {
                    var answer = line.StartsWith("!") ? Device.Input(line) : Torvevan.JSIBaseClass.WebView.Evaluate(line);
                    if (!string.IsNullOrEmpty(answer))
                        Console.WriteLine(answer);
                }
                catch (Exception e)
                {
                    Device.Print("[crash] " + e);
                }
                Device.Idle();
            }
            Device.Shutdown();
        }
    }
}
