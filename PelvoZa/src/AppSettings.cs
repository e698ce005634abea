using System;
using System.Threading.Tasks;

using Newtonsoft.Json;
using Pelvoza;

namespace PelvoZa
{
    public class AppSettings
    {
        public static readonly string BaseUrl = Environment.GetEnvironmentVariable("PELVOZA_BASE_URL") ?? "https://api.fleetdevice.example";
        public static readonly string UrlLogin = BaseUrl + "/Account/Login?taxiDeviceId={0}&version={1}&deviceOS={2}&runningCounter={3}";
        public static readonly string UrlMainPage = BaseUrl + "/Account/MainPage";
        public static readonly string UrlTokenRegister = BaseUrl + "/Account/RegisterFCMToken";
        public static readonly string UrlGetCommand = BaseUrl + "/Device/GetDeviceCommand";
        public static readonly string UrlTrackDeviceLocation = BaseUrl + "/Device/TrackDeviceLocation";
        public static readonly string UrlDeviceNotSupportGeoLocation = BaseUrl + "/Device/DeviceNotSupportGeoLocation";
        public static readonly string UrlDeviceCommandComplete = BaseUrl + "/Device/DeviceCommandComplete";
        public static readonly string UrlDeviceRegister = BaseUrl + "/Account/RegisterDevice";
        public static readonly string UrlDeviceLog = BaseUrl + "/Device/DeviceLog";
        public static readonly string UrlDeviceGetLogParameters = BaseUrl + "/Device/GetDeviceLogParameters";

        public const string AppVersion = "20"; // req
        public const string FcmTokenKey = "FcmToken";              //  req
        public const string AppRunningCounterKey = "RunningCounter";         //  req
        public const string DontAskGPSUnavailableKey = "DontAskGPS";         //  req
        public const string FailedPage = "";             //  req

        public const int WebRequestTimeout = 120000;                     // req  ms 120 SEC
        public const int WebRequestTriesCount = 4;                       // req - кол-во попыток отправить запрос на сервер
        public const int CommandsRequestPeriod = 20 * 1000;               // req  ms
        public const int CommandsRequestMaximumPeriod = 2 * 60 * 1000;    // req  ms 2 MIN

        public static int AppRunningCounter
        {
            get
            {
                lock (_lock)
                {
                    object obj;
                    if (Xamarin.Forms.Application.Current.Properties.TryGetValue(AppRunningCounterKey, out obj))
                    {
                        return (int)obj;
                    }
                }
                return 0;
            }
            set
            {
                lock (_lock)
                {
                    if (!Xamarin.Forms.Application.Current.Properties.ContainsKey(AppRunningCounterKey))
                        Xamarin.Forms.Application.Current.Properties.Add(AppRunningCounterKey, value);
                    else
                        Xamarin.Forms.Application.Current.Properties[AppRunningCounterKey] = value;
                }
            }
        }

        public static bool DontAskGPSUnavailable
        {
            get
            {
                lock (_lock)
                {
                    object obj;
                    if (Xamarin.Forms.Application.Current.Properties.TryGetValue(DontAskGPSUnavailableKey, out obj))
                    {
                        return (bool)obj;
                    }
                }
                return false;
            }
            set
            {
                lock (_lock)
                {
                    if (!Xamarin.Forms.Application.Current.Properties.ContainsKey(DontAskGPSUnavailableKey))
                        Xamarin.Forms.Application.Current.Properties.Add(DontAskGPSUnavailableKey, value);
                    else
                        Xamarin.Forms.Application.Current.Properties[DontAskGPSUnavailableKey] = value;
                }
            }
        }

        public static DeviceLogParameters DeviceLogParameters { get; set; } = new DeviceLogParameters();

        public static async Task RegisterFCMToken(string token)
        {
            lock (_lock)
            {
                object obj;
                if (token == null)
                    if (Xamarin.Forms.Application.Current.Properties.TryGetValue(FcmTokenKey, out obj))
                        token = (string)obj;

                if (token != null && token != "")
                {
                    if (!Xamarin.Forms.Application.Current.Properties.ContainsKey(FcmTokenKey))
                        Xamarin.Forms.Application.Current.Properties.Add(FcmTokenKey, token);
                    else
                        Xamarin.Forms.Application.Current.Properties[FcmTokenKey] = token;
                }
            }

            await WebServices.RegisterFCMToken(token);
            await Xamarin.Forms.Application.Current.SavePropertiesAsync();
        }


        public static bool AppNotSupportBackgroundLocation = false;

        static object _lock = new object();

        public const string AppDeviceIdKey = "ApplicationDeviceId";                    // required - key for unigue device id stored in memory
        public const string WebViewDeviceIdCookieName = "WebViewDeviceId";             // required - cookie name with unigue device id
        public const string WebViewDeviceInfoCookieName = "WebViewDeviceInfo";         // required - cookie name stored with info as json object (SerialNumber)

        static string _CurrentDeviceId = null;
        public static string DeviceId
        {
            get
            {
                lock (_lock)
                {
                    if (_CurrentDeviceId == null)
                    {
                        object deviceId;
                        Xamarin.Forms.Application.Current.Properties.TryGetValue(AppDeviceIdKey, out deviceId);

                        if (deviceId == null)                        
                        {
                            deviceId = Guid.NewGuid().ToString() +"-"+ DateTime.Now.Ticks.ToString() +"-"+ Guid.NewGuid().ToString() + Guid.NewGuid().ToString() + Guid.NewGuid().ToString();

                            if (!Xamarin.Forms.Application.Current.Properties.ContainsKey(AppRunningCounterKey))
                                Xamarin.Forms.Application.Current.Properties.Add(AppDeviceIdKey, deviceId);
                            else
                                Xamarin.Forms.Application.Current.Properties[AppDeviceIdKey] = deviceId;

                            Xamarin.Forms.Application.Current.SavePropertiesAsync().Wait(TimeSpan.FromMilliseconds(2000));
                        }

                        _CurrentDeviceId = (string)deviceId;
                    }
                }

                return _CurrentDeviceId;
            }
        }
    }
}
