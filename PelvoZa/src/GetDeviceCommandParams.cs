using System;

namespace PelvoZa
{
    public class GetDeviceCommandParams
    {
        public GetDeviceCommandParams()
        {
            DeviceId = DeviceWebViewInfo.Instance.DeviceId;
            SerialNumber = DeviceWebViewInfo.Instance.SerialNumber;

        }

        static GetDeviceCommandParams _Instance;
        public static GetDeviceCommandParams Instance
        {
            get {
                if (_Instance == null)
                    _Instance = new GetDeviceCommandParams();

                return _Instance;
            }
        }

        public String DeviceId { get; set; }
        public String SerialNumber { get; set; }
    }
}
