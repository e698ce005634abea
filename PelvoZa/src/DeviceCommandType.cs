/*
 * Lists command kinds with fixed numeric values for exchange as JSON.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Xamarin.Essentials;
using Xamarin.Forms;

using Location = Xamarin.Essentials.Location;

namespace PelvoZa
{
	/// <summary>
	/// Json.NET writes these by name, so Reload serializes as "Reload" rather than 1.
	/// </summary>
	[JsonConverter(typeof(StringEnumConverter))]
	public enum DeviceCommandType
	{
		ShowNotify = 0,
		Reload = 1,
		LocationTracking = 2,
		Idle = 3,
		StopLocationTracking =4,
		Relogin = 5,
		Redirect = 6,
	};
}
