// Stand-in for the Android OS as the app sees it: contexts and activities, intents, permissions,
// the notification and power services, settings and a few plain value types. The host (a test
// or the example program) plays the user and the system through the public members it marks.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string AccessMediaLocation = "android.permission.ACCESS_MEDIA_LOCATION";
            public const string Camera = "android.permission.CAMERA";
            public const string PostNotifications = "android.permission.POST_NOTIFICATIONS";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }

    [Flags]
    public enum ConfigChanges { Orientation = 0x80, ScreenLayout = 0x100, UiMode = 0x200, ScreenSize = 0x400, SmallestScreenSize = 0x800 }
}

namespace Android.Content
{
    using Android.Content.PM;

    public class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";
        public const string PowerService = "power";

        /// <summary>Host: the URI schemes that an installed app opens (tel: by the dialer).</summary>
        public static readonly ISet<string> InstalledAppSchemes = new HashSet<string> { "tel" };

        /// <summary>Host: the permissions the user has granted.</summary>
        public static readonly ISet<string> GrantedPermissions = new HashSet<string>();

        static readonly ConcurrentDictionary<string, Java.Lang.Object> _services = new ConcurrentDictionary<string, Java.Lang.Object>
        {
            [NotificationService] = new Android.App.NotificationManager(),
            [PowerService] = new Android.OS.PowerManager(),
        };

        /// <summary>Intents this context has started, in order.</summary>
        public ConcurrentQueue<Intent> StartedIntents { get; } = new ConcurrentQueue<Intent>();

        public virtual string PackageName => Android.App.Application.PackageNameOfApp;

        public ContentResolver ContentResolver { get; } = new ContentResolver();

        public Java.Lang.Object GetSystemService(string name) => _services.TryGetValue(name, out var service) ? service : null;

        public Permission CheckSelfPermission(string permission) => GrantedPermissions.Contains(permission) ? Permission.Granted : Permission.Denied;

        public Java.IO.File GetDir(string name, FileCreationMode mode)
        {
            var dir = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "app_" + name);
            System.IO.Directory.CreateDirectory(dir);
            return new Java.IO.File(dir);
        }

        public void StartActivity(Intent intent)
        {
            var scheme = intent.Data?.Scheme;
            if (intent.Action == Intent.ActionView && scheme != null && !InstalledAppSchemes.Contains(scheme))
                throw new ActivityNotFoundException("No Activity found to handle " + intent);
            StartedIntents.Enqueue(intent);
        }
    }

    public class ContentResolver : Java.Lang.Object { }

    public enum FileCreationMode { Private = 0, Append = 0x8000 }

    [Flags]
    public enum ActivityFlags { GrantReadUriPermission = 1, GrantWriteUriPermission = 2, ClearTop = 0x4000000 }

    public class ActivityNotFoundException : Exception
    {
        public ActivityNotFoundException(string message) : base(message) { }
    }

    public class Intent : Java.Lang.Object, Android.OS.IParcelable
    {
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryOpenable = "android.intent.category.OPENABLE";
        public const string ExtraInitialIntents = "android.intent.extra.INITIAL_INTENTS";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        public Intent() { }

        public Intent(string action) => Action = action;

        public Intent(string action, Android.Net.Uri uri) : this(action) => Data = uri;

        public Intent(Context context, Type type) => Component = type;

        public string Action { get; }
        public Type Component { get; }
        public Android.Net.Uri Data { get; set; }
        public string DataString => Data?.ToString();
        public string Type { get; private set; }
        public ActivityFlags Flags { get; private set; }
        public List<string> Categories { get; } = new List<string>();
        public Dictionary<string, object> Extras { get; } = new Dictionary<string, object>();

        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent(ActionChooser);
            chooser.Extras[ExtraIntent] = target;
            chooser.Extras[ExtraTitle] = title;
            return chooser;
        }

        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent AddCategory(string category) { Categories.Add(category); return this; }
        public Intent SetType(string type) { Type = type; return this; }
        public Intent PutExtra(string name, string value) { Extras[name] = value; return this; }
        public Intent PutExtra(string name, Android.OS.IParcelable value) { Extras[name] = value; return this; }
        public Intent PutExtra(string name, Android.OS.IParcelable[] value) { Extras[name] = value; return this; }

        public override string ToString() => $"Intent {{ act={Action} dat={Data} }}";
    }
}

namespace Android.App
{
    using Android.Content;
    using Android.Content.PM;
    using Android.OS;

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) => Actions = actions;
        public string[] Actions { get; }
    }

    public static class Application
    {
        /// <summary>The package name that Properties/AndroidManifest.xml gives the app.</summary>
        public const string PackageNameOfApp = "com.pelvoza.taxi";

        public static Context Context { get; } = new Context();
    }

    public enum Result { Canceled = 0, Ok = -1 }

    public class Activity : Context
    {
        public ConcurrentQueue<(Intent Intent, int RequestCode)> StartedForResult { get; } = new ConcurrentQueue<(Intent, int)>();
        public ConcurrentQueue<(string[] Permissions, int RequestCode)> PermissionRequests { get; } = new ConcurrentQueue<(string[], int)>();

        /// <summary>Host: the system starts the activity and brings it to the foreground.</summary>
        public void Launch(Bundle savedInstanceState = null)
        {
            OnCreate(savedInstanceState);
            OnStart();
            OnResume();
        }

        /// <summary>Host: the activity leaves the foreground.</summary>
        public void Pause() => OnPause();

        /// <summary>Host: the activity comes back to the foreground.</summary>
        public void Resume() => OnResume();

        /// <summary>Host: an activity started for a result has finished.</summary>
        public void DeliverResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnBackPressed() { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Permission[] grantResults) { }

        public void RunOnUiThread(Action action) => action();

        public void RequestPermissions(string[] permissions, int requestCode) => PermissionRequests.Enqueue((permissions, requestCode));

        public void StartActivityForResult(Intent intent, int requestCode) => StartedForResult.Enqueue((intent, requestCode));
    }

    public class Service : Context { }

    public enum NotificationImportance { None = 0, Min = 1, Low = 2, Default = 3, High = 4, Max = 5 }

    public enum NotificationVisibility { Secret = -1, Private = 0, Public = 1 }

    [Flags]
    public enum PendingIntentFlags { UpdateCurrent = 0x8000000, Immutable = 0x4000000 }

    public class PendingIntent : Java.Lang.Object
    {
        PendingIntent(Intent intent, int requestCode) { Intent = intent; RequestCode = requestCode; }
        public Intent Intent { get; }
        public int RequestCode { get; }
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(intent, requestCode);
    }

    public class Notification : Java.Lang.Object
    {
        public string ChannelId { get; set; }
        public int SmallIcon { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
        public bool AutoCancel { get; set; }
        public bool Silent { get; set; }
        public PendingIntent ContentIntent { get; set; }
        public NotificationVisibility Visibility { get; set; }
    }

    public class NotificationChannelGroup : Java.Lang.Object
    {
        public NotificationChannelGroup(string id, string name) { Id = id; Name = name; }
        public string Id { get; }
        public string Name { get; }
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; Name = name; Importance = importance; }
        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
        public string Description { get; set; }
        public NotificationVisibility LockscreenVisibility { get; set; }
        public string Group { get; set; }
        public bool Lights { get; private set; }
        public bool Vibration { get; private set; }
        public long[] VibrationPattern { get; private set; }
        public bool BypassDnd { get; private set; }
        public Android.Net.Uri Sound { get; private set; }
        public Android.Media.AudioAttributes AudioAttributes { get; private set; }

        public void EnableLights(bool lights) => Lights = lights;
        public void EnableVibration(bool vibration) => Vibration = vibration;
        public void SetVibrationPattern(long[] pattern) => VibrationPattern = pattern;
        public void SetBypassDnd(bool bypassDnd) => BypassDnd = bypassDnd;
        public void SetSound(Android.Net.Uri sound, Android.Media.AudioAttributes audioAttributes) { Sound = sound; AudioAttributes = audioAttributes; }
    }

    public class NotificationManager : Java.Lang.Object
    {
        public ConcurrentDictionary<string, NotificationChannelGroup> ChannelGroups { get; } = new ConcurrentDictionary<string, NotificationChannelGroup>();
        public ConcurrentDictionary<string, NotificationChannel> Channels { get; } = new ConcurrentDictionary<string, NotificationChannel>();
        /// <summary>The notifications shown, by id: a later one with the same id replaces the earlier.</summary>
        public ConcurrentDictionary<int, Notification> Notifications { get; } = new ConcurrentDictionary<int, Notification>();

        public void CreateNotificationChannelGroup(NotificationChannelGroup group) => ChannelGroups[group.Id] = group;
        public void CreateNotificationChannel(NotificationChannel channel) => Channels.GetOrAdd(channel.Id, channel);
        public void Notify(int id, Notification notification) => Notifications[id] = notification;
    }
}

namespace Android.OS
{
    public interface IParcelable { }

    public class Bundle : Java.Lang.Object { }

    public enum BuildVersionCodes { O = 26, Tiramisu = 33, UpsideDownCake = 34 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>Host: the Android version of the phone.</summary>
            public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.UpsideDownCake;
        }
    }

    public enum WakeLockFlags { Partial = 1, Full = 26 }

    public class PowerManager : Java.Lang.Object
    {
        public ConcurrentQueue<WakeLock> WakeLocks { get; } = new ConcurrentQueue<WakeLock>();

        public bool AnyHeld => WakeLocks.Any(l => l.IsHeld);

        public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag)
        {
            var wakeLock = new WakeLock(levelAndFlags, tag);
            WakeLocks.Enqueue(wakeLock);
            return wakeLock;
        }

        public class WakeLock : Java.Lang.Object
        {
            internal WakeLock(WakeLockFlags flags, string tag) { Flags = flags; Tag = tag; }
            public WakeLockFlags Flags { get; }
            public string Tag { get; }
            public bool IsHeld { get; private set; }
            public void Acquire() => IsHeld = true;
            public void Release() => IsHeld = false;
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    public static class ResourceIdManager
    {
        // The ids of the app's own resources are final here: no library ids to update.
        public static void UpdateIdValues() { }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            // A 64-bit id of this machine, as Android gives each device.
            static readonly string _androidId = string.Concat(System.Security.Cryptography.SHA256.Create()
                .ComputeHash(System.Text.Encoding.UTF8.GetBytes(Environment.MachineName)).Take(8).Select(b => b.ToString("x2")));

            public static string GetString(Android.Content.ContentResolver resolver, string name) => name == AndroidId ? _androidId : null;
        }
    }

    public static class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        public const string ExtraOutput = "output";
    }
}

namespace Android.Media
{
    public enum AudioContentType { Unknown = 0, Speech = 1, Music = 2, Movie = 3, Sonification = 4 }

    public enum AudioUsageKind { Unknown = 0, Media = 1, Alarm = 4, Notification = 5 }

    [Flags]
    public enum AudioFlags { None = 0, AudibilityEnforced = 1 }

    public class AudioAttributes : Java.Lang.Object
    {
        public AudioContentType ContentType { get; private set; }
        public AudioUsageKind Usage { get; private set; }
        public AudioFlags Flags { get; private set; }

        public class Builder : Java.Lang.Object
        {
            readonly AudioAttributes _attributes = new AudioAttributes();
            public Builder SetContentType(AudioContentType contentType) { _attributes.ContentType = contentType; return this; }
            public Builder SetUsage(AudioUsageKind usage) { _attributes.Usage = usage; return this; }
            public Builder SetFlags(AudioFlags flags) { _attributes.Flags = flags; return this; }
            public AudioAttributes Build() => _attributes;
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        readonly string _uri;
        Uri(string uri) => _uri = uri;
        public static Uri Parse(string uriString) => new Uri(uriString);
        public string Scheme => _uri.IndexOf(':') > 0 ? _uri.Substring(0, _uri.IndexOf(':')).ToLowerInvariant() : null;
        public override string ToString() => _uri;
    }
}

namespace Android.Util
{
    public static class Log
    {
        public static int Debug(string tag, string msg)
        {
            Console.WriteLine($"D/{tag}: {msg}");
            return 0;
        }
    }
}

// Namespaces the app imports without using a type of them.
namespace Android.Graphics { internal static class Namespace { } }
namespace Android.Views { internal static class Namespace { } }
namespace Android.Widget { internal static class Namespace { } }
