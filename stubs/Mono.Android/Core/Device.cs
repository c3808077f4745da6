// Stand-in for the Android device: one UI thread, the screen's output lines, the data folder, the activity stack, intents, services, broadcasts, permissions, resources and a person's inputs.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Views;
using Android.Widget;

namespace Android.Host
{
    public static class Device
    {
        public static string DataDir { get; private set; }
        public static Assembly App { get; private set; }
        public static string PackageName { get; private set; } = "";
        public static readonly List<string> Lines = new List<string>();
        public static readonly List<Activity> Stack = new List<Activity>();
        public static Activity Top => Stack.LastOrDefault();
        internal static readonly List<Dialog> Dialogs = new List<Dialog>();
        internal static readonly HashSet<string> Channels = new HashSet<string>();
        static readonly HashSet<string> declared = new HashSet<string>(), granted = new HashSet<string>();
        static readonly List<Tuple<BroadcastReceiver, IntentFilter, Context>> receivers = new List<Tuple<BroadcastReceiver, IntentFilter, Context>>();
        static readonly Dictionary<Type, Service> services = new Dictionary<Type, Service>();
        static readonly Dictionary<string, Dictionary<string, int>> ids = new Dictionary<string, Dictionary<string, int>>();
        /// <summary>
        /// Only these permissions wait for a request. Every other declared permission is granted at
        /// start, including dangerous ones not listed here such as SEND_SMS or READ_CALENDAR,
        /// whereas Android grants only normal permissions at install.
        /// </summary>
        static readonly string[] dangerous = { "CAMERA", "CALL_PHONE", "ACCESS_FINE_LOCATION", "ACCESS_COARSE_LOCATION", "READ_CONTACTS", "RECORD_AUDIO", "READ_PHONE_STATE", "READ_EXTERNAL_STORAGE", "WRITE_EXTERNAL_STORAGE" };
        static readonly XNamespace Ns = "http://schemas.android.com/apk/res/android";
        static BlockingCollection<Action> queue;
        static Thread ui;
        static int pending, startId;

        public static void Start(string dataDir, Assembly app)
        {
            Shutdown();
            DataDir = Path.GetFullPath(dataDir);
            App = app;
            foreach (var d in new[] { "files", "databases", "cache", "external", "sdcard" })
                Directory.CreateDirectory(Path.Combine(DataDir, d));
            lock (Lines)
                Lines.Clear();
            Stack.Clear();
            Dialogs.Clear();
            Channels.Clear();
            declared.Clear();
            granted.Clear();
            receivers.Clear();
            services.Clear();
            ids.Clear();
            Android.Bluetooth.BluetoothAdapter.Reset();
            Android.Locations.LocationManager.Reset();
            Android.Hardware.Camera.Reset();
            Android.Hardware.Fingerprints.FingerprintManager.Reset();
            var manifest = Path.Combine(AppDir, "AndroidManifest.xml");
            if (File.Exists(manifest))
            {
                var root = XDocument.Load(manifest).Root;
                PackageName = (string)root.Attribute("package") ?? "";
                foreach (var p in root.Elements("uses-permission"))
                    declared.Add((string)p.Attribute(Ns + "name"));
            }
            foreach (var p in declared.Where(p => !dangerous.Contains(p.Split('.').Last())))
                granted.Add(p);
            Application.Context = new Application();
            queue = new BlockingCollection<Action>();
            var q = queue;
            ui = new Thread(() =>
            {
                foreach (var a in q.GetConsumingEnumerable())
                {
                    try
                    {
                        a();
                    }
                    catch (Exception e)
                    {
                        Print("[crash] " + (e is TargetInvocationException && e.InnerException != null ? e.InnerException : e));
                    }
                    Interlocked.Decrement(ref pending);
                }
            }) { IsBackground = true, Name = "main" };
            ui.Start();
        }

        public static Activity Launch()
        {
            var type = App.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Application.Context.StartActivity(new Intent(Application.Context, type).SetFlags(ActivityFlags.NewTask));
            Idle();
            return Invoke(() => Stack.FirstOrDefault(a => a.GetType() == type));
        }

        public static void Shutdown()
        {
            queue?.CompleteAdding();
            if (ui != null && !IsUiThread)
                ui.Join(2000);
            ui = null;
            pending = 0;
        }

        // The app's install folder (its CodeBase: test runners run a shadow copy without the resources beside it).
        public static string AppDir => Path.GetDirectoryName(new Uri(App.CodeBase).LocalPath);

        // A value of this device's own, made once and kept in its data folder (android_id, serial).
        internal static string Kept(string name, Func<string> make)
        {
            var file = Path.Combine(DataDir, name);
            lock (typeof(Device))
            {
                if (!File.Exists(file))
                    File.WriteAllText(file, make());
                return File.ReadAllText(file).Trim();
            }
        }

        // The UI thread.
        public static bool IsUiThread => Thread.CurrentThread == ui;

        public static void Post(Action action)
        {
            Interlocked.Increment(ref pending);
            try
            {
                queue.Add(action);
            }
            catch (InvalidOperationException)
            {
                Interlocked.Decrement(ref pending);
            }
        }

        public static void RunOnUi(Action action)
        {
            if (IsUiThread)
                action();
            else
                Post(action);
        }

        public static T Invoke<T>(Func<T> f)
        {
            if (IsUiThread)
                return f();
            T result = default(T);
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try
                    {
                        result = f();
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    done.Set();
                });
                done.Wait();
            }
            if (error != null)
                throw error;
            return result;
        }

        public static void Invoke(Action action)
        {
            Invoke(() =>
            {
                action();
                return 0;
            });
        }

        public static void Idle(int timeoutMs = 5000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            DateTime? quiet = null;
            while (!IsUiThread && DateTime.UtcNow < end)
            {
                if (pending > 0)
                    quiet = null;
                else if (quiet == null)
                    quiet = DateTime.UtcNow;
                else if ((DateTime.UtcNow - quiet.Value).TotalMilliseconds >= 50)
                    return;
                Thread.Sleep(5);
            }
        }

        // Output.
        public static void Print(string line)
        {
            Console.WriteLine(line);
            lock (Lines)
            {
                Lines.Add(line);
                Monitor.PulseAll(Lines);
            }
        }

        public static string[] Snapshot()
        {
            lock (Lines)
                return Lines.ToArray();
        }

        public static bool WaitFor(string contains, int timeoutMs = 5000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            lock (Lines)
            {
                while (!Lines.Any(l => l.Contains(contains)))
                {
                    var left = end - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero)
                        return false;
                    Monitor.Wait(Lines, left);
                }
                return true;
            }
        }

        // Permissions.
        public static bool Granted(string permission)
        {
            lock (granted)
                return granted.Contains(permission);
        }

        internal static void Request(Activity activity, string[] permissions, int requestCode)
        {
            // Every requested permission that the manifest declares is granted at once with no
            // prompt, unlike Android, where the person may deny it. Permissions the manifest does
            // not declare are denied, as on Android.
            var results = permissions.Select(p =>
            {
                lock (granted)
                {
                    if (declared.Contains(p))
                        granted.Add(p);
                }
                Print("[permission] " + p + (Granted(p) ? " granted" : " denied"));
                return Granted(p) ? Android.Content.PM.Permission.Granted : Android.Content.PM.Permission.Denied;
            }).ToArray();
            Post(() => activity.OnRequestPermissionsResult(requestCode, permissions, results));
        }

        // Resources.
        public static int IdOf(string kind, string name)
        {
            var map = Ids(kind);
            return map.TryGetValue(name, out var id) ? id : map.FirstOrDefault(p => string.Equals(p.Key, name, StringComparison.OrdinalIgnoreCase)).Value;
        }

        public static string NameOf(string kind, int id)
        {
            return id == 0 ? null : Ids(kind).FirstOrDefault(p => p.Value == id).Key;
        }

        static Dictionary<string, int> Ids(string kind)
        {
            lock (ids)
            {
                if (!ids.TryGetValue(kind, out var map))
                {
                    var t = App.GetTypes().FirstOrDefault(x => x.FullName.EndsWith(".Resource+" + kind));
                    ids[kind] = map = t == null ? new Dictionary<string, int>() : t.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)).ToDictionary(f => f.Name, f => (int)f.GetValue(null));
                }
                return map;
            }
        }

        internal static View Inflate(Context context, int layoutId)
        {
            var name = NameOf("Layout", layoutId) ?? throw new Resources.NotFoundException("Resource ID #0x" + layoutId.ToString("x") + " is not a layout");
            return Build(context, XDocument.Load(Path.Combine(AppDir, "Resources", "layout", name + ".xml")).Root);
        }

        static View Build(Context context, XElement e)
        {
            var n = e.Name.LocalName;
            var type = n.Contains('.') ? FindType(n) : new[] { "Widget", "Views" }.Select(ns => typeof(View).Assembly.GetType("Android." + ns + "." + n)).FirstOrDefault(t => t != null);
            if (type == null)
                throw new InvalidOperationException("Binary XML: error inflating class " + n);
            var v = (View)Activator.CreateInstance(type, context);
            var id = (string)e.Attribute(Ns + "id");
            if (id != null)
                v.Id = IdOf("Id", id.Substring(id.IndexOf('/') + 1));
            var vis = (string)e.Attribute(Ns + "visibility");
            // Any visibility value other than gone, including invisible, gives Visible here, while
            // Android maps invisible to Invisible. No attribute besides id and visibility is
            // applied, so a layout's text and similar attributes never reach the view.
            v.Visibility = vis == "gone" ? ViewStates.Gone : ViewStates.Visible;
            foreach (var child in e.Elements())
                ((ViewGroup)v).AddView(Build(context, child));
            return v;
        }

        // A class of the app or its libraries by its full name (Java names match case-insensitively).
        internal static Type FindType(string name)
        {
            var asms = new[] { App, typeof(Device).Assembly }.Concat(App.GetReferencedAssemblies().Select(a =>
            {
                try
                {
                    return Assembly.Load(a);
                }
                catch (Exception)
                {
                    return null;
                }
            })).Where(a => a != null);
            return asms.Select(a => a.GetType(name) ?? a.GetType(name, false, true)).FirstOrDefault(t => t != null);
        }

        // Activities.
        internal static void StartActivity(Context from, Intent intent, int requestCode, Activity caller)
        {
            var type = intent.ComponentType;
            if (type == null)
            {
                if (!Handles(intent))
                    throw new ActivityNotFoundException("No Activity found to handle " + intent);
                if (intent.Action == Intent.ActionCall && !Granted(Android.Manifest.Permission.CallPhone))
                    throw new System.Security.SecurityException("Permission Denial: starting " + intent + " requires android.permission.CALL_PHONE");
                Post(() => Implicit(intent, requestCode, caller));
                return;
            }
            Post(() =>
            {
                var attr = type.GetCustomAttribute<ActivityAttribute>();
                var a = (Activity)Activator.CreateInstance(type);
                a.Intent = intent;
                a.Start(caller, requestCode, attr?.Label ?? "");
                var prev = Top;
                Stack.Add(a);
                // The previous top activity is stopped only after the new one is created and
                // shown, and a theme containing Translucent leaves it running.
                a.OnCreate(null);
                Print("[activity] shown " + type.FullName);
                Walk(a.Content, v => v.OnShown());
                if (prev != null && attr?.Theme?.Contains("Translucent") != true)
                    prev.Stop();
            });
        }

        internal static void Finish(Activity a)
        {
            int i = Stack.IndexOf(a);
            if (i < 0)
                return;
            Stack.RemoveAt(i);
            bool wasTop = i == Stack.Count;
            // The caller here always receives Result.Canceled with no data, whereas Android
            // delivers the result code and intent that the finishing activity passed to SetResult.
            if (a.Caller != null && a.RequestCode >= 0)
                a.Caller.OnActivityResult(a.RequestCode, Result.Canceled, null);
            if (wasTop && Top != null)
                Top.Resume();
            a.Stop();
            a.OnDestroy();
            Walk(a.Content, v => v.OnHidden());
            foreach (var r in receivers.Where(r => r.Item3 == a).Select(r => r.Item1).Distinct())
                Print("[leak] " + a.GetType().FullName + " has leaked IntentReceiver " + r.GetType().FullName + ". Are you missing a call to unregisterReceiver()?");
            receivers.RemoveAll(r => r.Item3 == a);
            foreach (var d in Dialogs.Where(d => d.Context == a).ToList())
                Dialogs.Remove(d);
            Print("[activity] finished " + a.GetType().FullName);
        }

        static readonly string[] actions = { Intent.ActionCall, Intent.ActionDial, Intent.ActionSendto, Intent.ActionSend, Intent.ActionChooser, Intent.ActionPick, Intent.ActionGetContent, Android.Provider.MediaStore.ActionImageCapture };
        static readonly string[] schemes = { "http", "https", "tel", "sms", "smsto", "mailto", "geo", "file", "content", "market" };

        // The device's own apps: dialer, messages, browser, share sheet, camera and gallery.
        internal static bool Handles(Intent intent)
        {
            // Whether an implicit intent resolves depends only on these fixed actions and schemes,
            // not on which apps are installed as on Android. For example, ActionView with a scheme
            // outside the list makes StartActivity throw ActivityNotFoundException.
            return intent.ComponentType != null || actions.Contains(intent.Action) || intent.Action == Intent.ActionView && schemes.Contains(intent.Data?.Scheme);
        }

        static void Implicit(Intent intent, int requestCode, Activity caller)
        {
            Print("[intent] " + intent);
            var camera = Path.Combine(DataDir, "camera.png");
            Intent data = null;
            var result = Result.Canceled;
            // Without a picture placed by the !camera input, image capture and image pick report
            // Result.Canceled at once, where Android would open the camera or gallery for the
            // person.
            if (intent.Action == Android.Provider.MediaStore.ActionImageCapture && File.Exists(camera))
            {
                var output = intent.GetParcelableExtra(Android.Provider.MediaStore.ExtraOutput) as Android.Net.Uri;
                if (output != null)
                {
                    var path = new Java.IO.File(output.Path).AbsolutePath;
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    using (var img = System.Drawing.Image.FromFile(camera))
                        img.Save(path, System.Drawing.Imaging.ImageFormat.Jpeg);
                }
                result = Result.Ok;
            }
            else if ((intent.Action == Intent.ActionPick || intent.Action == Intent.ActionGetContent) && intent.Type?.StartsWith("image") != false && File.Exists(camera))
            {
                data = new Intent();
                data.SetData(ContentUris.WithAppendedId(Android.Provider.MediaStore.Images.Media.ExternalContentUri, 1));
                result = Result.Ok;
            }
            else if (intent.Action != Android.Provider.MediaStore.ActionImageCapture && intent.Action != Intent.ActionPick && intent.Action != Intent.ActionGetContent)
                return;
            if (caller != null && requestCode >= 0)
                caller.OnActivityResult(requestCode, result, data);
        }

        // Services and broadcasts.
        internal static void StartService(Intent intent)
        {
            var type = intent.ComponentType ?? throw new ArgumentException("Service Intent must be explicit: " + intent);
            Post(() =>
            {
                if (!services.TryGetValue(type, out var s))
                {
                    services[type] = s = (Service)Activator.CreateInstance(type);
                    s.OnCreate();
                }
                // startId is one counter shared by every service, whereas Android numbers the
                // starts of each service separately. If service A is started twice and then B
                // once, B's first start gets 3 here rather than 1.
                s.OnStartCommand(intent, 0, ++startId);
                Print("[service] started " + type.FullName);
            });
        }

        internal static void RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter, Context context)
        {
            RunOnUi(() => receivers.Add(Tuple.Create(receiver, filter, context)));
        }

        internal static void UnregisterReceiver(BroadcastReceiver receiver)
        {
            RunOnUi(() => receivers.RemoveAll(r => r.Item1 == receiver));
        }

        internal static void SendBroadcast(Intent intent)
        {
            Post(() =>
            {
                var to = receivers.Where(r => r.Item2.Actions.Contains(intent.Action)).Select(r => Tuple.Create(r.Item1, r.Item3)).ToList();
                // Every manifest receiver whose filter names the action is created and called.
                // Android 8 and later withhold most implicit broadcasts from manifest receivers,
                // and BOOT_COMPLETED is one of the few they still receive.
                foreach (var t in App.GetTypes().Where(t => t.GetCustomAttribute<BroadcastReceiverAttribute>() != null && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action))))
                    to.Add(Tuple.Create((BroadcastReceiver)Activator.CreateInstance(t), (Context)Application.Context));
                foreach (var r in to)
                {
                    Print("[receiver] " + intent.Action + " -> " + r.Item1.GetType().FullName);
                    r.Item1.OnReceive(r.Item2, intent);
                }
            });
        }

        // Inputs a person gives the device.
        public static string Input(string line)
        {
            var w = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            var arg = w.Length > 1 ? w[1] : "";
            string answer = "";
            switch (w[0])
            {
                case "!tap":
                    answer = Invoke(() => Tap(arg));
                    break;
                case "!item":
                    answer = Invoke(() =>
                    {
                        var lv = Find(arg) as ListView;
                        int n = w.Length > 2 ? int.Parse(w[2]) : 0;
                        if (lv?.Adapter == null || n < 0 || n >= lv.Adapter.Count)
                            return "no item " + arg + " " + n;
                        lv.Click(n);
                        return "";
                    });
                    break;
                case "!back":
                    Invoke(() =>
                    {
                        if (Dialogs.Count > 0)
                            Dialogs.Last().Cancel();
                        else
                            Top?.OnBackPressed();
                    });
                    break;
                case "!start":
                    var type = FindType(arg);
                    if (type == null)
                        return "no class " + arg;
                    Invoke(() => (Top ?? (Context)Application.Context).StartActivity(new Intent(Top ?? (Context)Application.Context, type).SetFlags(ActivityFlags.NewTask)));
                    break;
                case "!boot":
                    SendBroadcast(new Intent(Intent.ActionBootCompleted));
                    break;
                case "!geo":
                    Android.Locations.LocationManager.DeviceFix(double.Parse(arg, System.Globalization.CultureInfo.InvariantCulture), double.Parse(w[2], System.Globalization.CultureInfo.InvariantCulture));
                    break;
                case "!finger":
                    Android.Hardware.Fingerprints.FingerprintManager.DeviceFinger(arg == "ok");
                    break;
                case "!camera":
                    File.Copy(arg, Path.Combine(DataDir, "camera.png"), true);
                    Android.Hardware.Camera.DevicePictureChanged();
                    break;
                case "!bt":
                    Android.Bluetooth.BluetoothAdapter.DeviceNearby(arg, w.Length > 2 ? w[2] : "");
                    break;
                case "!screen":
                    return Screen();
                case "!wait":
                    Thread.Sleep(int.Parse(arg));
                    break;
                default:
                    return "unknown input " + w[0];
            }
            Idle();
            return answer;
        }

        static View Find(string idName)
        {
            int id = IdOf("Id", idName);
            return id == 0 ? null : Dialogs.Select(d => d.FindViewById(id)).FirstOrDefault(v => v != null) ?? Top?.FindViewById(id);
        }

        static string Tap(string idName)
        {
            var d = Dialogs.LastOrDefault();
            if (d is AlertDialog ad && (idName == "button1" || idName == "button2"))
                return ad.Tap(idName == "button1" ? -1 : -2) ? "" : "no button " + idName;
            var v = Find(idName);
            if (v == null)
                return "no view " + idName;
            v.PerformClick();
            return "";
        }

        internal static void Walk(View v, Action<View> f)
        {
            if (v == null)
                return;
            f(v);
            if (v is ViewGroup g)
                foreach (var c in g.Children.ToList())
                    Walk(c, f);
        }

        // The top screen: activity, its views, then the dialogs over it.
        public static string Screen()
        {
            return Invoke(() =>
            {
                var sb = new StringBuilder();
                if (Top != null)
                    sb.AppendLine("activity " + Top.GetType().FullName + " \"" + Top.Title + "\"");
                Dump(sb, Top?.Content, "  ");
                foreach (var d in Dialogs)
                {
                    sb.AppendLine("dialog \"" + d.Title + "\"");
                    Dump(sb, d.View, "  ");
                    if (d is AlertDialog ad)
                        foreach (var b in ad.Buttons)
                            sb.AppendLine("  button" + -b.Key + " \"" + b.Value.Item1 + "\"");
                }
                return sb.ToString().TrimEnd();
            });
        }

        static void Dump(StringBuilder sb, View v, string indent)
        {
            if (v == null)
                return;
            var text = v.ScreenText;
            sb.AppendLine(indent + v.GetType().Name + (v.Id != 0 ? " " + (NameOf("Id", v.Id) ?? v.Id.ToString()) : "") + (text != null ? " \"" + text + "\"" : "") + (v.Visibility != ViewStates.Visible ? " (" + v.Visibility.ToString().ToLower() + ")" : "") + (v.Enabled ? "" : " (disabled)"));
            if (v is ListView lv && lv.Adapter != null)
                for (int i = 0; i < lv.Adapter.Count; i++)
                    Dump(sb, lv.ItemView(i), indent + "  ");
            if (v is ViewGroup g)
                foreach (var c in g.Children)
                    Dump(sb, c, indent + "  ");
        }
    }
}
