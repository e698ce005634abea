using System;
using Xamarin.Essentials;

namespace PelvoZa
{
    public class DeviceCommandComplete
    {
        public string CommandId { get; set; }
        public DateTime UtcReceiveDate { get; set; }
        public DateTime UtcCompleteDate { get; set; }
    }
}
