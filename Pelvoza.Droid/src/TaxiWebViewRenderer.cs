/*
 * Registers TaxiWebViewRenderer as the Android renderer for TaxiWebView. When a new element is
 * attached, the renderer stores itself on MainActivity and installs the app's own chrome and view
 * clients built with that activity. It also enables JavaScript while keeping pages in a single
 * window.
 */
using Android.Content;
using Java.Interop;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Pelvoza.TaxiWebView), typeof(Pelvoza.Droid.TaxiWebViewRenderer))]

namespace Pelvoza.Droid
{
    public class TaxiWebViewRenderer : WebViewRenderer
    {
        private Context _context;

        public TaxiWebViewRenderer(Context context) : base(context)
        {
            _context = context;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            base.OnElementChanged(e);

            // Setup runs only when an element is attached, not when one is detached.
            if (e.NewElement != null)
            {
                ((MainActivity)MainActivity.Instance).TaxiWebViewRenderer = this;
                Control.SetWebChromeClient(new TaxiWebChromeClient((MainActivity)MainActivity.Instance));
                Control.SetWebViewClient(new TaxiWebViewClient((MainActivity)MainActivity.Instance));
                Control.Settings.SetSupportMultipleWindows(false);
                Control.Settings.JavaScriptEnabled = true;
                Control.Settings.JavaScriptCanOpenWindowsAutomatically = true;
            }
        }
    }
}
