using System;
using Xamarin.Essentials;

namespace PelvoZa
{
    public class DeviceIdParameter
    {
        public String DeviceId { get; set; }  // required
        public string AppVersion { get; set; } // required
    }
}
