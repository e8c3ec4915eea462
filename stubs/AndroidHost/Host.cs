// Plays Android's part for the app (a host stand-in): a fresh application context and Bluetooth
// adapter with the nearby devices of a data file, the main thread, and MainActivity taken through
// OnCreate and OnStart, later OnStop and OnDestroy.
using System;
using Android.App;
using Android.Bluetooth;
using Android.OS;
using ralrovio.Droid;

namespace AndroidHost
{
    public class Host
    {
        public MainActivity Activity { get; private set; }

        /// <summary>Starts the app on the calling thread, which becomes its main thread.</summary>
        public void Start(string devicesFile)
        {
            Looper.PrepareMainLooper();
            Application.Reset();
            BluetoothAdapter.Reset(devicesFile);
            Activity = new MainActivity();
            Activity.PerformCreate(null);
            Activity.PerformStart();
        }

        public void Stop()
        {
            Activity.PerformStop();
            Activity.PerformDestroy();
        }
    }
}
