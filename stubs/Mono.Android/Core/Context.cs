// Stand-in for Android's Context, Activity, Service, BroadcastReceiver, Intent, ContentResolver and PackageManager, run by the device.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Database;
using Android.Database.Sqlite;
using Android.Host;
using Android.OS;
using Android.Views;
using Newtonsoft.Json.Linq;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string VibratorService = "vibrator", NotificationService = "notification", LocationService = "location", BluetoothService = "bluetooth", FingerprintService = "fingerprint", LayoutInflaterService = "layout_inflater";
        public virtual Context ApplicationContext => Android.App.Application.Context;
        public virtual string PackageName => Device.PackageName;
        public virtual PackageManager PackageManager => new PackageManager();
        public virtual ContentResolver ContentResolver => new ContentResolver();
        public virtual Resources Resources => new Resources();
        public virtual Java.IO.File CacheDir => new Java.IO.File(Path.Combine(Device.DataDir, "cache"));
        public virtual Java.IO.File GetExternalFilesDir(string type)
        {
            var f = new Java.IO.File(Path.Combine(Device.DataDir, "external", type ?? ""));
            f.Mkdirs();
            return f;
        }
        public virtual Stream OpenFileOutput(string name, FileCreationMode mode)
        {
            return new FileStream(FilePath(name), mode.HasFlag(FileCreationMode.Append) ? FileMode.Append : FileMode.Create, FileAccess.Write);
        }
        public virtual Stream OpenFileInput(string name)
        {
            return new FileStream(FilePath(name), FileMode.Open, FileAccess.Read);
        }
        static string FilePath(string name)
        {
            if (name.Contains('/'))
                throw new ArgumentException("File " + name + " contains a path separator");
            return Path.Combine(Device.DataDir, "files", name);
        }
        public virtual SQLiteDatabase OpenOrCreateDatabase(string name, FileCreationMode mode, SQLiteDatabase.ICursorFactory factory)
        {
            return SQLiteDatabase.OpenOrCreateDatabase(Path.Combine(Device.DataDir, "databases", name), factory);
        }
        public virtual Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case VibratorService: return new Vibrator();
                case NotificationService: return new Android.App.NotificationManager();
                case LocationService: return new Android.Locations.LocationManager();
                case BluetoothService: return Android.Bluetooth.BluetoothManager.Instance;
                case FingerprintService: return new Android.Hardware.Fingerprints.FingerprintManager();
                case LayoutInflaterService: return LayoutInflater.From(this);
                // Only these six names give an object in this stub. Other services that Android
                // provides, such as connectivity, give null here.
                default: return null;
            }
        }
        public virtual void StartActivity(Intent intent)
        {
            if (!intent.Flags.HasFlag(ActivityFlags.NewTask))
                throw new Android.Util.AndroidRuntimeException("Calling startActivity() from outside of an Activity context requires the FLAG_ACTIVITY_NEW_TASK flag. Is this really what you want?");
            Device.StartActivity(this, intent, -1, null);
        }
        public virtual ComponentName StartService(Intent intent)
        {
            Device.StartService(intent);
            // This always returns a new empty ComponentName, unlike Android, which returns the
            // started service's component or null when no service matches.
            return new ComponentName();
        }
        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            Device.RegisterReceiver(receiver, filter, this);
            // This is always null here, while Android returns a matching sticky broadcast if there
            // is one.
            return null;
        }
        public virtual void UnregisterReceiver(BroadcastReceiver receiver) { Device.UnregisterReceiver(receiver); }
    }

    public class ContextWrapper : Context
    {
        public Context BaseContext => Android.App.Application.Context ?? this;
    }

    public class ComponentName : Java.Lang.Object { }
    public class ActivityNotFoundException : Exception { public ActivityNotFoundException(string message) : base(message) { } }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public class IntentFilter : Java.Lang.Object
    {
        internal readonly List<string> Actions = new List<string>();
        public IntentFilter(string action) { Actions.Add(action); }
    }

    [Flags]
    public enum ActivityFlags { NewTask = 0x10000000, SingleTop = 0x20000000 }
    [Flags]
    public enum FileCreationMode { MultiProcess = 4, Append = 32768 }
    [Flags]
    public enum IntentUriType { Scheme = 1, AndroidAppScheme = 2 }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW", ActionCall = "android.intent.action.CALL", ActionDial = "android.intent.action.DIAL", ActionSendto = "android.intent.action.SENDTO", ActionSend = "android.intent.action.SEND",
            ActionPick = "android.intent.action.PICK", ActionGetContent = "android.intent.action.GET_CONTENT", ActionChooser = "android.intent.action.CHOOSER", ActionBootCompleted = "android.intent.action.BOOT_COMPLETED",
            ExtraIntent = "android.intent.extra.INTENT", ExtraTitle = "android.intent.extra.TITLE", ExtraStream = "android.intent.extra.STREAM";
        internal Type ComponentType;
        internal ActivityFlags Flags;
        string type;
        Android.Net.Uri data;
        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; data = uri; }
        public Intent(Context packageContext, Type type) { ComponentType = type; }
        public string Action { get; set; }
        public Android.Net.Uri Data => data;
        public string Type => type;
        internal readonly Bundle Extras = new Bundle();
        public Intent Selector { get; set; }
        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetData(Android.Net.Uri uri) { data = uri; type = null; return this; }
        public Intent SetType(string mimeType) { type = mimeType; data = null; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        /// <summary>
        /// The category is dropped in this stub, while Android adds it to the intent's categories.
        /// </summary>
        public Intent AddCategory(string category) { return this; }
        /// <summary>
        /// This ignores the component and only clears the target type, unlike Android, which makes
        /// the intent explicit for that component.
        /// </summary>
        public Intent SetComponent(ComponentName component) { ComponentType = null; return this; }
        Intent Put(string name, object value) { Extras.Map[name] = value; return this; }
        public Intent PutExtra(string name, string value) { return Put(name, value); }
        public Intent PutExtra(string name, int value) { return Put(name, value); }
        public Intent PutExtra(string name, Java.Lang.Object value) { return Put(name, value); }
        public string GetStringExtra(string name) { return Extras.Map.TryGetValue(name, out var v) ? v as string : null; }
        public int GetIntExtra(string name, int defaultValue) { return Extras.Map.TryGetValue(name, out var v) && v is int i ? i : defaultValue; }
        public Java.Lang.Object GetParcelableExtra(string name) { return Extras.Map.TryGetValue(name, out var v) ? v as Java.Lang.Object : null; }

        public static Intent CreateChooser(Intent target, string title)
        {
            return new Intent(ActionChooser).PutExtra(ExtraIntent, target).PutExtra(ExtraTitle, title);
        }

        // "intent:<data>#Intent;action=..;scheme=..;component=<package>/<class>;S.key=..;end" or any other uri, which views it.
        public static Intent ParseUri(string uri, IntentUriType flags)
        {
            if (!uri.StartsWith("intent:"))
                return new Intent(ActionView, Android.Net.Uri.Parse(uri));
            int hash = uri.IndexOf("#Intent;");
            var intent = new Intent(ActionView);
            var d = hash < 0 ? uri.Substring(7) : uri.Substring(7, hash - 7);
            foreach (var part in hash < 0 ? new string[0] : uri.Substring(hash + 8).Split(';'))
            {
                int eq = part.IndexOf('=');
                string k = eq < 0 ? part : part.Substring(0, eq), v = eq < 0 ? "" : Uri.UnescapeDataString(part.Substring(eq + 1));
                if (k == "action")
                    intent.Action = v;
                else if (k == "scheme")
                    d = v + ":" + d;
                else if (k == "component")
                    intent.ComponentType = Device.FindType(v.Substring(v.IndexOf('/') + 1));
                else if (k.StartsWith("S."))
                    intent.PutExtra(k.Substring(2), v);
                else if (k.StartsWith("i."))
                    intent.PutExtra(k.Substring(2), int.Parse(v));
            }
            if (d != "")
                intent.data = Android.Net.Uri.Parse(d);
            return intent;
        }

        public override string ToString()
        {
            var parts = new[] { Action ?? ComponentType?.FullName, data?.ToString(), type == null ? null : "type=" + type, string.Join("; ", Extras.Map.Select(p => p.Key + "=" + (p.Value is Intent i ? "{" + i + "}" : p.Value))) };
            return string.Join(" ", parts.Where(p => !string.IsNullOrEmpty(p)));
        }
    }

    // The device's providers: contacts (DataDir/contacts.json); others have no rows here.
    public class ContentResolver : Java.Lang.Object
    {
        /// <summary>
        /// Projection, selection, arguments and sort order are ignored, and every URI but the
        /// phone-contacts one gives null. Android filters rows and serves other providers.
        /// </summary>
        public ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            if (uri?.ToString() != Android.Provider.ContactsContract.CommonDataKinds.Phone.ContentUri.ToString())
                return null;
            var file = Path.Combine(Device.DataDir, "contacts.json");
            var rows = File.Exists(file) ? JArray.Parse(File.ReadAllText(file)).Select(c => new[] { (string)c["name"], (string)c["name"], (string)c["number"] }).ToList() : new List<string[]>();
            return new ListCursor(new[] { "display_name", "search_display_name", Android.Provider.ContactsContract.CommonDataKinds.Phone.Number }, rows);
        }
        // The gallery holds one picture, the camera picture.
        public Stream OpenInputStream(Android.Net.Uri uri)
        {
            // Only the gallery URI ending in /1 opens here, and it returns camera.png. Android
            // also opens file: URIs and other providers' content.
            if (uri?.ToString() != Android.Provider.MediaStore.Images.Media.ExternalContentUri + "/1")
                throw new FileNotFoundException("No content provider: " + uri);
            return new MemoryStream(File.ReadAllBytes(Path.Combine(Device.DataDir, "camera.png")));
        }
    }

    public static class ContentUris
    {
        public static Android.Net.Uri WithAppendedId(Android.Net.Uri contentUri, long id) { return Android.Net.Uri.Parse(contentUri + "/" + id); }
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        public class NotFoundException : Exception { public NotFoundException(string message) : base(message) { } }
    }
}

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }
    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }
    public enum LaunchMode { SingleTask = 2 }
    [Flags]
    public enum PackageInfoFlags { Activities = 1, MatchDefaultOnly = 65536 }
    public class ResolveInfo : Java.Lang.Object { }

    public class PackageManager : Java.Lang.Object
    {
        public Permission CheckPermission(string permName, string packageName)
        {
            // Permissions of any other package are always Denied here, while Android reports that
            // package's actual grants.
            return packageName == Device.PackageName && Device.Granted(permName) ? Permission.Granted : Permission.Denied;
        }
        public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags)
        {
            // Flags are ignored and the single ResolveInfo is empty, unlike Android, which fills
            // it with the matching activity's details.
            return Device.Handles(intent) ? new List<ResolveInfo> { new ResolveInfo() } : new List<ResolveInfo>();
        }
    }
}

namespace Android.App
{
    public enum Result { Canceled = 0, Ok = -1 }

    public class Application : ContextWrapper
    {
        public static Context Context { get; internal set; }
    }

    public class Activity : ContextWrapper
    {
        internal Activity Caller;
        internal int RequestCode = -1;
        internal View Content;
        bool stopped;
        ScreenOrientation orientation = ScreenOrientation.Unspecified;
        public Intent Intent { get; set; }
        public string Title { get; set; }
        public Window Window { get; } = new Window();
        public WindowManager WindowManager => Window.WindowManager;
        bool finishing;
        public ScreenOrientation RequestedOrientation
        {
            get => orientation;
            set
            {
                orientation = value;
                // This only prints the request, and unlike Android, nothing rotates.
                Device.Print("[orientation] " + value + " " + GetType().FullName);
            }
        }

        internal void Start(Activity caller, int requestCode, string title)
        {
            Caller = caller;
            RequestCode = requestCode;
            Title = title;
        }
        internal void Stop()
        {
            if (stopped)
                return;
            stopped = true;
            OnStop();
            Device.Walk(Content, v => v.OnHidden());
        }
        internal void Resume()
        {
            if (stopped)
                Device.Walk(Content, v => v.OnShown());
            stopped = false;
        }
        protected internal virtual void OnCreate(Bundle savedInstanceState) { }
        protected internal virtual void OnStop() { }
        protected internal virtual void OnDestroy() { }
        protected internal virtual void OnNewIntent(Intent intent) { }
        protected internal virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
        public virtual void OnBackPressed() { Finish(); }

        public void SetContentView(int layoutResID) { SetContentView(LayoutInflater.From(this).Inflate(layoutResID, null)); }
        public void SetContentView(View view) { Content = view; }
        public View FindViewById(int id) { return Content?.FindViewById(id); }
        public T FindViewById<T>(int id) where T : View { return FindViewById(id) as T; }
        public void RunOnUiThread(Action action) { Device.RunOnUi(action); }
        public override void StartActivity(Intent intent) { StartActivityForResult(intent, -1); }
        public void StartActivityForResult(Intent intent, int requestCode) { Device.StartActivity(this, intent, requestCode, this); }
        public virtual void Finish()
        {
            if (finishing)
                return;
            finishing = true;
            Device.Post(() => Device.Finish(this));
        }
        public void OverridePendingTransition(int enterAnim, int exitAnim) { }
        public void RequestPermissions(string[] permissions, int requestCode) { Device.Request(this, permissions, requestCode); }
    }

    public abstract class Service : ContextWrapper
    {
        public virtual void OnCreate() { }
        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) { return StartCommandResult.Sticky; }
        public abstract IBinder OnBind(Intent intent);
        public virtual void OnDestroy() { }
        public void SetForeground(bool isForeground) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public string Name { get; set; }
        public bool MainLauncher { get; set; }
        public bool Exported { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public LaunchMode LaunchMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Name { get; set; }
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
    }
}
