/*
 * Receives Firebase Cloud Messaging events. A new registration token goes to the shared app
 * settings on a background task, and each incoming message's data payload becomes a local
 * notification that opens MainActivity. OnCompleteGetToken listens on a Google Play services task
 * and sends a non-null result through the same RegisterFCMToken path. Its failures go to the
 * device log service. AndroidDeviceSerialNumber is exposed to Xamarin.Forms DependencyService and
 * returns the device's Android ID.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using AndroidX.Core.App;
using Firebase.Messaging;

using System.Threading.Tasks;
using Android.Gms.Tasks;
using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(Pelvoza.Droid.AndroidDeviceSerialNumber))]

namespace Pelvoza.Droid
{
    /// <summary>
    /// Exported = false keeps other apps from starting the service directly, and the two intent
    /// filters register it for Firebase message and token events.
    /// </summary>
    [Service(Exported = false)]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class NotifyService : FirebaseMessagingService
    {
        internal static readonly string TAG = "Pelvoza_NotifyService";

        public override void OnNewToken(string newToken)
        {
            base.OnNewToken(newToken);
            Log.Debug(TAG, "OnNewToken Token:" + newToken);
            RegisterFCMToken(newToken);
        }

        // It is static so that OnCompleteGetToken can reuse it. The registration runs on the
        // thread pool and is not awaited, so the caller returns at once and learns nothing of the
        // outcome.
        public static void RegisterFCMToken(string newToken)
        {
            Log.Debug(TAG, "RegisterFCMToken Token:" + newToken);
            System.Threading.Tasks.Task.Run(async () =>
            {
                await PelvoZa.AppSettings.RegisterFCMToken(newToken);
            });
        }

        public override void OnMessageReceived(RemoteMessage remoteMessage)
        {
            Log.Debug(TAG, "OnMessageReceived: " + remoteMessage.MessageId);
            base.OnMessageReceived(remoteMessage);
            SendNotification(remoteMessage.Data);
        }

        // Every data pair is copied onto the launch intent as an extra. MText, MTitle and SND also
        // set the text, the title and the channel. A missing key leaves an empty title or text and
        // leaves SND at 0.
        void SendNotification(IDictionary<string, string> data)
        {
            if (data == null)
            {
                return;
            }

            var intent = new Intent(this, typeof(MainActivity));
            string mtitle = "";
            string mtext = "";
            var SND = 0;

            intent.AddFlags(ActivityFlags.ClearTop);
 
            foreach (var key in data.Keys)
            {
                var value = data[key];
                intent.PutExtra(key, value);

                switch(key) 
                {
                    case "MText":
                        mtext = value;
                        break;
                    case "MTitle":
                        mtitle = value;
                        break;
                    case "SND":
                        // If the value is not an integer, TryParse sets SND to 0, which selects
                        // the default channel.
                        int.TryParse(value, out SND);
                        break;
                }
            }
            // Because NOTIFICATION_ID is the request code and UpdateCurrent is set, each new
            // message's extras overwrite the earlier pending intent. Newer Android versions
            // require an explicit mutability flag such as Immutable.
            var pendingIntent = PendingIntent.GetActivity(this, MainActivity.NOTIFICATION_ID, intent, PendingIntentFlags.Immutable | PendingIntentFlags.UpdateCurrent);
            // The channel comes from SND: 2 picks the urgent alarm channel, 1 picks the alarm
            // channel, and any other value, such as 0 or 3, picks the default channel.
            var notificationBuilder = new NotificationCompat.Builder(this, (SND == 2 ? MainActivity.CHANNEL_ID_URGENTLY_ALARM : (SND == 1 ? MainActivity.CHANNEL_ID_ALARM : MainActivity.CHANNEL_ID)))
                                      .SetSmallIcon(Resource.Mipmap.icon)
                                      .SetContentTitle(mtitle)
                                      .SetContentText(mtext)
                                      .SetAutoCancel(true)
                                      .SetSilent(false)
                                      .SetContentIntent(pendingIntent);

            var notification = notificationBuilder.Build();
            var notificationManager = NotificationManagerCompat.From(this);
            notification.Visibility = NotificationVisibility.Public;

            // The fixed id replaces a notification still shown from an earlier message instead of
            // adding a second one.
            notificationManager.Notify(MainActivity.NOTIFICATION_ID, notification);

            Log.Debug(TAG, "notificationManager.Notify succeed");

        }

    }


    public class OnCompleteGetToken : Java.Lang.Object, IOnCompleteListener
    {
        /// <summary>
        /// Reading task.Result on a failed task throws, so a failed token fetch ends in the catch
        /// block. That block sends it to the device log without awaiting and also writes it to
        /// logcat.
        /// </summary>
        public void OnComplete(Android.Gms.Tasks.Task task)
        {
            try
            {
                Log.Debug(NotifyService.TAG, "OnCompleteGetToken called " + task.Result?.ToString());
                var newToken = task.Result;
                if (newToken != null) 
                {
                    NotifyService.RegisterFCMToken(newToken.ToString());
                }
           } 
           catch (Exception ex)
            {
                System.Threading.Tasks.Task.Run(async () =>
                {
                    return await WebServices.DeviceLog(ex.GetType().ToString(), ex.ToString(), "OnCompleteGetToken");
                });
                Log.Debug(NotifyService.TAG, "OnCompleteGetToken EXCEPTION " + ex.ToString());
            }
        }
    }


    /// <summary>
    /// The assembly attribute above the namespace registers this class for DependencyService. Get
    /// returns the Settings.Secure Android ID.
    /// </summary>
    public class AndroidDeviceSerialNumber : PelvoZa.IDeviceSerialNumber
    {
        public string Get()
        {
            return Android.Provider.Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
        }
    }
}
