// Stand-in for Google Play services and Firebase Cloud Messaging: the availability check, the
// push token, and the messaging service that the host feeds messages and tokens through.
using System.Collections.Generic;
using Android.Content;

namespace Android.Gms.Common
{
    public static class ConnectionResult
    {
        public const int Success = 0;
        public const int ServiceMissing = 1;
        public const int ServiceVersionUpdateRequired = 2;
        public const int ServiceDisabled = 3;
    }

    public class GoogleApiAvailability : Java.Lang.Object
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        /// <summary>Host: what the phone's Play services answer.</summary>
        public int Availability { get; set; } = ConnectionResult.Success;

        public int IsGooglePlayServicesAvailable(Context context) => Availability;

        public string GetErrorString(int errorCode)
        {
            switch (errorCode)
            {
                case ConnectionResult.Success: return "SUCCESS";
                case ConnectionResult.ServiceMissing: return "SERVICE_MISSING";
                case ConnectionResult.ServiceVersionUpdateRequired: return "SERVICE_VERSION_UPDATE_REQUIRED";
                case ConnectionResult.ServiceDisabled: return "SERVICE_DISABLED";
                default: return "UNKNOWN_ERROR_CODE(" + errorCode + ")";
            }
        }
    }
}

namespace Android.Gms.Tasks
{
    public interface IOnCompleteListener
    {
        void OnComplete(Task task);
    }

    /// <summary>A finished task: its listeners are called as they are added. The result of a failed
    /// task throws.</summary>
    public class Task : Java.Lang.Object
    {
        readonly Java.Lang.Object _result;
        readonly System.Exception _failure;

        public Task(Java.Lang.Object result, System.Exception failure) { _result = result; _failure = failure; }

        public Java.Lang.Object Result => _failure == null ? _result : throw new System.InvalidOperationException("The task failed", _failure);

        public Task AddOnCompleteListener(IOnCompleteListener listener)
        {
            listener.OnComplete(this);
            return this;
        }
    }
}

namespace Firebase.Messaging
{
    public class FirebaseMessaging : Java.Lang.Object
    {
        public static FirebaseMessaging Instance { get; } = new FirebaseMessaging();

        /// <summary>Host: the registration token Firebase has for this install.</summary>
        public string Token { get; set; } = System.Guid.NewGuid().ToString("N");

        /// <summary>Host: why Firebase can't give the token, when it can't.</summary>
        public System.Exception TokenFailure { get; set; }

        public Android.Gms.Tasks.Task GetToken() => new Android.Gms.Tasks.Task(Token, TokenFailure);
    }

    public class RemoteMessage : Java.Lang.Object
    {
        public RemoteMessage(string messageId, IDictionary<string, string> data) { MessageId = messageId; Data = data; }
        public string MessageId { get; }
        public IDictionary<string, string> Data { get; }
    }

    public class FirebaseMessagingService : Android.App.Service
    {
        public virtual void OnNewToken(string token) { }
        public virtual void OnMessageReceived(RemoteMessage message) { }
    }
}
