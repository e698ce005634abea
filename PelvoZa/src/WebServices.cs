/*
 * Static HTTP layer that sends JSON payloads to the endpoints named in AppSettings. One lazily
 * created HttpClient is shared by every call, and cookies handed over from the web view are
 * attached to it as a default Cookie header, so they go with every later request until
 * ClearCookies. PostAsync sends each request, retrying only when an exception is thrown, and the
 * endpoint helpers build a payload, serialize it with ConvertToPostData, post it and, where
 * needed, deserialize the JSON reply.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using PelvoZa;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Pelvoza
{
    /// <summary>
    /// Payload for RegisterFCMToken; DeviceDateTime is filled in UTC.
    /// </summary>
    public class DeviceFCMToken
    {
        public string DeviceId { get; set; }
        public string Token { get; set; }

        public string DeviceOS { get; set; }
        public DateTime DeviceDateTime { get; set; }
    }

    /// <summary>
    /// Payload for DeviceNotSupportGeoLocation.
    /// </summary>
    public class DeviceNotSupportLocationError
    {
        public string DeviceId { get; set; }
        public string ExceptionType { get; set; }
        public string ExceptionMessage { get; set; }
    }

    public class WebServices
    {
        private static HttpClient _httpClient;
        private static string _webViewCookies; //Кукисы, полученные от WebView

		/// <summary>
		/// Created on first access and reused afterwards; the timeout is read only then, so later
		/// changes to WebRequestTimeout do not reach it.
		/// </summary>
		private static HttpClient HttpClient
        {
            get
            {
                if (_httpClient == null)
                {
                    _httpClient = new HttpClient { Timeout = TimeSpan.FromMilliseconds(AppSettings.WebRequestTimeout) };
                }
                return _httpClient;
            }
        }

		public static void ClearCookies()
        {
            // Also nulls the stored string, so HasCookies becomes false.
            HttpClient.DefaultRequestHeaders.Remove("Cookie");
            _webViewCookies = null;
		}

        public static bool HasCookies => _webViewCookies != null;

		/// <summary>
		/// Метод обновляет заголовки _webViewCookies
		/// </summary>
		public static void UpdateCookies(string cookies)
        {
            _webViewCookies = cookies;
            // Add appends to any Cookie values already on the client; only ClearCookies removes
            // them.
            HttpClient.DefaultRequestHeaders.Add("Cookie", _webViewCookies); //Подставляем заголовки
		}

    	public static async Task<HttpResponseMessage> PostAsync(string url, HttpContent httpContent)
        {
	        var retryCount = 0;
	        // Reading the body into bytes once lets each attempt send a fresh ByteArrayContent
	        // with the original content type.
	        var body = await httpContent.ReadAsByteArrayAsync(); // каждая попытка шлёт свою копию: отправленный content освобождается
	        // If WebRequestTriesCount is 0 or less no request is sent and null is returned.
	        while (retryCount < AppSettings.WebRequestTriesCount)
	        {
		        try
		        {
			        var content = new ByteArrayContent(body);
			        content.Headers.ContentType = httpContent.Headers.ContentType;
			        var response = await HttpClient.PostAsync(new Uri(url), content);

			        System.Console.WriteLine($"PostAsync {url} result {response.StatusCode}");
			        if (response.IsSuccessStatusCode)
			        {
				        // A successful response is handed to the caller undisposed; any non-null
				        // result from this method is therefore a success.
				        return response;
			        }
			        else
			        {
				        System.Console.WriteLine($"PostAsync {url} Response Error {response.StatusCode} {response.ReasonPhrase}");
				        response.Dispose();
				        // A non-success status returns null at once, with no further attempt.
				        return null;
			        }
		        }
		        catch (System.Exception e)
		        {
			        System.Console.WriteLine("PostAsync " + url + " Exception " + e.ToString());
			        // Thrown exceptions such as timeouts or a malformed URL are logged and retried
			        // after 100 ms, e.g. with three tries and no network: three attempts, two 100
			        // ms waits after the first two, a third after the last, then null.
			        await Task.Delay(100);
		        }

		        retryCount++;
	        }
            return null;
        }

        public static HttpContent ConvertToPostData(Object obj)
        {
            // Serializes with Json.NET into a UTF-8 "application/json" body.
            return new StringContent(JsonConvert.SerializeObject(obj), Encoding.UTF8, "application/json");
        }



        public static async Task RegisterFCMToken(string fcmToken)
        {
	        var obj = new DeviceFCMToken();
	                
	        obj.DeviceId = AppSettings.DeviceId;
	        obj.Token = fcmToken;
	        obj.DeviceOS = Device.RuntimePlatform;
	        obj.DeviceDateTime = DateTime.UtcNow;

	        // The result is ignored, so a failed registration is only visible in the console log.
	        await WebServices.PostAsync(AppSettings.UrlTokenRegister, WebServices.ConvertToPostData(obj));

        }

        public static async Task RegisterDevice()
        {
            // Posts a newly constructed DeviceWebViewInfo as it comes from its constructor.
            var obj = new DeviceWebViewInfo();

            await WebServices.PostAsync(AppSettings.UrlDeviceRegister,
                    WebServices.ConvertToPostData(obj));

        }

        public static async Task<DeviceLogParameters> GetDeviceLogParameters()
        {
	        var param = new DeviceIdParameter
	        {
		        DeviceId = AppSettings.DeviceId,
		        AppVersion = AppSettings.AppVersion
	        };

            var response = await PostAsync(AppSettings.UrlDeviceGetLogParameters, WebServices.ConvertToPostData(param));

            if (response != null)
            {
	            string responseBody = await response.Content.ReadAsStringAsync();

                Console.WriteLine("GetDeviceLogParameters: "+responseBody);

                if (responseBody != null)
                {
                    // The parsed reply is cached in AppSettings and returned; when no response
                    // arrives, null is returned and the cached value stays unchanged.
                    AppSettings.DeviceLogParameters  = JsonConvert.DeserializeObject<DeviceLogParameters>(responseBody);
                }
                
                return AppSettings.DeviceLogParameters;
            }

            return null;
        }

        public static async Task<DeviceCommand> GetDeviceCommand()
        {
            // Sends the shared GetDeviceCommandParams.Instance; null means either no response or
            // an empty reply body.
            var response = await PostAsync(AppSettings.UrlGetCommand, WebServices.ConvertToPostData(GetDeviceCommandParams.Instance));
            
            if (response != null)
            {
                string responseBody = await response.Content.ReadAsStringAsync();

                Console.WriteLine("GetDeviceCommand: " + responseBody);

                if (responseBody != null)
                {
                    return JsonConvert.DeserializeObject<DeviceCommand>(responseBody);
                }
            }

            return null;
        }

        public static async Task<bool> TrackDeviceLocation(List<DeviceLocation> deviceLocationList)
        {
            // Stamps every entry in the caller's list with the local send time before posting,
            // changing those objects in place.
            deviceLocationList.ForEach(t=>t.SentDateTime = DateTime.Now);
            var response = await PostAsync(AppSettings.UrlTrackDeviceLocation, WebServices.ConvertToPostData(deviceLocationList));
            
            if (response != null)
            {
                Console.WriteLine($"TrackDeviceLocation: {response.StatusCode}");
                // Since PostAsync returns only successful responses, this is true whenever a
                // response arrived.
                return response.IsSuccessStatusCode;
            }

            return false;
        }

        public static async Task<bool> DeviceCommandComplete(DeviceCommandComplete deviceCommandComplete)
        {
            var response = await PostAsync(AppSettings.UrlDeviceCommandComplete, WebServices.ConvertToPostData(deviceCommandComplete));

            if (response != null)
            {
                Console.WriteLine($"DeviceCommandComplete: {response.StatusCode}");
                return response.IsSuccessStatusCode;
            }

            return false;
        }

        public static async Task<bool> DeviceNotSupportGeoLocation(string exceptionType, string exceptionMessage)
        {
			var locationError = new DeviceNotSupportLocationError
			{
				DeviceId = AppSettings.DeviceId,
				ExceptionMessage = exceptionMessage,
				ExceptionType = exceptionType
			};

            var response = await PostAsync(AppSettings.UrlDeviceNotSupportGeoLocation, WebServices.ConvertToPostData(locationError));

            if (response != null)
            {
                Console.WriteLine($"DeviceNotSupportGeoLocation {exceptionType} {exceptionMessage} returns {response.StatusCode}");
            }

            // Returns true whatever happened; the response is only logged.
            return true;
        }

        public static async Task<bool> DeviceLog(string exceptionType, string message, string tag)
        {
			var logMessage = new DeviceLogMessage
			{
				DeviceId = AppSettings.DeviceId,
				Message = message,
				ExceptionType = exceptionType,
				Tag = tag
			};

            var response = await PostAsync(AppSettings.UrlDeviceLog, WebServices.ConvertToPostData(logMessage));
            
			if (response != null)
            {
                Console.WriteLine($"DeviceLog {exceptionType} {message} returns {response.StatusCode}");
            }

            // Like DeviceNotSupportGeoLocation, reports true even when the post failed or nothing
            // came back.
            return true;
        }
	}
}
