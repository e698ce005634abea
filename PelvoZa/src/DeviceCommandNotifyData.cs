using Xamarin.Essentials;

namespace PelvoZa
{
    public class DeviceCommandNotifyData
    {
        public string Title { get; set; }
        public string Notify { get; set; }
        public string Sound { get; set; }
        public bool Alarm { get; set; }
        public bool Html { get; set; }
    }
}
