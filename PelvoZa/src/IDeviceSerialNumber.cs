namespace PelvoZa
{
	public interface IDeviceSerialNumber
	{
		string Get();
	}
}
