/*
 * Relays Bluetooth adapter state-change broadcasts to OnBTStateChanged as the raw adapter state
 * integer, ignoring other actions and doing nothing while no callback is set.
 */
using System;
using Android.Content;
using Android.Bluetooth;

namespace BLE.Droid
{
    [BroadcastReceiver(Enabled = true)]
    public class BTState_BroadcastReceiver : BroadcastReceiver
    {
        const string TAG = "BT_BroadcastReceiver";
        public Action<int> OnBTStateChanged = null;
        public override void OnReceive(Context context, Intent intent)
        {
            string action = intent.Action;

            if (action.Equals(BluetoothAdapter.ActionStateChanged))
            {
                // A missing state extra comes through as Int32.MinValue.
                int adapter_state = intent.GetIntExtra(BluetoothAdapter.ExtraState, Int32.MinValue);
                OnBTStateChanged?.Invoke(adapter_state);
            }
        }
    }
}
