// Stand-in for Xamarin.Forms' Android platform: Forms.Init (platform services, system
// resources, the Properties store, renderer registration), the Forms activity (application
// loading, lifecycle, alerts) and the WebView renderer over the Android WebView stand-in.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }

    public static class Forms
    {
        public static Context Context { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            Device.PlatformServices = new AndroidPlatformServices();
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            DependencyService.Register<IDeserializer, PropertiesDeserializer>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
        }

        class AndroidPlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired => false;
            public string RuntimePlatform => Device.Android;
            public OSAppTheme RequestedTheme => OSAppTheme.Light;
            public void BeginInvokeOnMainThread(Action action) => action();
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            public Ticker CreateTicker() => throw new NotSupportedException("No animations without a screen.");
            public string GetHash(string input) => GetMD5Hash(input);
            public string GetMD5Hash(string input) => string.Concat(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;
            public Color GetNamedColor(string name) => Color.Default;
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new System.Net.Http.HttpClient().GetStreamAsync(uri);
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
            public void OpenUriAction(Uri uri) => Context.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(uri.ToString())));
            public void StartTimer(TimeSpan interval, Func<bool> callback) => Task.Run(async () => { do await Task.Delay(interval); while (callback()); });
            public void QuitApplication() { }
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();
        }

        class SystemResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        /// <summary>Keeps Application.Properties in a file of the app's data folder.</summary>
        class PropertiesDeserializer : IDeserializer
        {
            static readonly string _path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "PropertyStore.forms");
            static readonly DataContractSerializer _serializer = new DataContractSerializer(typeof(Dictionary<string, object>));
            static readonly object _lock = new object();

            public Task<IDictionary<string, object>> DeserializePropertiesAsync()
            {
                lock (_lock)
                {
                    if (!File.Exists(_path))
                        return Task.FromResult<IDictionary<string, object>>(null);
                    using (var stream = File.OpenRead(_path))
                        return Task.FromResult((IDictionary<string, object>)_serializer.ReadObject(stream));
                }
            }

            public Task SerializePropertiesAsync(IDictionary<string, object> properties)
            {
                lock (_lock)
                {
                    using (var stream = File.Create(_path))
                        _serializer.WriteObject(stream, new Dictionary<string, object>(properties));
                }
                return Task.CompletedTask;
            }
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement) { OldElement = oldElement; NewElement = newElement; }
        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public class FormsAppCompatActivity : AndroidX.AppCompat.App.AppCompatActivity
    {
        Application _application;
        bool _started, _paused;

        /// <summary>The alerts the app has shown; the host answers one with SetResult.</summary>
        public ConcurrentQueue<AlertArguments> Alerts { get; } = new ConcurrentQueue<AlertArguments>();

        protected void LoadApplication(Application application)
        {
            _application = application;
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, alert) =>
            {
                Console.WriteLine($"Alert: {alert.Title} | {alert.Message} | {alert.Accept} | {alert.Cancel}");
                Alerts.Enqueue(alert);
            });
            Attach(application.MainPage);
        }

        void Attach(Element element)
        {
            if (element is VisualElement visual)
                visual.IsPlatformEnabled = true;
            if (Registrar.Registered.GetHandlerForObject<IRegisterable>(element, this) is WebViewRenderer renderer)
                renderer.SetElement((WebView)element);
            foreach (var child in ((IElementController)element).LogicalChildren)
                Attach(child);
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (_started)
                return;
            _started = true;
            _application?.SendStart();
        }

        protected override void OnPause()
        {
            base.OnPause();
            _paused = true;
            _application?.SendSleep();
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (!_paused)
                return;
            _paused = false;
            _application?.SendResume();
        }

        public override void OnBackPressed()
        {
            if (_application?.MainPage?.SendBackButtonPressed() != true)
                base.OnBackPressed();
        }
    }

    public class WebViewRenderer : IRegisterable, IWebViewDelegate
    {
        const string AssetBaseUrl = "file:///android_asset/";

        public WebViewRenderer(Context context) => Context = context;

        public Context Context { get; }
        public global::Android.Webkit.WebView Control { get; private set; }
        public WebView Element { get; private set; }

        public void SetElement(WebView element)
        {
            var old = Element;
            Element = element;
            Control = new global::Android.Webkit.WebView(Context);
            OnElementChanged(new ElementChangedEventArgs<WebView>(old, element));
            element.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == WebView.SourceProperty.PropertyName)
                    Load();
            };
            element.ReloadRequested += (sender, e) => Control.Reload();
            element.GoBackRequested += (sender, e) => Control.GoBack();
            Load();
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<WebView> e) { }

        void Load() => Element.Source?.Load(this);

        public void LoadHtml(string html, string baseUrl) => Control.LoadDataWithBaseURL(baseUrl ?? AssetBaseUrl, html, "text/html", "UTF-8", null);

        public void LoadUrl(string url) => Control.LoadUrl(url);
    }
}
