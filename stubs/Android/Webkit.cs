// Stand-in for Android's WebView: pages fetched over HTTP with the cookie manager's cookies,
// html kept as loaded, a history, and the client callbacks a real WebView makes. The host plays
// the page (link taps, loads of its parts, file inputs, permission requests) through the
// members it marks.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;

namespace Android.Net.Http
{
    public class SslError : Java.Lang.Object
    {
        public const int SslUntrusted = 3;
        public SslError(int primaryError, string url) { PrimaryError = primaryError; Url = url; }
        public int PrimaryError { get; }
        public string Url { get; }
    }
}

namespace Android.Webkit
{
    using Android.Content;

    public enum ClientError { Unknown = -1, HostLookup = -2, Connect = -6, Timeout = -8, RedirectLoop = -9, BadUrl = -12 }

    public interface IWebResourceRequest
    {
        Android.Net.Uri Url { get; }
        bool IsForMainFrame { get; }
    }

    public interface IValueCallback
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    public class WebResourceError : Java.Lang.Object
    {
        public WebResourceError(ClientError errorCode, string description) { ErrorCode = errorCode; Description = description; }
        public ClientError ErrorCode { get; }
        public string Description { get; }
    }

    public class WebResourceResponse : Java.Lang.Object
    {
        public WebResourceResponse(int statusCode, string reasonPhrase) { StatusCode = statusCode; ReasonPhrase = reasonPhrase; }
        public int StatusCode { get; }
        public string ReasonPhrase { get; }
    }

    public class SslErrorHandler : Java.Lang.Object { }

    public class PermissionRequest : Java.Lang.Object
    {
        public const string ResourceAudioCapture = "android.webkit.resource.AUDIO_CAPTURE";
        public const string ResourceVideoCapture = "android.webkit.resource.VIDEO_CAPTURE";

        readonly string[] _resources;
        public PermissionRequest(Android.Net.Uri origin, params string[] resources) { Origin = origin; _resources = resources; }
        public Android.Net.Uri Origin { get; }
        public string[] Granted { get; private set; }
        public bool Denied { get; private set; }
        public string[] GetResources() => _resources;
        public void Grant(string[] resources) => Granted = resources;
        public void Deny() => Denied = true;
    }

    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }
        public bool JavaScriptCanOpenWindowsAutomatically { get; set; }
        public bool SupportMultipleWindows { get; private set; }
        public void SetSupportMultipleWindows(bool support) => SupportMultipleWindows = support;
    }

    public class CookieManager : Java.Lang.Object
    {
        public static CookieManager Instance { get; } = new CookieManager();

        public CookieContainer Cookies { get; } = new CookieContainer();

        public string GetCookie(string url)
        {
            var header = Cookies.GetCookieHeader(new System.Uri(url));
            return header == "" ? null : header;
        }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request) => false;
        public virtual void OnPageFinished(WebView view, string url) { }
        public virtual void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error) { }
        public virtual void OnReceivedHttpError(WebView view, IWebResourceRequest request, WebResourceResponse errorResponse) { }
        public virtual void OnReceivedSslError(WebView view, SslErrorHandler handler, Android.Net.Http.SslError error) { }
    }

    public class WebChromeClient : Java.Lang.Object
    {
        public virtual void OnPermissionRequest(PermissionRequest request) { }
        public virtual bool OnShowFileChooser(WebView webView, IValueCallback filePathCallback, FileChooserParams fileChooserParams) => false;

        public class FileChooserParams : Java.Lang.Object
        {
            public FileChooserParams(string acceptType, bool capture) { AcceptType = acceptType; IsCaptureEnabled = capture; }
            public string AcceptType { get; }
            public bool IsCaptureEnabled { get; }

            public Intent CreateIntent() => new Intent(Intent.ActionGetContent).AddCategory(Intent.CategoryOpenable).SetType(AcceptType);

            public static Android.Net.Uri[] ParseResult(int resultCode, Intent data) =>
                resultCode != (int)Android.App.Result.Ok || data?.Data == null ? null : new[] { data.Data };
        }
    }

    public class WebView : Java.Lang.Object
    {
        static readonly HttpClient _http = new HttpClient(new HttpClientHandler { CookieContainer = CookieManager.Instance.Cookies });

        readonly object _lock = new object();
        readonly Stack<string> _history = new Stack<string>();
        WebViewClient _client = new WebViewClient();
        WebChromeClient _chromeClient = new WebChromeClient();

        public WebView(Context context) => Context = context;

        public Context Context { get; }
        public WebSettings Settings { get; } = new WebSettings();
        public string Url { get; private set; }
        /// <summary>The html of the page shown, as fetched or as loaded.</summary>
        public string Html { get; private set; }

        public void SetWebViewClient(WebViewClient client) => _client = client;
        public void SetWebChromeClient(WebChromeClient client) => _chromeClient = client;

        public bool CanGoBack() => _history.Count > 1;

        public void GoBack()
        {
            lock (_lock)
            {
                if (!CanGoBack())
                    return;
                _history.Pop();
                Fetch(_history.Peek());
            }
        }

        public void Reload()
        {
            lock (_lock)
                if (Url != null)
                    Fetch(Url);
        }

        public void LoadUrl(string url)
        {
            lock (_lock)
            {
                _history.Push(url);
                Fetch(url);
            }
        }

        public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl)
        {
            lock (_lock)
            {
                Url = baseUrl;
                Html = data;
                _client.OnPageFinished(this, Url);
            }
        }

        void Fetch(string url)
        {
            Url = url;
            Html = null;
            Get(new Request(url, true));
            _client.OnPageFinished(this, Url);
        }

        /// <summary>Host: the page loads one of its parts (a script, an image) from url.</summary>
        public void LoadResource(string url)
        {
            lock (_lock)
                Get(new Request(url, false));
        }

        void Get(Request request)
        {
            var url = request.Url.ToString();
            if (url.StartsWith("http:", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https:", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    using (var response = _http.GetAsync(url).GetAwaiter().GetResult())
                    {
                        if (request.IsForMainFrame)
                        {
                            Url = response.RequestMessage.RequestUri.ToString();
                            Html = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                        }
                        if ((int)response.StatusCode >= 400)
                            _client.OnReceivedHttpError(this, request, new WebResourceResponse((int)response.StatusCode, response.ReasonPhrase));
                    }
                }
                catch (HttpRequestException e) when (e.InnerException is System.Security.Authentication.AuthenticationException)
                {
                    _client.OnReceivedSslError(this, new SslErrorHandler(), new Android.Net.Http.SslError(Android.Net.Http.SslError.SslUntrusted, url));
                }
                catch (Exception e)
                {
                    _client.OnReceivedError(this, request, new WebResourceError(ErrorOf(e), e.Message));
                }
            }
        }

        static ClientError ErrorOf(Exception e)
        {
            var socket = e.InnerException as SocketException;
            if (socket?.SocketErrorCode == SocketError.HostNotFound || socket?.SocketErrorCode == SocketError.TryAgain || socket?.SocketErrorCode == SocketError.NoData)
                return ClientError.HostLookup;
            if (socket != null)
                return ClientError.Connect;
            if (e is UriFormatException || e is InvalidOperationException)
                return ClientError.BadUrl;
            return e is System.Threading.Tasks.TaskCanceledException ? ClientError.Timeout : ClientError.Unknown;
        }

        /// <summary>Host: the user taps a link to url on the page.</summary>
        public void TapLink(string url)
        {
            if (!_client.ShouldOverrideUrlLoading(this, new Request(url, true)))
                LoadUrl(url);
        }

        /// <summary>Host: the page's file input opens; the answer comes to callback.</summary>
        public bool ShowFileChooser(IValueCallback callback, WebChromeClient.FileChooserParams fileChooserParams) =>
            _chromeClient.OnShowFileChooser(this, callback, fileChooserParams);

        /// <summary>Host: the page asks for the camera or the microphone.</summary>
        public void RequestPermission(PermissionRequest request) => _chromeClient.OnPermissionRequest(request);

        class Request : IWebResourceRequest
        {
            public Request(string url, bool forMainFrame) { Url = Android.Net.Uri.Parse(url); IsForMainFrame = forMainFrame; }
            public Android.Net.Uri Url { get; }
            public bool IsForMainFrame { get; }
        }
    }
}
