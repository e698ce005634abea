/*
 * Steers the app's WebView. Custom link schemes go to other apps, and main-frame navigation stays
 * in the WebView. Load, HTTP and SSL failures are optionally logged through WebServices.DeviceLog
 * and turned into an error page by MainPage. When a page finishes, its URL drives relogin, cookie
 * copying into WebServices and runtime permission checks on MainActivity. Each MainPage call casts
 * the current Xamarin.Forms main page to MainPage, so it must be one when these callbacks run.
 */
using Android;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using System;
using AndroidX.Core.Content;
using Xamarin.Essentials;
using System.Threading.Tasks;
using Android.Provider;
using System.Security.Policy;
using Android.Net.Http;

namespace Pelvoza.Droid
{
    // WebViewClient triggers on page loading start/end/error 
    // and intercepts navigations
    public class TaxiWebViewClient : WebViewClient
    {
        MainActivity _activity;

        public TaxiWebViewClient(MainActivity activity)
        {
            _activity = activity;
            _activity.TaxiWebViewClient = this;
        }

        public override bool ShouldOverrideUrlLoading(Android.Webkit.WebView view, IWebResourceRequest request)
        {
            // The URL is lowercased only for the scheme tests; the intents and LoadUrl use the
            // original request URL.
            string url = request.Url.ToString().ToLower();

            // tel: links open through ActionView. For tg: and whatsapp:, a missing handler app
            // shows an alert and any other failure is sent to the device log without being
            // awaited.
            if (url.StartsWith("tel:"))
            {
                // call number
                var dialIntent = new Intent(Intent.ActionView, request.Url);
                _activity.StartActivity(dialIntent);
            }
            else if (url.StartsWith("tg:"))
            {
                // telegram
                try
                {
                    var dialIntent = new Intent(Intent.ActionView, request.Url);
                    _activity.StartActivity(dialIntent);
                }
                catch (ActivityNotFoundException)
                {
                    Xamarin.Forms.Application.Current?.MainPage?.DisplayAlert("Ошибка", "Не найдено приложение Telegram", "OK");
                }
                catch (System.Exception ex)
                {
                    Task.Run<bool>(async () => 
                    {
                        return await WebServices.DeviceLog(ex.GetType().ToString(), ex.Message, "Open TG");
                    });
                }
            }
            else if (url.StartsWith("whatsapp:"))
            {
                // whatsapp
                try
                {
                    var dialIntent = new Intent(Intent.ActionView, request.Url);
                    _activity.StartActivity(dialIntent);
                }
                catch (ActivityNotFoundException)
                {
                    Xamarin.Forms.Application.Current?.MainPage?.DisplayAlert("Ошибка", "Не найдено приложение WhatsApp", "OK");
                }
                catch (System.Exception ex)
                {
                    Task.Run<bool>(async () =>
                    {
                        return await WebServices.DeviceLog(ex.GetType().ToString(), ex.Message, "Open WHATSAPP");
                    });
                }
            }
            else
            {
                // Subframe requests return false, so the WebView loads them itself. Main-frame
                // requests are loaded explicitly and return true, like the handled schemes, so the
                // WebView does not load the URL a second time.
                if (!request.IsForMainFrame) return false;
                view.LoadUrl(request.Url.ToString());
            }
            return true;
        }

        /// <summary>
        /// For network-level failures, logging happens whenever LogHttpErrors is set. Only a
        /// main-frame error that is not for favicon.ico replaces the page.
        /// </summary>
        public override void OnReceivedError(Android.Webkit.WebView view, IWebResourceRequest request, WebResourceError error)
        {
            if (PelvoZa.AppSettings.DeviceLogParameters.LogHttpErrors)
            {
                Task.Run<bool>(async () =>
                {
                        return await WebServices.DeviceLog(
                            "OnReceivedError",
                            string.Format("ErrorCode: {0}, Description: {1}, Url: {2}",
                                error.ErrorCode, error.Description, request.Url),
                            "WebView");
                });
            }

            // Игнорируем favicon.ico - его ошибки не влияют на работу.
            if (request.Url != null && request.Url.ToString().IndexOf("favicon.ico") > -1) return;
            // Ошибки частей страницы (скрипты, картинки) страницу не заменяют.
            if (!request.IsForMainFrame) return;

            // Не показываем ошибки подключения. 
            // Приложение должно быть доступно в офлайне.
            // Показываем только ошибки сервера! 
            DisplayError(view, error.ErrorCode != ClientError.HostLookup && error.ErrorCode != ClientError.BadUrl && error.ErrorCode != ClientError.RedirectLoop && error.ErrorCode != ClientError.Connect);
        }

        public override void OnReceivedHttpError(Android.Webkit.WebView view, IWebResourceRequest request, WebResourceResponse errorResponse)
        {
            Android.Util.Log.Debug("WebView", $"OnReceivedHttpError {errorResponse.StatusCode} -> {errorResponse.ReasonPhrase} -> {request.Url}");

            if (PelvoZa.AppSettings.DeviceLogParameters.LogHttpErrors)
            {
                Task.Run<bool>(async () =>
                {
                        return await WebServices.DeviceLog(
                            "OnReceivedHttpError",
                            string.Format("StatusCode: {0}, ReasonPhrase: {1}, Url: {2}",
                                errorResponse.StatusCode, errorResponse.ReasonPhrase, request.Url),
                            "WebView");
                    });
            }

            // Ошибки 400, 401 - считаем нормальными. Для навигации. Ошибки частей страницы тоже.
            if (errorResponse.StatusCode == 400 || errorResponse.StatusCode == 401 || !request.IsForMainFrame)
            {
                base.OnReceivedHttpError(view, request, errorResponse);
                return;
            }

            // Показываем только ошибки сервера! 
            DisplayError(view, true);
        }

        /// <summary>
        /// Returns the WebView's cookie string for the base URL, or null when there is no
        /// CookieManager.
        /// </summary>
        private string getCookies()
        {
            Android.Webkit.CookieManager cm = Android.Webkit.CookieManager.Instance;
            if (cm == null) return null;
            return cm.GetCookie(PelvoZa.AppSettings.BaseUrl);
        }

        public override void OnPageFinished(Android.Webkit.WebView view, string url)
        {
            Console.WriteLine("OnPageFinished " + url);
            base.OnPageFinished(view, url);
            // The URL is lowercased so the path checks below ignore case, and MainPage receives
            // this lowercased form.
            url = url.ToLower();

            ((MainPage)Xamarin.Forms.Application.Current.MainPage).SetLastUrlFinished(url);

            // Logout and restart URLs trigger relogin, and because of the else, such a URL never
            // copies cookies. Cookies reach WebServices only on order pages and only while it
            // holds none, so later cookie changes in the WebView are not copied here.
            if (url.IndexOf("/logout") > 0 || url.IndexOf("restartapp") > 0)
            {
                ((MainPage)Xamarin.Forms.Application.Current.MainPage).Relogin();
            }
            else if (url.IndexOf("/custorder") > 0 || url.IndexOf("/driverorder") > 0)
            {
                if (!WebServices.HasCookies)
                    WebServices.UpdateCookies(getCookies());
            }

            // These checks are separate from the chain above, so a driver order page both copies
            // cookies and checks location permission.
            if (url.IndexOf("/register") > 0 || url.IndexOf("/custedit") > 0 || url.IndexOf("/driveredit") > 0)
            {
                _activity.CheckCameraPermission();
            }
            if (url.IndexOf("/driverorder") > 0)
            {
                _activity.CheckLocationPermissions();
            }
        }

        public override void OnReceivedSslError(Android.Webkit.WebView view, SslErrorHandler handler, SslError error)
        {
            Android.Util.Log.Debug("WebView", $"OnReceivedSslError {error.PrimaryError}");

            if (PelvoZa.AppSettings.DeviceLogParameters.LogHttpErrors)
            {
                Task.Run<bool>(async () =>
                {
                        return await WebServices.DeviceLog(
                            "OnReceivedSslError",
                            string.Format("PrimaryError: {0}, Url: {1}",
                                error.PrimaryError, error.Url),
                            "WebView");
                    });
            }

            // SSL failures show the error view with the server flag false, the same as connection
            // failures.
            DisplayError(view, false);
        }

        /// <summary>
        /// view.Url is only written to the console. MainPage receives the flag plus an empty string
        /// as its second argument.
        /// </summary>
        private void DisplayError(Android.Webkit.WebView view, bool serverError)
        {
            Console.WriteLine(view.Url);
            ((MainPage)Xamarin.Forms.Application.Current.MainPage).LoadErrorHTML(serverError, "");
        }
    }
}
