/*
 * Opens a web view on a login URL built from device id, app version, platform and a run counter,
 * and lets other code steer that view afterwards. The constructor loads the URL, starts FCM token
 * registration and the log-parameter fetch in the background without waiting, keeps the screen on
 * and starts the commands queue. Reload, ReloadMainPage, Relogin and Redirect queue their view
 * changes on the main thread. _lastUrlFinished is set by SetLastUrlFinished, read by
 * ReloadMainPage and cleared by Relogin.
 */
using System;
using System.Threading.Tasks;
using PelvoZa;
using Xamarin.Essentials;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;

namespace Pelvoza
{
	public partial class MainPage : ContentPage
	{
		/// <summary>
		/// Built once in the constructor and reused by Relogin, Redirect and LoadErrorHTML as the
		/// page to go back to.
		/// </summary>
		public string LoginURL { get; set; }
			
		/// <summary>
		/// Empty string means no https URL has been recorded yet.
		/// </summary>
		private string _lastUrlFinished ="";

		public MainPage()
		{
			InitializeComponent();
			Console.WriteLine("MainPage started...");

			// Incremented before formatting, so a counter of 4 puts 5 into the URL; the four
			// arguments fill positions 0 to 3 in the order shown.
			AppSettings.AppRunningCounter++;
			LoginURL = string.Format(AppSettings.UrlLogin, 
                AppSettings.DeviceId, 
                AppSettings.AppVersion, 
				Device.RuntimePlatform, 
                AppSettings.AppRunningCounter);
			
			Console.WriteLine("Url to login "+LoginURL);
			hybridWebView.Source= LoginURL;
			
			// The token is posted only when it is stored, non-null and non-empty; Task.Run keeps
			// the post from holding up the constructor.
			if (Application.Current.Properties.TryGetValue(AppSettings.FcmTokenKey, out object fcmToken))
			{
				if (fcmToken != null && fcmToken.ToString() != string.Empty)
				{
					Task.Run(() => { return WebServices.RegisterFCMToken(fcmToken.ToString()); });
				}
			}
			Task.Run(() => { return WebServices.GetDeviceLogParameters(); });

			DeviceDisplay.KeepScreenOn = true;
			AppBackgroundTasks.StartCommandsQueue();
		}

		public void Reload()
		{
			MainThread.BeginInvokeOnMainThread(() =>
			{
				Console.WriteLine("View reloaded...");
				hybridWebView.Reload();
			});
		}

		public void SetLastUrlFinished(string url)
		{
			if (url.IndexOf("https", StringComparison.Ordinal) > -1)
			{
				_lastUrlFinished = url;
			}
		}

		public void ReloadMainPage()
		{
			if (_lastUrlFinished != "")
			{
				Console.WriteLine("ReloadMainPage called..." + _lastUrlFinished);

				// Requires "/order/" after the first character, since a match at index 0 fails the
				// > 0 test; the tick count makes each generated page differ.
				if (_lastUrlFinished.IndexOf("/order/", StringComparison.Ordinal)>0)
				{
					MainThread.BeginInvokeOnMainThread(() =>
					{
						var html = string.Format(TaxiWebView.GetLocalHTML("MainPageHTML.txt"),
							AppSettings.BaseUrl,
							DateTime.Now.Ticks);

						hybridWebView.LoadHTML(html);
						Console.WriteLine("ReloadMainPage started..");
					});
				}
			}
			
		}

		public void Relogin()
		{
			
            // Cleared first so ReloadMainPage does nothing until a new https URL is recorded after
            // login.
            _lastUrlFinished = "";

			Console.WriteLine("View relogin...");
	
			WebServices.ClearCookies();		
			Task.Run(() => { AppBackgroundTasks.StopTracking(); });
			
			MainThread.BeginInvokeOnMainThread(() =>
			{
			    hybridWebView.Source = LoginURL;
			});
            
		}

        public void Redirect(string redirectAction)
        {
            Console.WriteLine("View redirect...");

            if (redirectAction == null || redirectAction.Length == 0)
            {
                return;
            }

            // Strips &, space, slashes, %, ? and : and keeps at most five characters, so
            // "ab/c?de:fgh" becomes "abcdefgh" and then "abcde".
            redirectAction = redirectAction
                .Replace("&","")
                .Replace(" ", "")
                .Replace("/", "")
                .Replace("\\", "")
                .Replace("%", "")
                .Replace("?", "")
                .Replace(":", "");
            redirectAction = redirectAction.Substring(0, Math.Min(5, redirectAction.Length));

            MainThread.BeginInvokeOnMainThread(() =>
            {
                // The redirect page is shown first, then replaced by the login URL carrying the
                // cleaned action, both in one main-thread callback.
                hybridWebView.LoadHTML(TaxiWebView.GetLocalHTML("RedirectHTML.txt"));
                Console.WriteLine("MainPage redirect..." + LoginURL +"&SmartRedirectAction="+ redirectAction);
                hybridWebView.Source = LoginURL + "&SmartRedirectAction=" + redirectAction;
            });
        }

        public void LoadErrorHTML(bool serverError, string customError ="")
        {
            hybridWebView.LoadHTML(TaxiWebView.ErrorHTMLPage(LoginURL, serverError , customError));
        }

        protected override bool OnBackButtonPressed()
		{
			// Returning true consumes the back button, so it moves back in the web view history
			// instead of leaving the page.
			hybridWebView.GoBack();
			return true;
		}

        protected override void OnAppearing()
        {
            Console.WriteLine("OnAppearing");
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            Console.WriteLine("OnAppearing");
            base.OnDisappearing();
        }
    }
}
