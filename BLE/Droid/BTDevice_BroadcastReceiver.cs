/*
 * Passes each device from an Android device-found broadcast to OnBTDeviceFound; other actions are
 * dropped, and an unset callback makes the receiver do nothing.
 */
using System;
using Android.Content;
using Android.Bluetooth;
namespace BLE.Droid
{
    [BroadcastReceiver(Enabled = true)]
    public class BTDevice_BroadcastReceiver : BroadcastReceiver
    {
        const string TAG = "BT_BroadcastReceiver";
        public Action<BluetoothDevice> OnBTDeviceFound = null;
        public override void OnReceive(Context context, Intent intent)
        {
            string action = intent.Action;

            if (action.Equals(BluetoothDevice.ActionFound))
            {
                // The device arrives as a parcelable extra and has to be cast back to
                // BluetoothDevice.
                BluetoothDevice device = (BluetoothDevice)intent.GetParcelableExtra(BluetoothDevice.ExtraDevice);
                OnBTDeviceFound?.Invoke(device);
            }
        }
    }
}
