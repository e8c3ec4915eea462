/*
 * Plain data record for a Bluetooth device, where the name, MAC and pairing need are fixed once
 * built, while the version and connection flag stay writable.
 */
namespace BLE
{
  public class BLEDevice
    {
        public BluetoothVersion BTVersion { get; set; }
        public string Name { get; }
        public string MAC { get; }
        public bool IsConnected { get; set; }
        public bool bNeedPair { get; }

        /// <summary>
        /// Connection and pairing flags default to false when omitted.
        /// </summary>
        public BLEDevice(string name, string mac, BluetoothVersion version, bool is_connected = false, bool bNeedPair = false)
        {
            Name = name;
            MAC = mac;
            BTVersion = version;
            IsConnected = is_connected;
            this.bNeedPair = bNeedPair;
        }
    }
}
