// Stand-in for Android.OS, notifications, Uri, providers, the manifest and framework resource ids, the support library, Java.IO.File and Java.Util.UUID; namespaces the app names but does not use are declared empty.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Host;

namespace Android.OS
{
    public enum BuildVersionCodes { IceCreamSandwich = 14, Kitkat = 19, O = 26, P = 28 }
    public enum StartCommandResult { Sticky = 1 }
    [Flags]
    public enum StartCommandFlags { }
    public interface IBinder { }
    public class Handler : Java.Lang.Object { }

    public class Bundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> Map = new Dictionary<string, object>();
    }

    public static class Build
    {
        public static string Serial => Device.Kept("serial", () => Guid.NewGuid().ToString("N").Substring(0, 12).ToUpperInvariant());
        public static readonly string Manufacturer = "Mono", Model = "Mono Device", Hardware = "mono";
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.P;
            public static string Release => "9";
        }
    }

    public class Vibrator : Java.Lang.Object
    {
        /// <summary>
        /// No VIBRATE permission is checked here, whereas Android throws SecurityException when the
        /// manifest lacks it.
        /// </summary>
        public void Vibrate(long milliseconds) { Device.Print("[vibrate] " + milliseconds + " ms"); }
    }

    public class CancellationSignal : Java.Lang.Object
    {
        public bool IsCanceled { get; private set; }
        public void Cancel() { IsCanceled = true; }
    }

    public static class SystemClock
    {
        /// <summary>
        /// Android counts the CPU time of the calling thread, while this gives wall-clock
        /// milliseconds from the stopwatch, so it keeps advancing while the thread sleeps.
        /// </summary>
        public static long CurrentThreadTimeMillis() { return Stopwatch.GetTimestamp() / (Stopwatch.Frequency / 1000); }
    }

    public static class Environment
    {
        public const string DirectoryPictures = "Pictures";
        /// <summary>
        /// External storage maps to DataDir/external, while Java.IO.File maps /sdcard paths to
        /// DataDir/sdcard, so the two name different folders here. On Android, /sdcard is the
        /// external storage.
        /// </summary>
        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(Path.Combine(Device.DataDir, "external"));
        public static Java.IO.File GetExternalStoragePublicDirectory(string type) { return new Java.IO.File(Path.Combine(Device.DataDir, "external", type)); }
    }
}

namespace Android.App
{
    public enum NotificationImportance { Default = 3 }
    [Flags]
    public enum NotificationDefaults { All = -1 }
    [Flags]
    public enum PendingIntentFlags { UpdateCurrent = 134217728 }

    public class PendingIntent : Java.Lang.Object
    {
        /// <summary>
        /// Every argument is ignored and a blank PendingIntent is returned.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) { return new PendingIntent(); }
    }

    public class Notification : Java.Lang.Object
    {
        internal string Title, Text;

        public class Builder : Java.Lang.Object
        {
            readonly Notification n = new Notification();
            public Builder(Context context) { }
            public Builder SetContentTitle(string title) { n.Title = title; return this; }
            public Builder SetContentText(string text) { n.Text = text; return this; }
            /// <summary>
            /// The icon is ignored, so a notification without one is still posted here, whereas
            /// Android rejects it when Notify is called.
            /// </summary>
            public Builder SetSmallIcon(int icon) { return this; }
            public Builder SetAutoCancel(bool autoCancel) { return this; }
            public Notification Build() { return n; }
        }
    }

    public class NotificationChannel : Java.Lang.Object
    {
        internal readonly string Id, Name;
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
        }
        public string Description { get; set; }
        public void EnableVibration(bool vibration) { }
        public void EnableLights(bool lights) { }
        public void SetShowBadge(bool showBadge) { }
    }

    public class NotificationManager : Java.Lang.Object
    {
        public void Notify(int id, Notification notification) { Device.Print("[notification] " + id + " " + notification.Title + " | " + notification.Text); }
        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (Device.Channels)
            {
                if (!Device.Channels.Add(channel.Id))
                    return;
            }
            Device.Print("[channel] " + channel.Id + " " + channel.Name);
        }
    }
}

namespace Android.Net
{
    // scheme:[//authority]path[?query][#fragment]; an opaque uri (tel:123) has no path.
    public class Uri : Java.Lang.Object
    {
        readonly string text;
        Uri(string text)
        {
            this.text = text;
            int colon = text.IndexOf(':');
            if (colon > 0 && text.Take(colon).All(c => char.IsLetterOrDigit(c) || c == '+' || c == '-' || c == '.'))
                Scheme = text.Substring(0, colon);
            var rest = text.Substring(Scheme == null ? 0 : colon + 1).Split('#')[0];
            if (rest.StartsWith("//"))
            {
                int end = rest.IndexOfAny(new[] { '/', '?' }, 2);
                Authority = rest.Substring(2, (end < 0 ? rest.Length : end) - 2);
                rest = end < 0 ? "" : rest.Substring(end);
            }
            else if (Scheme != null && !rest.StartsWith("/"))
                return;
            Path = System.Uri.UnescapeDataString(rest.Split('?')[0]);
        }
        public static Uri Parse(string uriString) { return new Uri(uriString); }
        public static Uri FromFile(Java.IO.File file) { return new Uri("file://" + file.AbsolutePath); }
        public string Scheme { get; }
        public string Authority { get; }
        public string Path { get; }
        internal string[] PathSegments => (Path ?? "").Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
        public string LastPathSegment => PathSegments.LastOrDefault();
        public override string ToString() { return text; }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";
            public static string GetString(ContentResolver resolver, string name)
            {
                // Only android_id has a value. Every other setting name gives null here, where
                // Android returns the stored setting.
                return name == AndroidId ? Device.Kept("android_id", () => Guid.NewGuid().ToString("N").Substring(0, 16)) : null;
            }
        }
    }

    public static class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE", ExtraOutput = "output";
        public static class Images { public static class Media { public static Android.Net.Uri ExternalContentUri => Android.Net.Uri.Parse("content://media/external/images/media"); } }
        public static class Video { public static class Media { public static Android.Net.Uri ExternalContentUri => Android.Net.Uri.Parse("content://media/external/video/media"); } }
        public static class Audio { public static class Media { public static Android.Net.Uri ExternalContentUri => Android.Net.Uri.Parse("content://media/external/audio/media"); } }
    }

    public static class ContactsContract
    {
        public static class CommonDataKinds
        {
            public static class Phone
            {
                public const string Number = "data1";
                public static Android.Net.Uri ContentUri => Android.Net.Uri.Parse("content://com.android.contacts/data/phones");
            }
        }
    }

    // content://<authority>/document/<id>
    public static class DocumentsContract
    {
        /// <summary>
        /// Any content authority whose path is exactly document/&lt;id&gt; passes here. Android
        /// also requires the authority to be a documents provider and accepts the
        /// tree/&lt;id&gt;/document/&lt;id&gt; form.
        /// </summary>
        public static bool IsDocumentUri(Context context, Android.Net.Uri uri) { return uri?.Scheme == "content" && uri.PathSegments.Length == 2 && uri.PathSegments[0] == "document"; }
        public static string GetDocumentId(Android.Net.Uri uri) { return uri.PathSegments[1]; }
    }
}

namespace Android.Text
{
    public static class TextUtils
    {
        public static bool IsEmpty(string str) { return string.IsNullOrEmpty(str); }
    }
}

namespace Android
{
    public sealed class Manifest
    {
        public static class Permission
        {
            public const string CallPhone = "android.permission.CALL_PHONE", Camera = "android.permission.CAMERA", AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION", AccessNetworkState = "android.permission.ACCESS_NETWORK_STATE";
        }
    }

    public sealed class Resource
    {
        public static class Animation
        {
            public const int FadeIn = 17432576, SlideOutRight = 17432579;
        }
    }
}

namespace Android.Support.V4.Content
{
    public class ContextCompat : Java.Lang.Object
    {
        public static Permission CheckSelfPermission(Context context, string permission) { return Device.Granted(permission) ? Permission.Granted : Permission.Denied; }
    }
}

namespace Android.Support.V4.App
{
    public class ActivityCompat : Android.Support.V4.Content.ContextCompat
    {
        public static void RequestPermissions(Android.App.Activity activity, string[] permissions, int requestCode) { activity.RequestPermissions(permissions, requestCode); }
    }

    public class NotificationCompat : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            readonly Android.App.Notification.Builder b;
            /// <summary>
            /// The channelId is ignored, so a notification for a channel that was never created is
            /// still printed. At this API level Android does not post it.
            /// </summary>
            public Builder(Context context, string channelId) { b = new Android.App.Notification.Builder(context); }
            public Builder SetContentTitle(string title) { b.SetContentTitle(title); return this; }
            public Builder SetContentText(string text) { b.SetContentText(text); return this; }
            public Builder SetContentIntent(Android.App.PendingIntent intent) { return this; }
            public Builder SetAutoCancel(bool autoCancel) { return this; }
            public Builder SetBadgeIconType(int icon) { return this; }
            public Builder SetVibrate(long[] pattern) { return this; }
            public Builder SetDefaults(int defaults) { return this; }
            public Builder SetSmallIcon(int icon) { return this; }
            public Android.App.Notification Build() { return b.Build(); }
        }
    }

    public class NotificationManagerCompat : Java.Lang.Object
    {
        public static NotificationManagerCompat From(Context context) { return new NotificationManagerCompat(); }
        public void Notify(string tag, int id, Android.App.Notification notification) { new Android.App.NotificationManager().Notify(id, notification); }
    }
}

namespace Java.IO
{
    // A path under /mnt/sdcard or /sdcard is the device's DataDir/sdcard.
    public class File : Java.Lang.Object
    {
        public File(string pathname)
        {
            foreach (var p in new[] { "/mnt/sdcard", "/sdcard" })
                if (pathname == p || pathname.StartsWith(p + "/"))
                    pathname = System.IO.Path.Combine(Device.DataDir, "sdcard") + pathname.Substring(p.Length);
            Path = pathname;
        }
        public File(string parent, string child) : this(parent.TrimEnd('/') + "/" + child.TrimStart('/')) { }
        public File(File parent, string child) : this(parent.Path, child) { }
        public string Path { get; }
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);
        public bool Exists() { return System.IO.File.Exists(Path) || Directory.Exists(Path); }
        public bool Mkdirs()
        {
            if (Exists())
                return false;
            Directory.CreateDirectory(Path);
            return true;
        }
        public bool CreateNewFile()
        {
            if (Exists())
                return false;
            System.IO.File.Create(Path).Dispose();
            return true;
        }
        public override string ToString() { return Path; }
    }
}

namespace Java.Util
{
    public sealed class UUID : Java.Lang.Object
    {
        readonly Guid guid;
        UUID(Guid guid) { this.guid = guid; }
        /// <summary>
        /// Guid.Parse throws FormatException on a bad string where Java throws
        /// IllegalArgumentException, and it accepts forms such as braced GUIDs that Java rejects.
        /// </summary>
        public static UUID FromString(string name) { return new UUID(Guid.Parse(name)); }
        public override string ToString() { return guid.ToString(); }
    }
}

namespace Android.Icu.Text
{
    public sealed class ListFormatter : Java.Lang.Object { }
    public sealed class CaseMap : Java.Lang.Object { }
}

namespace Android.Media { class Empty { } }
namespace Android.Telephony { class Empty { } }
namespace Android.Speech { class Empty { } }
namespace Android.Speech.Tts { class Empty { } }
namespace Android.Nfc { class Empty { } }
namespace Android.Nfc.Tech { class Empty { } }
namespace Android.Util
{
    public class AndroidRuntimeException : Exception { public AndroidRuntimeException(string message) : base(message) { } }
}
namespace Android.Views.InputMethods { class Empty { } }
namespace Android.Support.V4.Content.PM { class Empty { } }
namespace Android.Support.V4.Widget { class Empty { } }
namespace Android.Support.V7.App { class Empty { } }
namespace Java.Security { class Empty { } }
namespace Java.Util.Prefs { class Empty { } }
namespace Java.Util.Concurrent { class Empty { } }
namespace Javax.Security.Auth { class Empty { } }

namespace System
{
    // Xamarin's BCL has string.Split(string); Mono's net48 profile does not.
    public static class StringSplitExtensions
    {
        public static string[] Split(this string s, string separator) { return s.Split(new[] { separator }, StringSplitOptions.None); }
    }
}
