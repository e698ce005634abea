using Xamarin.Essentials;

namespace PelvoZa
{
    public class DeviceCommandLocationTrackingData
    {
        /// <summary>интервал запроса геолокации, млс</summary>
        public int RequestLocationInterval { get; set; }

        /// <summary>интервал отправки геолокации на сервер, млс</summary>
        public int SendLocationInterval { get; set; }

        /// <summary>максимальное количество в многоточечном пакете</summary>
        public int SendMaximumLocationPacket { get; set; }
    }
}
