// Stand-in for the taxi server: a small working replacement of the endpoints the app posts to
// and the pages its web view opens, bound to 127.0.0.1, with its state kept in memory per
// device. A dispatcher queues commands and sets log parameters through POST /Dispatcher.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

public class TaxiServer
{
    const string SessionCookie = "TaxiSession";

    public ConcurrentDictionary<string, JsonObject> Devices { get; } = new();
    public ConcurrentDictionary<string, string> Tokens { get; } = new();
    public ConcurrentDictionary<string, JsonObject> LogParameters { get; } = new();
    public ConcurrentDictionary<string, ConcurrentQueue<JsonObject>> Commands { get; } = new();
    public ConcurrentDictionary<string, JsonObject> CompletedCommands { get; } = new();
    public ConcurrentQueue<(string DeviceId, JsonArray Fixes)> Locations { get; } = new();
    public ConcurrentQueue<JsonObject> DeviceLogs { get; } = new();
    public ConcurrentQueue<JsonObject> GeoLocationNotSupported { get; } = new();
    /// <summary>Each request handled: its path and query, the device it names, and the device of its session cookie.</summary>
    public ConcurrentQueue<(string Path, string DeviceId, string SessionDeviceId)> Requests { get; } = new();

    readonly ConcurrentDictionary<string, string> _sessions = new();
    int _lastCommandId;

    public WebApplication Build(int port)
    {
        var builder = WebApplication.CreateBuilder();
        builder.Logging.ClearProviders();
        var app = builder.Build();
        app.Urls.Add($"http://127.0.0.1:{port}");

        app.MapPost("/Account/RegisterDevice", (HttpContext http, JsonObject device) =>
            Keep(http, device, id => Devices[id] = device, $"model={device["Model"]} serial={device["SerialNumber"]}"));
        app.MapPost("/Account/RegisterFCMToken", (HttpContext http, JsonObject token) =>
            Keep(http, token, id => Tokens[id] = (string)token["Token"], $"token={token["Token"]}"));
        app.MapPost("/Device/GetDeviceLogParameters", (HttpContext http, JsonObject param) =>
        {
            var id = (string)param["DeviceId"];
            var parameters = LogParameters.GetValueOrDefault(id) ?? new JsonObject { ["LogHttpErrors"] = false, ["LogExceptions"] = false };
            Log(http, id, parameters.ToJsonString());
            return Results.Json(parameters);
        });
        app.MapPost("/Device/GetDeviceCommand", (HttpContext http, JsonObject param) =>
        {
            var id = (string)param["DeviceId"];
            JsonObject command = null;
            Commands.GetValueOrDefault(id)?.TryDequeue(out command);
            Log(http, id, command == null ? "no command" : $"handed {command["CommandId"]} {command["DeviceCommandType"]}");
            return command == null ? Results.Content("null", "application/json") : Results.Json(command);
        });
        app.MapPost("/Device/DeviceCommandComplete", (HttpContext http, JsonObject complete) =>
        {
            var commandId = (string)complete["CommandId"];
            if (commandId == null)
                return Results.BadRequest();
            CompletedCommands[commandId] = complete;
            Log(http, null, $"completed {commandId} received {complete["UtcReceiveDate"]} done {complete["UtcCompleteDate"]}");
            return Results.Ok();
        });
        app.MapPost("/Device/TrackDeviceLocation", (HttpContext http, JsonArray fixes) =>
        {
            Locations.Enqueue((Session(http), fixes));
            Log(http, null, $"kept {fixes.Count} fixes: " + string.Join(" ", fixes.Select(f => $"{f["Latitude"]},{f["Longitude"]}")));
            return Results.Ok();
        });
        app.MapPost("/Device/DeviceNotSupportGeoLocation", (HttpContext http, JsonObject error) =>
            Keep(http, error, id => GeoLocationNotSupported.Enqueue(error), $"{error["ExceptionType"]} {error["ExceptionMessage"]}"));
        app.MapPost("/Device/DeviceLog", (HttpContext http, JsonObject log) =>
            Keep(http, log, id => DeviceLogs.Enqueue(log), $"{log["Tag"]} {log["ExceptionType"]} {log["Message"]}"));

        app.MapGet("/Account/Login", (HttpContext http, string taxiDeviceId, string version, string deviceOS, int runningCounter) =>
        {
            var session = Guid.NewGuid().ToString("N");
            _sessions[session] = taxiDeviceId;
            http.Response.Cookies.Append(SessionCookie, session, new CookieOptions { Path = "/", HttpOnly = true });
            Log(http, taxiDeviceId, $"login version={version} os={deviceOS} runningCounter={runningCounter}");
            return Page("Вход", $"Устройство {taxiDeviceId}");
        });
        app.MapGet("/Account/MainPage", (HttpContext http) =>
        {
            Log(http, Session(http), "main page");
            return Page("Главная", "Заказы");
        });

        app.MapPost("/Dispatcher", (HttpContext http, JsonObject order) =>
        {
            var id = (string)order["DeviceId"];
            if (id == null)
                return Results.BadRequest();
            if (order["LogParameters"] is JsonObject parameters)
                LogParameters[id] = (JsonObject)parameters.DeepClone();
            string commandId = null;
            if (order["DeviceCommandType"] != null)
            {
                commandId = Interlocked.Increment(ref _lastCommandId).ToString();
                var data = order["CommandData"];
                Commands.GetOrAdd(id, _ => new()).Enqueue(new JsonObject
                {
                    ["CommandId"] = commandId,
                    ["DeviceCommandType"] = order["DeviceCommandType"].DeepClone(),
                    ["CommandData"] = data is JsonValue ? data.DeepClone() : data?.ToJsonString(),
                    ["CheckTimeout"] = (int?)order["CheckTimeout"] ?? 0,
                });
            }
            Log(http, id, $"queued {commandId ?? "-"} {order["DeviceCommandType"]} log parameters {LogParameters.GetValueOrDefault(id)?.ToJsonString()}");
            return Results.Json(new JsonObject { ["CommandId"] = commandId });
        });
        return app;
    }

    IResult Keep(HttpContext http, JsonObject body, Action<string> keep, string what)
    {
        var id = (string)body["DeviceId"];
        if (id == null)
            return Results.BadRequest();
        keep(id);
        Log(http, id, what);
        return Results.Ok();
    }

    string Session(HttpContext http) =>
        http.Request.Cookies.TryGetValue(SessionCookie, out var session) ? _sessions.GetValueOrDefault(session) : null;

    void Log(HttpContext http, string deviceId, string what)
    {
        var session = Session(http);
        Requests.Enqueue((http.Request.Path + http.Request.QueryString, deviceId, session));
        Console.WriteLine($"{DateTime.Now:HH:mm:ss} {http.Request.Path} device={deviceId ?? session ?? "?"} session={session ?? "-"} {what}");
    }

    static IResult Page(string title, string body) =>
        Results.Content($"<!DOCTYPE html><html><head><meta charset=\"utf-8\" /><title>{title}</title></head><body><p>{body}</p></body></html>", "text/html; charset=utf-8");
}
