using Pelvoza;
using Xunit;

[Collection("App")]
public class BuildTests
{
    [Fact]
    public void TaxiWebViewActionRunsUntilCleanup()
    {
        var view = new TaxiWebView();
        var got = new List<string>();
        view.InvokeAction("before");
        view.RegisterAction(got.Add);
        view.InvokeAction("one");
        view.InvokeAction(null);
        view.Cleanup();
        view.InvokeAction("after");
        Assert.Equal(new[] { "one" }, got);
    }

    [Fact]
    public void ErrorPageTellsTheErrorAndRetriesTheGivenUrl()
    {
        var server = TaxiWebView.ErrorHTMLPage("http://host/Account/Login?x=1", true);
        Assert.Contains("Произошла ошибка при обработке запроса на сервере", server);
        Assert.Contains("window.open('http://host/Account/Login?x=1', '_self')", server);
        Assert.DoesNotContain("@error", server);
        Assert.Contains("проблемы с интернет-подключением", TaxiWebView.ErrorHTMLPage("u", false));
        Assert.Contains("Сведения об ошибке:<br/>boom", TaxiWebView.ErrorHTMLPage("u", true, "boom"));
    }
}
