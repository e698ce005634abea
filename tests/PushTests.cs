using Android.App;
using Android.Content;
using Firebase.Messaging;
using Pelvoza.Droid;
using Xunit;
using FormsApplication = Xamarin.Forms.Application;

[Collection("App")]
public class PushTests(AppFixture app)
{
    static NotificationManager Manager => (NotificationManager)Application.Context.GetSystemService(Context.NotificationService);

    static Notification Receive(Dictionary<string, string> data)
    {
        Manager.Notifications.Clear();
        new NotifyService().OnMessageReceived(new RemoteMessage("m1", data));
        return Manager.Notifications.GetValueOrDefault(100);
    }

    [Fact]
    public void DataMessageGivesANotificationThatOpensTheApp()
    {
        var notification = Receive(new() { ["MTitle"] = "Новый заказ", ["MText"] = "Ленина, 1", ["SND"] = "1" });
        Assert.Equal(("Pelvoza_Alarm_Channel", "Новый заказ", "Ленина, 1", true), (notification.ChannelId, notification.Title, notification.Text, notification.AutoCancel));
        Assert.Equal(typeof(MainActivity), notification.ContentIntent.Intent.Component);
        Assert.Equal("Ленина, 1", notification.ContentIntent.Intent.Extras["MText"]);
        Assert.Equal("1", notification.ContentIntent.Intent.Extras["SND"]);
    }

    [Theory]
    [InlineData("0", "Pelvoza_Notification_Channel")]
    [InlineData("2", "Pelvoza_UrgentlyAlarm_Channel")]
    public void SoundPicksTheChannel(string sound, string channel) =>
        Assert.Equal(channel, Receive(new() { ["MTitle"] = "t", ["SND"] = sound }).ChannelId);

    [Fact]
    public void MessageWithoutDataGivesNoNotification() => Assert.Null(Receive(null));

    [Fact]
    public void NewTokenIsStoredRegisteredAndPostedAgainAtTheNextLaunch()
    {
        new NotifyService().OnNewToken("token-1");
        AppFixture.Until(() => app.Server.Tokens.GetValueOrDefault(app.DeviceId) == "token-1");
        Assert.Equal("token-1", FormsApplication.Current.Properties["FcmToken"]);
        var posts = app.Count("/Account/RegisterFCMToken");
        app.Relaunch();
        AppFixture.Until(() => app.Count("/Account/RegisterFCMToken") > posts);
        Assert.Equal("token-1", app.Server.Tokens[app.DeviceId]);
    }

    [Fact]
    public void LaunchWithoutAStoredTokenRegistersFirebasesToken()
    {
        FormsApplication.Current.Properties.Remove("FcmToken");
        FirebaseMessaging.Instance.Token = "firebase-token";
        app.Relaunch();
        AppFixture.Until(() => app.Server.Tokens.GetValueOrDefault(app.DeviceId) == "firebase-token");
        Assert.Equal("firebase-token", FormsApplication.Current.Properties["FcmToken"]);
    }

    [Fact]
    public void FailedTokenFetchIsLoggedByItsListener()
    {
        FormsApplication.Current.Properties.Remove("FcmToken");
        FirebaseMessaging.Instance.TokenFailure = new IOException("SERVICE_NOT_AVAILABLE");
        try
        {
            app.Relaunch();
        }
        finally
        {
            FirebaseMessaging.Instance.TokenFailure = null;
        }
        AppFixture.Until(() => app.Server.DeviceLogs.Any(l => (string)l["Tag"] == "OnCompleteGetToken" && ((string)l["Message"]).Contains("SERVICE_NOT_AVAILABLE")));
    }
}
