/*
 * Forwards Android bond-state-change broadcasts to OnBLEBondStateChanged as the raw bond state
 * integer; other intent actions are ignored, and nothing happens while the callback is unset.
 */
using System;
using Android.Content;
using Android.Bluetooth;

namespace BLE.Droid
{
    [BroadcastReceiver(Enabled = true)]
    public class BLEBondStateChange_BroadcastReceiver : BroadcastReceiver
    {
        const string TAG = "BLEBondStateChange_BroadcastReceiver";
        public Action<int> OnBLEBondStateChanged = null;
        public override void OnReceive(Context context, Intent intent)
        {
            string action = intent.Action;

            if (action.Equals(BluetoothDevice.ActionBondStateChanged))
            {
                // Int32.MinValue stands for a missing bond-state extra.
                int adapter_state = intent.GetIntExtra(BluetoothDevice.ExtraBondState, Int32.MinValue);
                OnBLEBondStateChanged?.Invoke(adapter_state);
            }
        }
    }
}
