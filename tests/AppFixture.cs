using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using Pelvoza;
using Pelvoza.Droid;
using Xunit;

[CollectionDefinition("App")]
public class AppCollection : ICollectionFixture<AppFixture> { }

/// <summary>The server stand-in on a free port and the app launched once against it, with a fresh data folder.</summary>
public class AppFixture : IDisposable
{
    readonly Microsoft.AspNetCore.Builder.WebApplication _host;
    readonly HttpClient _dispatcher = new();

    public AppFixture()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("pelvoza").FullName);
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        BaseUrl = $"http://127.0.0.1:{port}";
        Environment.SetEnvironmentVariable("PELVOZA_BASE_URL", BaseUrl);
        _host = Server.Build(port);
        _host.StartAsync().Wait();
        new MainActivity().Launch();
    }

    public TaxiServer Server { get; } = new();
    public string BaseUrl { get; }
    public string DeviceId => PelvoZa.AppSettings.DeviceId;
    public MainActivity Activity => (MainActivity)MainActivity.Instance;
    public MainPage Page => (MainPage)Xamarin.Forms.Application.Current.MainPage;
    public Android.Webkit.WebView WebView => Activity.TaxiWebViewRenderer.Control;

    /// <summary>Leaves the running activity and launches a new one, as a second start of the app.</summary>
    public MainActivity Relaunch()
    {
        Activity.Pause();
        var activity = new MainActivity();
        activity.Launch();
        return activity;
    }

    /// <summary>What a dispatcher posts to the server: a command for the app, or its log parameters.</summary>
    public string Dispatch(object order)
    {
        var response = _dispatcher.PostAsync(BaseUrl + "/Dispatcher", new StringContent(JsonSerializer.Serialize(order), Encoding.UTF8, "application/json")).Result;
        return JsonDocument.Parse(response.EnsureSuccessStatusCode().Content.ReadAsStringAsync().Result).RootElement.GetProperty("CommandId").GetString();
    }

    public string Queue(string type, object data = null) => Dispatch(new { DeviceId, DeviceCommandType = type, CommandData = data, CheckTimeout = 0 });

    /// <summary>The command loop asks every 20 s while the queue is empty.</summary>
    public void Completed(params string[] commandIds) => Until(() => commandIds.All(Server.CompletedCommands.ContainsKey), 90);

    public int Count(string path) => Server.Requests.Count(r => r.Path.StartsWith(path));

    public static void Until(Func<bool> condition, int seconds = 10)
    {
        var end = DateTime.Now.AddSeconds(seconds);
        while (!condition())
        {
            if (DateTime.Now > end)
                throw new TimeoutException("condition not met in " + seconds + " s");
            Thread.Sleep(50);
        }
    }

    public void Dispose() => _host.StopAsync().Wait();
}
