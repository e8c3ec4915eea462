/*
 * Fires OnLocationStateChanged when Android reports that location providers changed; the callback
 * takes no arguments, so the new provider state has to be read elsewhere, and other actions are
 * ignored.
 */
using System;
using Android.Content;
using Android.Bluetooth;
using Android.Locations;

namespace BLE.Droid
{
    [BroadcastReceiver(Enabled = true)]
    public class LocationStateChange_BroadcastReceiver : BroadcastReceiver
    {
        const string TAG = "LocationStateChange_BroadcastReceiver";
        public Action OnLocationStateChanged = null;
        public override void OnReceive(Context context, Intent intent)
        {
            string action = intent.Action;

            if (action.Equals(LocationManager.ProvidersChangedAction))
            {
                OnLocationStateChanged?.Invoke();
            }
        }
    }
}
