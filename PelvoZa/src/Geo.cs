using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Pelvoza;

namespace PelvoZa
{
    public class DeviceLocation
    {
        public DateTime DeviceDateTime { get; set; }
        public DateTime SentDateTime { get; set; }
        public double? Accuracy { get; set; }
        public double? Altitude { get; set; }
        public AltitudeReferenceSystem AltitudeReferenceSystem { get; set; }
        public double? Course { get; set; }
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }
        public double? Speed { get; set; }
        public DateTimeOffset? GPSTimestamp { get; set; }
        public double? VerticalAccuracy { get; set; }
        public DeviceLocation()
        {

        }

        public DeviceLocation(Location location)
        {
            DeviceDateTime = DateTime.UtcNow;
            Accuracy = location.Accuracy;
            Altitude = location.Altitude;
            AltitudeReferenceSystem = location.AltitudeReferenceSystem;
            Course = location.Course;
            Latitude = location.Latitude;
            Longitude = location.Longitude;
            Speed = location.Speed;
            GPSTimestamp = location.Timestamp;
            VerticalAccuracy = location.VerticalAccuracy;
        }
    }

    public class Geo
    {
        static System.Threading.CancellationTokenSource _cts;

        public static void StopTracking()
        {
            if (_cts != null)
                _cts.Cancel();
        }

        static bool _disabled;

        public static List<Location> Locations { get; set; }

        static public bool Disabled { get => _disabled; }

        public static async Task<DeviceLocation> GetCurrentLocation(int timeOut)
        {
            try
            {
                _disabled = false;

                _cts = new System.Threading.CancellationTokenSource();
                var request = new GeolocationRequest(GeolocationAccuracy.Best, TimeSpan.FromMilliseconds(timeOut));
                var location = await Geolocation.GetLocationAsync(request, _cts.Token);

                if (location != null)
                {
                    System.Console.WriteLine($"Latitude: {location.Latitude}, Longitude: {location.Longitude}, Altitude: {location.Altitude}");
                    return new DeviceLocation(location);
                }
            }
            catch (FeatureNotSupportedException fnsEx)
            {
                _disabled = true;
                await WebServices.DeviceNotSupportGeoLocation(fnsEx.GetType().ToString(), fnsEx.Message);
                // Handle not supported on device exception
            }
            catch (FeatureNotEnabledException fneEx)
            {
                _disabled = true;
                await WebServices.DeviceNotSupportGeoLocation(fneEx.GetType().ToString(), fneEx.Message);
                // Handle not enabled on device exception
            }
            catch (PermissionException pEx)
            {
                _disabled = true;
                await WebServices.DeviceNotSupportGeoLocation(pEx.GetType().ToString(), pEx.Message);
                // Handle permission exception
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("GetCurrentLocation Exception " + ex.Message);
            }

            return null;
        }
    }
}
