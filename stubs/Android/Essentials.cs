// Stand-in for Xamarin.Essentials' device APIs: device facts from this machine, a GPS fed by
// the host, the main thread run in place.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        // The stand-in's device APIs need no activity.
        public static void Init(Android.App.Activity activity, Android.OS.Bundle bundle) { }

        // No permission request of Essentials is ever pending here.
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }
    }

    public static class MainThread
    {
        public static void BeginInvokeOnMainThread(Action action) => action();
    }

    public static class DeviceDisplay
    {
        public static bool KeepScreenOn { get; set; }
    }

    public readonly struct DevicePlatform
    {
        readonly string _name;
        DevicePlatform(string name) => _name = name;
        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public override string ToString() => _name;
    }

    public static class DeviceInfo
    {
        static string Dmi(string name)
        {
            var path = "/sys/class/dmi/id/" + name;
            return File.Exists(path) ? File.ReadAllText(path).Trim() : "unknown";
        }

        public static string Model => Dmi("product_name");
        public static string Manufacturer => Dmi("sys_vendor");
        public static string Name => Environment.MachineName;
        public static string VersionString => Environment.OSVersion.Version.ToString();
        public static DevicePlatform Platform => DevicePlatform.Android;
    }

    public enum AltitudeReferenceSystem { Unspecified, Terrain, Ellipsoid, Geoid, Surface }

    public enum GeolocationAccuracy { Default, Lowest, Low, Medium, High, Best }

    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
            Timestamp = DateTimeOffset.UtcNow;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double? Altitude { get; set; }
        public double? Accuracy { get; set; }
        public double? VerticalAccuracy { get; set; }
        public double? Speed { get; set; }
        public double? Course { get; set; }
        public DateTimeOffset Timestamp { get; set; }
        public AltitudeReferenceSystem AltitudeReferenceSystem { get; set; }
    }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout)
        {
            DesiredAccuracy = accuracy;
            Timeout = timeout;
        }

        public GeolocationAccuracy DesiredAccuracy { get; }
        public TimeSpan Timeout { get; }
    }

    public static class Geolocation
    {
        static readonly BlockingCollection<Location> _fixes = new BlockingCollection<Location>();

        /// <summary>The host's GPS switch.</summary>
        public static bool Enabled { get; set; } = true;

        /// <summary>The host hands the GPS a fix; each request takes the oldest one.</summary>
        public static void Feed(Location location) => _fixes.Add(location);

        public static Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken)
        {
            if (!Enabled)
                throw new FeatureNotEnabledException("Location services are not enabled on device.");
            return Task.Run(() => _fixes.TryTake(out var location, (int)request.Timeout.TotalMilliseconds, cancelToken) ? location : null);
        }
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException(string message) : base(message) { }
    }

    public class FeatureNotEnabledException : InvalidOperationException
    {
        public FeatureNotEnabledException(string message) : base(message) { }
    }

    public class PermissionException : UnauthorizedAccessException
    {
        public PermissionException(string message) : base(message) { }
    }
}
