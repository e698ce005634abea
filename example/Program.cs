// The start: does the phone's part of a launch, as Android does for the MainLauncher activity,
// then leaves the app in the foreground until Enter or the end of input. Each line
// "<latitude> <longitude>" typed meanwhile is a fix for the phone's GPS.
using System;
using System.Globalization;
using Xamarin.Essentials;

var activity = new Pelvoza.Droid.MainActivity();
activity.Launch();
Console.WriteLine("Pelvoza is running: type \"<latitude> <longitude>\" for a GPS fix, Enter to leave.");
string line;
while (!string.IsNullOrWhiteSpace(line = Console.ReadLine()))
{
    var fix = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (fix.Length == 2 && double.TryParse(fix[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var latitude)
        && double.TryParse(fix[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var longitude))
        Geolocation.Feed(new Location(latitude, longitude));
}
activity.Pause();
