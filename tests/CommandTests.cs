using Pelvoza;
using PelvoZa;
using Xamarin.Essentials;
using Xunit;

[Collection("App")]
public class CommandTests(AppFixture app)
{
    static readonly object Tracking = new { RequestLocationInterval = 100, SendLocationInterval = 300, SendMaximumLocationPacket = 2 };

    double[] SentLatitudes() => app.Server.Locations.SelectMany(l => l.Fixes).Select(f => (double)f["Latitude"]).ToArray();

    [Fact]
    public void ReloginRedirectAndNotifyAreCarriedOutAndCompleted()
    {
        var logins = app.Count("/Account/Login?");
        app.Completed(
            app.Queue("Relogin"),
            app.Queue("Redirect", new { RedirectAction = "" }),
            app.Queue("Redirect", new { RedirectAction = "a&b c/d\\e%f?g:hij" }),
            app.Queue("ShowNotify", new { Title = "Заказ", Notify = "Машина ждёт" }));
        Assert.Equal(logins + 2, app.Count("/Account/Login?"));
        Assert.Equal(app.Page.LoginURL + "&SmartRedirectAction=abcde", app.WebView.Url);
        AppFixture.Until(() => app.Activity.Alerts.Any(a => a.Title == "Заказ" && a.Message == "Машина ждёт" && a.Cancel == "OK"));
    }

    [Fact]
    public void ReloadAfterAnOrderPageShowsTheMainPage()
    {
        app.Activity.TaxiWebViewClient.OnPageFinished(app.WebView, "https://taxi.example/order/7");
        app.Completed(app.Queue("Reload"));
        Assert.Contains(app.BaseUrl + "/Account/MainPage?t=", app.WebView.Html);
    }

    [Fact]
    public void TrackingSendsEveryFixOnceInPacketsUntilStopped()
    {
        var sent = app.Server.Locations.Count;
        var fed = new[] { 51.0, 52, 53, 54, 55 };
        foreach (var latitude in fed)
            Geolocation.Feed(new Location(latitude, 30));
        app.Completed(app.Queue("LocationTracking", Tracking));
        AppFixture.Until(() => fed.All(SentLatitudes().Contains));
        Assert.All(app.Server.Locations.Skip(sent), l => Assert.InRange(l.Fixes.Count, 1, 2));
        Assert.Equal(fed, SentLatitudes().Where(fed.Contains));
        app.Completed(app.Queue("StopLocationTracking"));
    }

    [Fact]
    public void GpsOffIsReportedAndEndsTracking()
    {
        Geolocation.Enabled = false;
        try
        {
            app.Completed(app.Queue("LocationTracking", Tracking));
            AppFixture.Until(() => app.Server.GeoLocationNotSupported.Any(e => ((string)e["ExceptionType"]).EndsWith(nameof(FeatureNotEnabledException))));
        }
        finally
        {
            Geolocation.Enabled = true;
        }
    }

    [Fact]
    public void FixesTheServerRefusedAreBackedUpAndSentOnceAfterARestart()
    {
        var refused = new RequestQueue<DeviceLocation>("Refused", 10, 50, 2, "Refused.Backup", 100) { OnRequestList = _ => false };
        refused.Send(new DeviceLocation { Latitude = 71 });
        refused.Send(new DeviceLocation { Latitude = 72 });
        refused.Start();
        Thread.Sleep(300);
        refused.Stop();

        var restarted = new RequestQueue<DeviceLocation>("Refused", 10, 50, 2, "Refused.Backup", 100) { OnRequestList = l => WebServices.TrackDeviceLocation(l).Result };
        restarted.Restore();
        restarted.Start();
        AppFixture.Until(() => SentLatitudes().Contains(71) && SentLatitudes().Contains(72));
        restarted.Stop();

        var again = new RequestQueue<DeviceLocation>("Refused", 10, 50, 2, "Refused.Backup", 100) { OnRequestList = l => WebServices.TrackDeviceLocation(l).Result };
        again.Restore();
        again.Start();
        Thread.Sleep(300);
        again.Stop();
        Assert.Single(SentLatitudes(), 71.0);
    }
}
