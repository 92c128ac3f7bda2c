// The example that plays the Android OS: it creates the head's MainActivity, hands it the intent
// (a deep link when one is given: `dotnet run --project stubs/Android/Launcher -- "gallenex://…"`),
// and runs the device screen on stdin/stdout until the input ends.
using System;
using Android;
using Android.Content;
using Gallenex.Mobile.Inspections.Droid;

var intent = args.Length > 0 ? new Intent(Intent.ActionView, Android.Net.Uri.Parse(args[0])) : null;
return new DeviceScreen(Console.In, Console.Out).Run(new MainActivity(), intent);
