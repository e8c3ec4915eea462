/*
 * Adapts Android's GATT callback to plain delegate fields: each overridden event forwards its
 * arguments to a matching public Action that the owner assigns before the GATT connection starts
 * reporting. Connection-state and services-discovered events go straight to their delegates. The
 * characteristic write, read and changed overrides and the descriptor-write override first run the
 * base implementation and then forward.
 */
using System;
using Android.Bluetooth;
using Android.Runtime;

namespace BLE.Droid
{
    class BLEGattCallback : BluetoothGattCallback
    {
        /// <summary>
        /// These are public fields, not events, so assigning one replaces any earlier handler and
        /// each callback has a single owner.
        /// </summary>
        public Action<BluetoothGatt, GattStatus, ProfileState> BLEGatt_OnConnectionStateChangeCallback;
        public Action<BluetoothGatt, GattStatus> BLEGatt_OnServicesDiscovered;
        public Action<BluetoothGatt, BluetoothGattCharacteristic, GattStatus> BLEGatt_OnCharacteristicWritten;
        public Action<BluetoothGatt, BluetoothGattCharacteristic, GattStatus> BLEGatt_OnCharacteristicReaded;
        /// <summary>
        /// Fires for notifications or indications from the remote device; the new value is read
        /// from the characteristic object passed in.
        /// </summary>
        public Action<BluetoothGatt, BluetoothGattCharacteristic> BLEGatt_OnCharacteristicChanged;
        public Action<BluetoothGatt, BluetoothGattDescriptor, GattStatus> BLEGatt_OnDescriptorWrite;

        public override void OnConnectionStateChange(BluetoothGatt gatt, [GeneratedEnum] GattStatus status, [GeneratedEnum] ProfileState newState)
        {
            BLEGatt_OnConnectionStateChangeCallback?.Invoke(gatt, status, newState);
        }

        public override void OnServicesDiscovered(BluetoothGatt gatt, [GeneratedEnum] GattStatus status)
        {
            BLEGatt_OnServicesDiscovered?.Invoke(gatt, status);
        }

        public override void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, [GeneratedEnum] GattStatus status)
        {
            base.OnCharacteristicWrite(gatt, characteristic, status);
            BLEGatt_OnCharacteristicWritten?.Invoke(gatt, characteristic, status);
        }

        public override void OnCharacteristicRead(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, [GeneratedEnum] GattStatus status)
        {
            base.OnCharacteristicRead(gatt, characteristic, status);
            BLEGatt_OnCharacteristicReaded(gatt, characteristic,status);
        }

        public override void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic)
        {
            base.OnCharacteristicChanged(gatt, characteristic);
            BLEGatt_OnCharacteristicChanged?.Invoke(gatt, characteristic);
        }

        /// <summary>
        /// Reports the result of a descriptor write, such as enabling notifications through a
        /// client configuration descriptor.
        /// </summary>
        public override void OnDescriptorWrite(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, [GeneratedEnum] GattStatus status)
        {
            base.OnDescriptorWrite(gatt, descriptor, status);
            BLEGatt_OnDescriptorWrite?.Invoke(gatt, descriptor,status); 
        }
    }
}
