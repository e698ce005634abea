// Stand-in for the AndroidX libraries the app calls: AppCompat's night mode, the compat helpers
// for permissions and notifications, and FileProvider's content URIs.
using Android.App;
using Android.Content;
using Android.Content.PM;

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Activity { }

    public static class AppCompatDelegate
    {
        public const int ModeNightFollowSystem = -1;
        public const int ModeNightNo = 1;

        public static int DefaultNightMode { get; set; } = ModeNightFollowSystem;
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static Permission CheckSelfPermission(Context context, string permission) => context.CheckSelfPermission(permission);
    }

    public static class FileProvider
    {
        /// <summary>A content URI naming the file by its folder and name under the provider's authority.</summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file) =>
            Android.Net.Uri.Parse($"content://{authority}/{file.ParentFile.Name}/{file.Name}");
    }
}

namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) => activity.RequestPermissions(permissions, requestCode);
    }

    public static class NotificationCompat
    {
        public class Builder : Java.Lang.Object
        {
            readonly Notification _notification = new Notification();

            public Builder(Context context, string channelId) => _notification.ChannelId = channelId;

            public Builder SetSmallIcon(int icon) { _notification.SmallIcon = icon; return this; }
            public Builder SetContentTitle(string title) { _notification.Title = title; return this; }
            public Builder SetContentText(string text) { _notification.Text = text; return this; }
            public Builder SetAutoCancel(bool autoCancel) { _notification.AutoCancel = autoCancel; return this; }
            public Builder SetSilent(bool silent) { _notification.Silent = silent; return this; }
            public Builder SetContentIntent(PendingIntent intent) { _notification.ContentIntent = intent; return this; }
            public Notification Build() => _notification;
        }
    }

    public class NotificationManagerCompat : Java.Lang.Object
    {
        readonly NotificationManager _manager;
        NotificationManagerCompat(NotificationManager manager) => _manager = manager;

        public static NotificationManagerCompat From(Context context) =>
            new NotificationManagerCompat((NotificationManager)context.GetSystemService(Context.NotificationService));

        public void Notify(int id, Notification notification) => _manager.Notify(id, notification);
    }
}
