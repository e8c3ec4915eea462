using System;
using System.IO;
using Looper = Android.OS.Looper;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ralrovio.Tests
{
    /// <summary>
    /// Starts the program as stubs/AndroidHost does, on the test's thread, with the nearby devices
    /// of a data file of tests/ralrovio.Tests/Data; the app's files go to a folder of this test run,
    /// emptied at each start.
    /// </summary>
    public sealed class AppHost : IDisposable
    {
        static readonly string DataHome = Path.Combine(Path.GetTempPath(), "ralrovio-tests-" + Environment.ProcessId);

        readonly AndroidHost.Host host = new AndroidHost.Host();

        public AppHost(string devicesFile = "devices.json")
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataHome);
            foreach (var folder in new[] { "PELSALIA/Data", "PELSALIA/Stats", "Outbox" })
                if (Directory.Exists(Path.Combine(DataHome, folder)))
                    Directory.Delete(Path.Combine(DataHome, folder), true);
            Directory.CreateDirectory(DataHome);
            File.Delete(Path.Combine(DataHome, "xamarin.essentials.preferences"));
            // APP_LOG=1 shows the app's log, as the start command does.
            AppDef.DEBUG = Environment.GetEnvironmentVariable("APP_LOG") == "1";
            host.Start(Path.Combine(AppContext.BaseDirectory, "Data", devicesFile));
        }

        public static string AppFolder => Path.Combine(DataHome, "PELSALIA");

        public AppState State => AppState.State;

        /// <summary>The simulated device of that address, nearby in this run.</summary>
        public static Android.Bluetooth.SimulatedDevice Device(string address) => Android.Bluetooth.BluetoothAdapter.DefaultAdapter.GetSimulatedDevice(address);

        /// <summary>Runs the main thread until the condition holds; fails the test after the timeout.</summary>
        public void RunUntil(Func<bool> condition, int seconds = 15)
        {
            Assert.True(Looper.MainLooper.RunUntil(condition, TimeSpan.FromSeconds(seconds)), "timed out");
        }

        /// <summary>Runs the main thread for a while.</summary>
        public void Run(int milliseconds)
        {
            Looper.MainLooper.RunUntil(() => false, TimeSpan.FromMilliseconds(milliseconds));
        }

        public void Dispose()
        {
            host.Stop();
        }
    }
}
