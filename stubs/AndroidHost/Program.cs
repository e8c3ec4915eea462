// The short example that plays Android's part: it starts MainActivity with the nearby devices of
// devices.json (or of the file given), runs the main thread until standard input closes or Ctrl-C,
// then stops the activity.
using System;
using System.IO;
using System.Threading;
using Android.OS;

namespace AndroidHost
{
    static class Program
    {
        static void Main(string[] args)
        {
            // Like logcat for a debug build: the app writes its log to the console.
            ralrovio.AppDef.DEBUG = true;
            var host = new Host();
            host.Start(args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "devices.json"));
            new Thread(() =>
            {
                while (Console.In.ReadLine() != null)
                {
                }
                Looper.MainLooper.Quit();
            }) { IsBackground = true }.Start();
            Console.CancelKeyPress += (s, e) =>
            {
                e.Cancel = true;
                Looper.MainLooper.Quit();
            };
            Looper.Loop();
            host.Stop();
        }
    }
}
