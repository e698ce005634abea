using Android.App;
using Android.Content;
using Android.Gms.Common;
using Android.OS;
using Pelvoza.Droid;
using PelvoZa;
using Xunit;

[Collection("App")]
public class LaunchTests(AppFixture app)
{
    [Fact]
    public void LaunchLoadsTheLoginPageAndRegistersTheDevice()
    {
        var login = $"{app.BaseUrl}/Account/Login?taxiDeviceId={app.DeviceId}&version=20&deviceOS=Android&runningCounter=";
        Assert.StartsWith(login, app.Page.LoginURL);
        AppFixture.Until(() => app.Server.Devices.ContainsKey(app.DeviceId) && app.Count("/Device/GetDeviceLogParameters") > 0 && app.Count("/Device/GetDeviceCommand") > 0);
        Assert.Contains(app.Server.Requests, r => r.Path.StartsWith("/Account/Login?taxiDeviceId=" + app.DeviceId));
        Assert.Equal(Android.Provider.Settings.Secure.GetString(app.Activity.ContentResolver, Android.Provider.Settings.Secure.AndroidId), (string)app.Server.Devices[app.DeviceId]["SerialNumber"]);
        Assert.True(Xamarin.Essentials.DeviceDisplay.KeepScreenOn);
    }

    [Fact]
    public void SecondLaunchKeepsTheDeviceIdAndCountsOneMoreRun()
    {
        var (id, runs) = (app.DeviceId, AppSettings.AppRunningCounter);
        app.Relaunch();
        Assert.Equal(id, Xamarin.Forms.Application.Current.Properties[AppSettings.AppDeviceIdKey]);
        Assert.Equal(string.Format(AppSettings.UrlLogin, id, "20", "Android", runs + 1), app.Page.LoginURL);
    }

    [Fact]
    public void PlayServicesGiveThreeChannelsInOneGroup()
    {
        var manager = (NotificationManager)app.Activity.GetSystemService(Context.NotificationService);
        var channels = new[] { "Pelvoza_Notification_Channel", "Pelvoza_Alarm_Channel", "Pelvoza_UrgentlyAlarm_Channel" }.Select(id => manager.Channels[id]).ToList();
        Assert.All(channels, c => Assert.Equal("787_NGRP", c.Group));
        Assert.True(manager.ChannelGroups.ContainsKey("787_NGRP"));
        Assert.Null(channels[0].Sound);
        Assert.Equal("android.resource://com.pelvoza.taxi/" + Resource.Raw.AlarmSiren, channels[1].Sound.ToString());
        Assert.Equal("android.resource://com.pelvoza.taxi/" + Resource.Raw.UrgentlyAlarmSiren, channels[2].Sound.ToString());
    }

    [Fact]
    public void WithoutPlayServicesTheBotAlertShowsUntilTheUserDeclinesIt()
    {
        GoogleApiAvailability.Instance.Availability = ConnectionResult.ServiceMissing;
        try
        {
            var activity = app.Relaunch();
            AppFixture.Until(() => app.Server.DeviceLogs.Any(l => (string)l["Tag"] == "IsPlayServicesAvailable" && (string)l["Message"] == "ResultCode = 1"));
            var alert = activity.Alerts.Single(a => a.Title == "Отсутствуют службы Google Play Services");
            Assert.Equal("Больше не напоминать", alert.Accept);
            alert.SetResult(true);
            AppFixture.Until(() => AppSettings.DontAskGPSUnavailable);
            Assert.Empty(app.Relaunch().Alerts);
        }
        finally
        {
            GoogleApiAvailability.Instance.Availability = ConnectionResult.Success;
        }
    }

    [Fact]
    public void BackButtonGoesBackInTheWebView()
    {
        app.WebView.TapLink(app.BaseUrl + "/Account/MainPage?a=1");
        app.WebView.TapLink(app.BaseUrl + "/Account/MainPage?b=2");
        app.Activity.OnBackPressed();
        Assert.Equal(app.BaseUrl + "/Account/MainPage?a=1", app.WebView.Url);
    }

    [Fact]
    public void ForegroundHoldsAWakeLockAndResumeReloadsTheOrderPage()
    {
        var power = (PowerManager)app.Activity.GetSystemService(Context.PowerService);
        Assert.Contains(app.Activity.PermissionRequests, r => r.RequestCode == 787 && r.Permissions.SequenceEqual(new[] { Android.Manifest.Permission.PostNotifications }));
        Assert.True(power.AnyHeld);
        app.Activity.TaxiWebViewClient.OnPageFinished(app.WebView, "https://taxi.example/order/12");
        app.Activity.Pause();
        Assert.False(power.AnyHeld);
        app.Activity.Resume();
        Assert.True(power.AnyHeld);
        Assert.Contains(app.BaseUrl + "/Account/MainPage?t=", app.WebView.Html);
    }
}
