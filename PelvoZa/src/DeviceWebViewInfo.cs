/*
 * Gathers device details into one shared object and serializes it to JSON, either plain or
 * percent-escaped for use as a cookie value. The details come from Xamarin.Essentials DeviceInfo,
 * the app settings and a serial-number service supplied per platform. They are read once, in the
 * constructor, when Instance is first accessed.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace PelvoZa
{
    public class DeviceWebViewInfo
    {
        private static DeviceWebViewInfo _Instance;
        public static DeviceWebViewInfo Instance {
            get 
            {
                // Created on first access, and every later call returns that same object.
                if (_Instance == null) 
                {
                    _Instance = new DeviceWebViewInfo();
                }

                return _Instance;
            }
        }

        public DeviceWebViewInfo()
        {
            this.Model = DeviceInfo.Model;
            this.Manufacturer = DeviceInfo.Manufacturer;
            this.Name = DeviceInfo.Name;
            this.VersionString = DeviceInfo.VersionString;
            this.Platform = DeviceInfo.Platform.ToString();
            this.DeviceId = AppSettings.DeviceId;
            // DependencyService resolves the platform's registered IDeviceSerialNumber
            // implementation.
            this.SerialNumber = DependencyService.Get<IDeviceSerialNumber>().Get();
        }

        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string VersionString { get; set; }
        public string Name { get; set; }
        public string Platform { get; set; }
        public string DeviceId { get; set; }
        public string SerialNumber { get; set; }

        public static string ToJson() {
            // Serializes the seven public properties of the shared instance, creating it first if
            // needed.
            return Newtonsoft.Json.JsonConvert.SerializeObject(Instance);
        }
        public static string ToCookie()
        {
            // Percent-encodes characters such as braces, quotes and commas, so a JSON '{' becomes
            // %7B in the cookie text.
            return Uri.EscapeDataString(Newtonsoft.Json.JsonConvert.SerializeObject(Instance));
        }
    }
}
