/*
 * Hosts the Xamarin.Forms app as the launcher activity and supplies the Android-side services it
 * needs. OnCreate stores the activity in the static Instance, initialises Essentials and Forms,
 * and loads App. Only when Google Play services report success does it create the notification
 * channels and possibly request a push token. Permissions are requested from OnStart and from the
 * two Check methods, and their results are forwarded to Essentials. OnActivityResult answers a
 * pending InputFileCallback, using PhotoUri when the result has no data, and clears both; a full
 * wake lock is held from each OnResume to the next OnPause.
 */
using System;
using System.Threading.Tasks;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Media;
using Android.OS;
using Android.Runtime;
using AndroidX.AppCompat.App;
using Firebase.Messaging;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using static Android.Provider.Settings;


namespace Pelvoza.Droid
{
    /// <summary>
    /// Because the activity handles rotation, size and UI-mode changes itself, it is not recreated
    /// on them, and the web view it hosts stays alive.
    /// </summary>
    [Activity(Label = "787", Icon = "@mipmap/icon", Theme = "@style/MainTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize)]
    public class MainActivity : FormsAppCompatActivity
    {
        public TaxiWebViewClient TaxiWebViewClient { get; set; }
        public TaxiWebChromeClient TaxiWebChromeClient { get; set; }
        public TaxiWebViewRenderer TaxiWebViewRenderer { get; set; }
        /// <summary>
        /// Pending web file-chooser callback; OnActivityResult answers it once and then clears it.
        /// </summary>
        public Android.Webkit.IValueCallback InputFileCallback { get; set; }
        /// <summary>
        /// Uri of a camera photo; OnActivityResult uses it when the returned intent carries no data
        /// string.
        /// </summary>
        public Android.Net.Uri PhotoUri { get; set; }
        /// <summary>
        /// OnActivityResult treats results with this request code as file-chooser results and
        /// passes any other code to the base class.
        /// </summary>
        public static int IMAGE_CHOOSER_ACTIVITY_CODE = 1;
        /// <summary>
        /// Channel IDs are fixed keys: once a channel exists on a device, Android keeps the user's
        /// settings and ignores later changes to its importance or sound, so changing a channel
        /// needs a new ID.
        /// </summary>
        internal static readonly string CHANNEL_ID = "Pelvoza_Notification_Channel";
        internal static readonly string CHANNEL_ID_ALARM = "Pelvoza_Alarm_Channel";
        internal static readonly string CHANNEL_ID_URGENTLY_ALARM = "Pelvoza_UrgentlyAlarm_Channel";
        internal static readonly string CHANNEL_GROUP_ID = "787_NGRP";
        internal static readonly string CHANNEL_GROUP_ID_ALARM = "787_NGRPA";
        internal static readonly int NOTIFICATION_ID = 100;
        internal static readonly string TAG = "Pelvoza_Activity";
        private static DateTime lastReloadTime = DateTime.Now;
        /// <summary>
        /// Assigned in OnCreate so the renderer can cast it to MainActivity; it always refers to
        /// the most recently created activity.
        /// </summary>
        public static Android.Content.Context Instance { get; set; }
        /// <summary>
        /// Created in OnResume and released in OnPause; null until the first resume.
        /// </summary>
        PowerManager.WakeLock wakeLock;

        /// <summary>
        /// These counters cap each permission prompt, so calls after the second return at once even
        /// if the permission is still missing.
        /// </summary>
        int askCameraPermissionCount = 0;
        int askLocationPermissionCount = 0;

        public void CheckCameraPermission()
        {
            askCameraPermissionCount++;
            // For example, the first call makes the count 1 and the second makes it 2, and both
            // may prompt; the third makes it 3 and returns without checking.
            if (askCameraPermissionCount > 2)
            {
                return;
            }
            // Only the camera is checked, but the whole set is requested together under code 787,
            // the same code that OnStart uses.
            if (AndroidX.Core.Content.ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.Camera) != Android.Content.PM.Permission.Granted)
            {
                AndroidX.Core.App.ActivityCompat.RequestPermissions(this, new[] { Android.Manifest.Permission.Camera, Android.Manifest.Permission.ReadExternalStorage,
                    Android.Manifest.Permission.WriteExternalStorage, Android.Manifest.Permission.AccessMediaLocation, Android.Manifest.Permission.PostNotifications }, 787);
            }
        }
        public void CheckLocationPermissions()
        {
            askLocationPermissionCount++;
            if (askLocationPermissionCount > 2)
            {
                return;
            }
            if (AndroidX.Core.Content.ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.AccessFineLocation) != Android.Content.PM.Permission.Granted)
            {
                // Request code 788 keeps location answers apart from 787 ones;
                // OnRequestPermissionsResult passes both to Essentials.
                AndroidX.Core.App.ActivityCompat.RequestPermissions(this, new[] { Android.Manifest.Permission.AccessFineLocation }, 788);
            }
        }
        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Instance is set before LoadApplication so that renderers built while the app loads
            // can find this activity.
            Instance = this;
            base.OnCreate(savedInstanceState);
            // Essentials and Forms are both initialised before LoadApplication, which builds the
            // App on top of them.
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            Xamarin.Forms.Forms.Init(this, savedInstanceState);
            // Forces the light theme regardless of the system dark-mode setting.
            AppCompatDelegate.DefaultNightMode = AppCompatDelegate.ModeNightNo;
            LoadApplication(new App());
            // Without Play services, both channel creation and the token restore are skipped, and
            // IsPlayServicesAvailable may show its alert instead.
            if (IsPlayServicesAvailable())
            {
                CreateNotificationChannels();
                RestoreFcmTokenOnStart();
            }
        }
        /// <summary>
        /// Asks Firebase for a token only when none is stored under FcmTokenKey and
        /// AppRunningCounter is above 1, so the first run never asks. The token arrives later
        /// through OnCompleteGetToken, and any exception is logged instead of stopping startup.
        /// </summary>
        private void RestoreFcmTokenOnStart()
        {
            try
            {
                Xamarin.Forms.Application.Current.Properties.TryGetValue(PelvoZa.AppSettings.FcmTokenKey, out object fcmToken);
                if (fcmToken == null)
                {
                    if (PelvoZa.AppSettings.AppRunningCounter > 1)
                    {
                        if (FirebaseMessaging.Instance != null)
                        {
                            var tokenTask = FirebaseMessaging.Instance.GetToken();
                            if (tokenTask != null)
                            {
                                tokenTask.AddOnCompleteListener(new OnCompleteGetToken());
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The log call runs through Task.Run so it does not block the UI thread.
                Task.Run(() => WebServices.DeviceLog(e.GetType().ToString(), e.Message ?? "", "RestoreFcmTokenOnStart"));
            }
        }
        protected override void OnStart()
        {
            base.OnStart();
            // The runtime notification permission exists only from API 33 (Tiramisu), so older
            // versions need no request.
            if (Build.VERSION.SdkInt < BuildVersionCodes.Tiramisu) return;
            if (CheckSelfPermission(Manifest.Permission.PostNotifications) != Permission.Granted)
            {
                RequestPermissions(new[] { Manifest.Permission.PostNotifications }, 787);
            }
        }
        protected override void OnPause()
        {
            // Skips the release when no lock has been created yet.
            if (!(wakeLock is null))
            {
                wakeLock.Release();
            }

            base.OnPause();
        }

        protected override void OnResume()
        {
            System.Console.WriteLine("Android OnResume");
            base.OnResume();
            PowerManager pm = (PowerManager)GetSystemService(Context.PowerService);
            // A full wake lock keeps the screen and CPU on while the activity is in the
            // foreground; a new lock is made on each resume and released on the matching pause.
            wakeLock = pm.NewWakeLock(WakeLockFlags.Full, "787 Lock");
            wakeLock.Acquire();
        }

        /// <summary>
        /// Returns true only when Play services report Success. Otherwise it logs the result code
        /// and, unless the user chose not to be reminded, shows an alert without awaiting it, then
        /// returns false at once.
        /// </summary>
        public bool IsPlayServicesAvailable()
        {
            try
            {
                int resultCode = Android.Gms.Common.GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);
                if (resultCode == Android.Gms.Common.ConnectionResult.Success)
                    return true;

                Task.Run(() => WebServices.DeviceLog("", string.Format("ResultCode = {0}", resultCode), "IsPlayServicesAvailable"));
                if (PelvoZa.AppSettings.DontAskGPSUnavailable)
                {
                    return false;
                }

                string errorString = Android.Gms.Common.GoogleApiAvailability.Instance?.GetErrorString(resultCode) ?? "";

                // DisplayAlert yields true for the first button (do not remind again) and false
                // for OK, and that choice is stored in DontAskGPSUnavailable when the alert
                // closes.
                Xamarin.Forms.Application.Current?.MainPage?.DisplayAlert("Отсутствуют службы Google Play Services",
                    "Для получения уведомлений о статусе заказа\nподключите наш Telegram бот @Pelvoza_Bot.\n" +
                        "В главном  меню приложения или по ссылке:\n" +
                        "https://t.me/Pelvoza_Bot",
                    "Больше не напоминать", "ОК").ContinueWith(result =>
                {
                    PelvoZa.AppSettings.DontAskGPSUnavailable = result.Result;
                });
            }
            catch (Exception e)
            {
                Task.Run(() => WebServices.DeviceLog(e.GetType().ToString(), e.Message ?? "", "IsPlayServicesAvailable"));
            }

            return false;
        }



        /// <summary>
        /// Builds one channel group holding three maximum-importance channels that show on the lock
        /// screen, light up, vibrate and bypass Do Not Disturb; the two order-alarm channels also
        /// get their own bundled sound.
        /// </summary>
        void CreateNotificationChannels()
        {
            try
            {
                // Channels exist only from API 26 (O), so on older versions the call is logged and
                // nothing is created.
                if (Build.VERSION.SdkInt < BuildVersionCodes.O)
                {
                    Task.Run(() => WebServices.DeviceLog("", string.Format("Build version is small {0}", Build.VERSION.SdkInt), "CreateNotificationChannels"));
                    return;
                }

                var manager = (NotificationManager)GetSystemService(Context.NotificationService);
                var channelgroup = new NotificationChannelGroup(CHANNEL_GROUP_ID, "Уведомления 787");
                manager.CreateNotificationChannelGroup(channelgroup);

                var channel = new NotificationChannel(CHANNEL_ID,
                                                      "Действия по заказу",
                                                      NotificationImportance.Max)
                {
                    Description = "Действия по заказу",
                    LockscreenVisibility = NotificationVisibility.Public,
                    Group = CHANNEL_GROUP_ID
                };
                channel.EnableLights(true);
                channel.EnableVibration(true);
                // The pattern alternates off and on times in milliseconds, starting with off: wait
                // 100, vibrate 200, wait 300, vibrate 400, and so on.
                channel.SetVibrationPattern(new long[] { 100, 200, 300, 400, 500, 400, 300, 200, 400 });
                channel.SetBypassDnd(true);
                manager.CreateNotificationChannel(channel);


                var channelalarm = new NotificationChannel(CHANNEL_ID_ALARM,
                                                      "Новый заказ",
                                                      NotificationImportance.Max)
                {
                    Description = "Новый заказ",
                    LockscreenVisibility = NotificationVisibility.Public,
                    Group = CHANNEL_GROUP_ID
                };
                channelalarm.EnableLights(true);
                channelalarm.EnableVibration(true);
                channelalarm.SetVibrationPattern(new long[] { 100, 200, 300, 400, 500, 400, 300, 200, 400 });
                channelalarm.SetBypassDnd(true);
                // Both alarm channels share these attributes; AudibilityEnforced asks the system
                // to make the sound audible.
                AudioAttributes audioAttributes = new AudioAttributes.Builder()
                             .SetContentType(AudioContentType.Music)
                             .SetUsage(AudioUsageKind.Notification)
                             .SetFlags(AudioFlags.AudibilityEnforced)
                             .Build();
                Android.Net.Uri soundUri = Android.Net.Uri.Parse(string.Format("{0}://{1}/{2}", "android.resource", Android.App.Application.Context.PackageName, Resource.Raw.AlarmSiren));
                channelalarm.SetSound(soundUri, audioAttributes);
                manager.CreateNotificationChannel(channelalarm);

                var channelUrgentlyAlarm = new NotificationChannel(CHANNEL_ID_URGENTLY_ALARM,
                                                      "Срочно принять заказ",
                                                      NotificationImportance.Max)
                {
                    Description = "Срочно принять заказ",
                    LockscreenVisibility = NotificationVisibility.Public,
                    Group = CHANNEL_GROUP_ID
                };
                channelUrgentlyAlarm.EnableLights(true);
                channelUrgentlyAlarm.EnableVibration(true);
                channelUrgentlyAlarm.SetVibrationPattern(new long[] { 100, 200, 300, 400, 500, 400, 300, 200, 400 });
                channelUrgentlyAlarm.SetBypassDnd(true);
                // Uses the same scheme with the UrgentlyAlarmSiren resource, so urgent orders get
                // a different sound.
                Android.Net.Uri urgentlySoundUri = Android.Net.Uri.Parse(string.Format("{0}://{1}/{2}", "android.resource", Android.App.Application.Context.PackageName, Resource.Raw.UrgentlyAlarmSiren));
                channelUrgentlyAlarm.SetSound(urgentlySoundUri, audioAttributes);
                manager.CreateNotificationChannel(channelUrgentlyAlarm);
            }
            catch (Exception e)
            {
                Task.Run(() => WebServices.DeviceLog(e.GetType().ToString(), e.Message ?? "", "CreateNotificationChannels"));
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // Essentials has to see the result so its pending permission requests can complete;
            // the base call runs after it.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
        /// <summary>
        /// Handles the file-chooser result and answers the pending callback once on every path.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            if (requestCode == IMAGE_CHOOSER_ACTIVITY_CODE)
            {
                if (InputFileCallback == null)
                {
                    return;
                }
                // A cancelled result, or success with neither a returned intent nor a camera uri,
                // answers null, which tells the web view that no file was chosen.
                if (resultCode != Result.Ok || (data == null && PhotoUri == null))
                {
                    InputFileCallback.OnReceiveValue(null);
                }
                else
                {
                    // A returned uri wins, and gallery picks are parsed by ParseResult. For
                    // example, a camera capture with data null and PhotoUri set falls to the else
                    // branch and returns only PhotoUri.
                    if (PhotoUri == null || (data != null && data.DataString != null && data.DataString != ""))
                    {
                        InputFileCallback.OnReceiveValue(Android.Webkit.WebChromeClient.FileChooserParams.ParseResult((int)resultCode, data));
                    }
                    else
                    {
                        InputFileCallback.OnReceiveValue(new Android.Net.Uri[] { PhotoUri });
                    }
                }
                // Clearing both stops a later, unrelated result from reusing a stale callback or
                // photo.
                PhotoUri = null;
                InputFileCallback = null;
                return;
            }
            base.OnActivityResult(requestCode, resultCode, data);
        }
    }
}
