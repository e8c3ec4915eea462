using System;

namespace BLE
{
    /// <summary>
    /// Shared contract implemented per platform. Most operations report an int error code with 0 as
    /// success, and the rest report a bool.
    /// </summary>
    public interface IBLEManager
    {
        /// <summary>
        /// Starts BLE Manager and initializes needed resources
        /// </summary>
        /// <param name="devices_prefix"> Prefix of devices that you want to search</param>
        /// <param name="logger">Debug logger method (name,parameters,..)</param>
        /// <returns>Error. 0 = No error</returns>
        int Initialize(string[] devices_prefix, Action<string> logger);
        /// <summary>
        /// Start scan BLE readers
        /// </summary>
        /// <param name="services"> Filter scan only for selected BLE servives</param>
        /// <returns>Error. 0 = No error</returns>
        int StartScan(string[] services);
        /// <summary>
        /// Stops scanning BLE readers. When stopped, you can connect with certain device
        /// </summary>
        /// <returns>Succeeded. true value means no error</returns>
        bool StopScan();
        /// <summary>
        /// Connect to BLE device
        /// </summary>
        /// <param name="device">BLE device</param>
        /// <param name="services">With or Without specific services</param>
        /// <returns>Succeeded. true value means no error</returns>
        bool Connect_BLE(BLEDevice device, BLEService[] services);
        /// <summary>
        /// Connect to Classic device
        /// </summary>
        /// <param name="device">Classic device</param>
        /// <returns>Succeeded. true value means no error</returns>
        bool Connect_BT(BLEDevice device);
        /// <summary>
        /// Disconnects from current device
        /// </summary>
        void Disconnect();
        /// <summary>
        /// Writes BLE characteristic
        /// </summary>
        /// <param name="characteristic">BLE characteristic</param>
        /// <param name="data">Data to write</param>
        /// <returns>Error. 0 = No error</returns>
        int Write_BLE(BLECharacteristic characteristic, byte[] data);
        /// <summary>
        /// Reads BLE characteristic
        /// </summary>
        /// <param name="characteristic">BLE characteristic</param>
        /// <returns>Error. 0 = No error</returns>
        int Read_BLE(BLECharacteristic characteristic);
        /// <summary>
        /// Writes Classic device
        /// </summary>
        /// <param name="data">Data to write</param>
        /// <returns>Error. 0 = No error</returns>
        int Write_BT(byte[] data);
        /// <summary>
        /// Reads Classic device
        /// </summary>
        /// <returns>Error. 0 = No error</returns>
        int Read_BT();
        /// <summary>
        /// Get current BLE state
        /// </summary>
        /// <returns>BLE state</returns>
        BTState GetBLEState();
        /// <summary>
        /// Get bluetooth device state
        /// </summary>
        /// <returns>Bluetooth device state</returns>
        DeviceBluetoothState GetDeviceBluetoothState();
        /// <summary>
        /// Get device location state
        /// </summary>
        /// <returns>Device location state</returns>
        DeviceLocationState GetDeviceLocationState();

        /// <summary>
        /// Fired when found new discoverable device
        /// </summary>
        event EventHandler<BLEDevice> BT_DeviceFound;
        /// <summary>
        /// Fired when connected to discoverable device
        /// </summary>
        event EventHandler<(BLEDevice device, bool success)> BT_Connected;
        /// <summary>
        /// Fired when disconnected from device
        /// </summary>
        event EventHandler<BLEDevice> BT_Disconnected;
        /// <summary>
        /// Fired when received data from device
        /// </summary>
        event EventHandler<(BLEDevice device, BLECharacteristic characteristic, byte[] value)> BT_ReceivedData;
        /// <summary>
        /// Fired when error accrued
        /// </summary>
        event EventHandler<(BLEDevice device, BTError error)> BT_Error;
        /// <summary>
        /// Fired when bluetooth state changed
        /// </summary>
        event EventHandler<DeviceBluetoothState> DeviceBluetoothStateChanged;
        /// <summary>
        /// Fired when location state changed
        /// </summary>
        event EventHandler<DeviceLocationState> DeviceLocationStateChanged;
    }
}
