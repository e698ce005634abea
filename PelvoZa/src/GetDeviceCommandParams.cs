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

        static GetDeviceCommandParams _GetDeviceCommand;
        public static GetDeviceCommandParams Instance
        {
            get {
                if (_GetDeviceCommand == null)
                    _GetDeviceCommand = new GetDeviceCommandParams();

                return _GetDeviceCommand;
            }
        }

        public String DeviceId { get; set; }
        public String SerialNumber { get; set; }
    }
}
