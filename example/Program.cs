// The start: does the phone's part of a launch, as Android does for the MainLauncher activity,
// then leaves the app in the foreground until Enter or the end of input.
using System;

var activity = new Pelvoza.Droid.MainActivity();
activity.Launch();
Console.WriteLine("Pelvoza is running: press Enter to leave it.");
Console.ReadLine();
activity.Pause();
