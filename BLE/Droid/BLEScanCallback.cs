/*
 * Filters Android BLE scan results and raises OnBLEDeviceFound with the BluetoothDevice only when
 * the result, its device, its scan record and the advertised device name are all non-null.
 */
using System;
using Android.Bluetooth.LE;
using Android.Bluetooth;
using Android.Runtime;

namespace BLE.Droid
{
    class BLEScanCallback : ScanCallback
    {
        public event EventHandler<BluetoothDevice> OnBLEDeviceFound;

        public override void OnScanResult([GeneratedEnum] ScanCallbackType callbackType, ScanResult result)
        {
            base.OnScanResult(callbackType, result);
            if (result == null) return;
            var device = result.Device;
            if (device == null) return;
            if (result.ScanRecord != null)
            {
                var name = result.ScanRecord.DeviceName;
                // Advertisers without a name are dropped here.
                if (name == null) return;

                OnBLEDeviceFound?.Invoke(this, device);
            }
        }
    }
}
