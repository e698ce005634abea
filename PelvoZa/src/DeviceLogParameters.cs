using Xamarin.Essentials;

namespace PelvoZa
{
    public class DeviceLogParameters
    {
        public bool LogHttpErrors { get; set; }
        public bool LogExceptions { get; set; }
    }
}
