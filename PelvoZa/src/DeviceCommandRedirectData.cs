using Xamarin.Essentials;

namespace PelvoZa
{
    public class DeviceCommandRedirectData
    {
        public string RedirectAction { get; set; }
    }
}
