using Android.App;
using Android.Content;
using Android.OS;
using Android.Webkit;
using Pelvoza;
using Xunit;
using FileChooserParams = Android.Webkit.WebChromeClient.FileChooserParams;
using Uri = Android.Net.Uri;

[Collection("App")]
public class WebViewTests(AppFixture app)
{
    const string ServerText = "Произошла ошибка при обработке запроса на сервере";
    const string InternetText = "проблемы с интернет-подключением";

    class Page : Java.Lang.Object, IValueCallback
    {
        public List<Java.Lang.Object> Answers { get; } = new();
        public void OnReceiveValue(Java.Lang.Object value) => Answers.Add(value);
        public object Single => ((Java.Lang.Object[])Answers.Single()?.Value)?.Single();
    }

    [Fact]
    public void LinksOpenTheirAppOrLoadInTheWebView()
    {
        app.WebView.TapLink("tel:+70001112233");
        Context.InstalledAppSchemes.Add("whatsapp");
        try
        {
            app.WebView.TapLink("whatsapp://send?phone=70001112233");
        }
        finally
        {
            Context.InstalledAppSchemes.Remove("whatsapp");
        }
        Assert.Equal(new[] { "tel:+70001112233", "whatsapp://send?phone=70001112233" }, app.Activity.StartedIntents.TakeLast(2).Select(i => i.DataString));
        app.WebView.TapLink(app.BaseUrl + "/Account/MainPage");
        Assert.Equal(app.BaseUrl + "/Account/MainPage", app.WebView.Url);
    }

    [Fact]
    public void MissingTelegramOrWhatsAppIsTold()
    {
        app.WebView.TapLink("tg://resolve?domain=Pelvoza_Bot");
        app.WebView.TapLink("whatsapp://send?phone=1");
        Assert.Contains(app.Activity.Alerts, a => a.Message == "Не найдено приложение Telegram");
        Assert.Contains(app.Activity.Alerts, a => a.Message == "Не найдено приложение WhatsApp");
    }

    [Fact]
    public async Task OrderPageHandsTheSessionCookieToTheApi()
    {
        WebServices.ClearCookies();
        app.WebView.LoadUrl(app.Page.LoginURL);
        app.Activity.TaxiWebViewClient.OnPageFinished(app.WebView, app.BaseUrl + "/Driver/DriverOrder");
        await WebServices.GetDeviceLogParameters();
        Assert.Equal(app.DeviceId, app.Server.Requests.Last(r => r.Path == "/Device/GetDeviceLogParameters").SessionDeviceId);
    }

    [Fact]
    public void LogoutPageRelogins()
    {
        var logins = app.Count("/Account/Login?");
        app.Activity.TaxiWebViewClient.OnPageFinished(app.WebView, app.BaseUrl + "/Account/Logout");
        Assert.False(WebServices.HasCookies);
        Assert.Equal(logins + 1, app.Count("/Account/Login?"));
        Assert.Equal(app.Page.LoginURL, app.WebView.Url);
    }

    [Fact]
    public void PermissionsAreAskedAtMostTwicePerActivity()
    {
        for (var i = 0; i < 3; i++)
        {
            app.Activity.TaxiWebViewClient.OnPageFinished(app.WebView, app.BaseUrl + "/Driver/DriverOrder");
            app.Activity.TaxiWebViewClient.OnPageFinished(app.WebView, app.BaseUrl + "/Customer/CustEdit");
        }
        Assert.Equal(2, app.Activity.PermissionRequests.Count(r => r.RequestCode == 788));
        Assert.Equal(2, app.Activity.PermissionRequests.Count(r => r.Permissions.Contains(Android.Manifest.Permission.Camera)));
    }

    [Fact]
    public void LoadErrorsShowTheErrorPageThatRetriesTheLogin()
    {
        app.WebView.TapLink(app.BaseUrl + "/NoSuchPage");
        Assert.Contains(ServerText, app.WebView.Html);
        Assert.Contains($"window.open('{app.Page.LoginURL}', '_self')", app.WebView.Html);

        app.WebView.TapLink("http://127.0.0.1:1/");
        Assert.Contains(InternetText, app.WebView.Html);

        app.Activity.TaxiWebViewClient.OnReceivedSslError(app.WebView, new SslErrorHandler(), new Android.Net.Http.SslError(3, app.BaseUrl));
        Assert.Contains(InternetText, app.WebView.Html);
    }

    [Fact]
    public void FailedPartsOfAPageLeaveThePageShown()
    {
        app.WebView.TapLink(app.BaseUrl + "/Account/MainPage");
        var page = app.WebView.Html;
        app.WebView.LoadResource(app.BaseUrl + "/scripts/missing.js");
        Assert.Equal(page, app.WebView.Html);
        app.WebView.LoadResource("http://127.0.0.1:1/logo.png");
        Assert.Equal(page, app.WebView.Html);
    }

    [Fact]
    public void BadRequestAndFaviconErrorsAreLeftAlone()
    {
        app.WebView.TapLink(app.BaseUrl + "/Account/Login");
        Assert.DoesNotContain("window.open(", app.WebView.Html);
        app.WebView.TapLink("http://127.0.0.1:1/favicon.ico");
        Assert.Null(app.WebView.Html);
    }

    [Fact]
    public async Task HttpErrorsAreLoggedWhenTheServerAsks()
    {
        app.Dispatch(new { app.DeviceId, LogParameters = new { LogHttpErrors = true, LogExceptions = false } });
        await WebServices.GetDeviceLogParameters();
        try
        {
            app.WebView.TapLink(app.BaseUrl + "/NoSuchPage");
            AppFixture.Until(() => app.Server.DeviceLogs.Any(l => (string)l["ExceptionType"] == "OnReceivedHttpError" && ((string)l["Message"]).StartsWith("StatusCode: 404")));
        }
        finally
        {
            app.Dispatch(new { app.DeviceId, LogParameters = new { LogHttpErrors = false, LogExceptions = false } });
            await WebServices.GetDeviceLogParameters();
        }
    }

    [Fact]
    public void FileChooserAnswersThePageWithTheFileThePhotoOrNull()
    {
        var picked = new Page();
        Assert.True(app.WebView.ShowFileChooser(picked, new FileChooserParams("image/*", false)));
        Assert.Equal((Intent.ActionGetContent, 1), app.Activity.StartedForResult.Select(s => (s.Intent.Action, s.RequestCode)).Last());
        app.Activity.DeliverResult(1, Result.Ok, new Intent { Data = Uri.Parse("content://media/7") });
        Assert.Equal("content://media/7", picked.Single.ToString());

        var photographed = new Page();
        app.WebView.ShowFileChooser(photographed, new FileChooserParams("image/*", true));
        var chooser = app.Activity.StartedForResult.Last().Intent;
        var capture = (Intent)((IParcelable[])chooser.Extras[Intent.ExtraInitialIntents]).Single();
        var photo = (Uri)capture.Extras[Android.Provider.MediaStore.ExtraOutput];
        Assert.StartsWith("content://com.pelvoza.taxi.fileprovider/", photo.ToString());
        app.Activity.DeliverResult(1, Result.Ok, null);
        Assert.Same(photo, photographed.Single);

        var cancelled = new Page();
        app.WebView.ShowFileChooser(cancelled, new FileChooserParams("*/*", false));
        app.Activity.DeliverResult(1, Result.Canceled, null);
        Assert.Null(cancelled.Answers.Single());
    }

    [Fact]
    public void SecondChooserAnswersThePendingOneWithNull()
    {
        var first = new Page();
        app.WebView.ShowFileChooser(first, new FileChooserParams("*/*", false));
        Assert.False(app.WebView.ShowFileChooser(new Page(), new FileChooserParams("*/*", false)));
        Assert.Null(first.Answers.Single());
        Assert.Null(app.Activity.InputFileCallback);
    }

    [Fact]
    public void CameraAndMicrophoneAreGrantedToTheTaxiSiteAlone()
    {
        var request = new PermissionRequest(Uri.Parse(app.BaseUrl + "/"), PermissionRequest.ResourceVideoCapture, PermissionRequest.ResourceAudioCapture);
        app.WebView.RequestPermission(request);
        Assert.Equal(request.GetResources(), request.Granted);

        var other = new PermissionRequest(Uri.Parse("https://other.example/"), PermissionRequest.ResourceVideoCapture);
        app.WebView.RequestPermission(other);
        Assert.True(other.Denied);
        Assert.Null(other.Granted);
    }
}
