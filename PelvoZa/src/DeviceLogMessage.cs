using Xamarin.Essentials;

namespace PelvoZa
{
    public class DeviceLogMessage
    {
        public string DeviceId { get; set; }
        public string ExceptionType { get; set; }
        public string Message { get; set; }
        public string Tag { get; set; }

    }
}
