namespace BLE
{
    /// <summary>
    /// Unknown is 255 so the default value 0 means Classic, not Unknown.
    /// </summary>
    public enum BluetoothVersion
    {
        Unknown = 255,
        /// <summary>
        /// Classic Bluetooth. No ble supported
        /// </summary>
        Classic = 0,
        /// <summary>
        /// Only ble supported
        /// </summary>
        LowEnergy,
        /// <summary>
        /// Dual mode. ble and classic supported 
        /// </summary>
        Dual
    }

    /// <summary>
    /// Represents the state of the BLE device
    /// </summary>
    public enum BTState
    {
        /// <summary>
        /// Unknown is 0, so an uninitialized state reads as Unknown.
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Scanning devices
        /// </summary>
        Scanning,
        /// <summary>
        /// Device found, connection process started
        /// </summary>
        Connecting,
        /// <summary>
        /// Connected to device successfully
        /// </summary>
        Connected,
        /// <summary>
        /// Searching for services
        /// </summary>
        DiscoveringService,
        /// <summary>
        /// Searching for characteristics
        /// </summary>
        DiscoveringCharacteristics,
        /// <summary>
        /// Device found, but needs to be paired
        /// </summary>
        ShouldPair,
        /// <summary>
        /// Device found, can be connected without pairing
        /// </summary>
        CouldBePaired,
        /// <summary>
        /// Disconnecting from device
        /// </summary>
        Disconnecting,
        /// <summary>
        /// Disconnected from device
        /// </summary>
        Disconnected,
        /// <summary>
        /// Ready for work. Services and chars found.
        /// </summary>
        Ready
    }

    /// <summary>
    /// ReadWrite is implicitly 2; the values are not bit flags, so they cannot be combined with OR.
    /// </summary>
    public enum BLECharacteristicProps
    {
        Read = 0,
        Write=1,
        ReadWrite
    }

    /// <summary>
    /// Off is 0, so a default-initialized value reports Off rather than Unknown.
    /// </summary>
    public enum DeviceBluetoothState
    {
        /// <summary>
        /// Bluetooth state is currently off.
        /// </summary>
        Off,
        /// <summary>
        /// Bluetooth state is turning off.
        /// </summary>
        TurningOff,
        /// <summary>
        /// Bluetooth state is on. This is mutually exclusive with all other non-error states.
        /// </summary>
        On,
        /// <summary>
        /// Bluetooth state is turning on.
        /// </summary>
        TurningOn,
        /// <summary>
        /// Device is connecting. More precise state provided by adapter service instance.
        /// </summary>
        Connecting,
        /// <summary>
        /// Device is connected. More precise state provided by adapter service instance.
        /// </summary>
        Connected,
        /// <summary>
        /// Device is disconnecting. More precise state provided by adapter service instance.
        /// </summary>
        Disconnecting,
        /// <summary>
        /// Device is disconnected. More precise state provided by adapter service instance.
        /// </summary>
        Disconnected,
        /// <summary>
        /// Device state is unknown. This is usually the initial state.
        /// </summary>
        Unknown
    }

    /// <summary>
    /// Device location state
    /// </summary>
    public enum DeviceLocationState
    {
        /// <summary>
        /// Device location is off
        /// </summary>
        Off,
        /// <summary>
        /// Device location is on
        /// </summary>
        On,
        /// <summary>
        /// Unknown
        /// </summary>
        Unknown
    }
}
