using Xamarin.Essentials;

namespace PelvoZa
{
    public class DeviceCommand
    {
        public DeviceCommandType DeviceCommandType { get; set; }
        public string CommandData { get; set; }
        public int CheckTimeout { get; set; }
        public string CommandId { get; set; }
    }
}
