using System;
using System.IO;

namespace ralrovio
{
    /// <summary>
    /// Application Pages Code.
    /// </summary>
    public enum PageCode : byte
    {
        /// <summary>
        /// Unknown is 0xFF, outside the valid range that starts at 0, so it cannot be mistaken for
        /// a real page.
        /// </summary>
        Unknown = 0xFF,
        Discovery = 0x00,
        Realtime = 0x01,
        Statistical = 0x02,
        Settings = 0x03,
        About = 0x04
    }

    /// <summary>
    /// Supported PELSALIA Device Type.
    /// </summary>
    public enum PELSALIADeviceType : short
    {
        /// <summary>
        /// The signed underlying type is what allows -1 to mean Unknown.
        /// </summary>
        Unknown = -1,

        WDualB = 0x00,
        WDualB_E = 0x01,
        SPB20 = 0x02,
        SPB_LS = 0x03
    }

    /// <summary>
    /// Error Code.
    /// </summary>
    public enum ErrorCode : byte
    {
        // General values
        Unknown = 0xFF,
        Success = 0x00,

        // Application Generic Errors
        PageNotFound = 0x10,
        NullObject = 0x20,
        NotInitialized = 0x21,
        ValueOutOfRange = 0x22,
        InvalidData = 0x23,

        // File System
        FileAlreadyExists = 0x30,
        /// <summary>
        /// FileNotFound and FileCannotCreate share 0x31, so the two cannot be told apart from the
        /// value alone.
        /// </summary>
        FileNotFound = 0x31,
        FileCannotCreate = 0x31,
        FileCannotOpen = 0x32,
        FileCannotWrite = 0x33,
        FileCannotRead = 0x34,
        FileGenError = 0x3F,

        // Device
        UnknownDevice = 0x40,
        UnsupportedDeviceFeature = 0x4A,

        // BLE
        BLEPermissionNeeded = 0x70,
        BLEBluetoothDisabled = 0x71,
        BLELocationDisabled = 0x72,

        BLECharactNotFound = 0x80,
        BLESendError = 0x81,
        BLEReadError = 0x82,
        /// <summary>
        /// BLEManagerNull and BLECharacteristicNull share 0x83. Casting or converting to a string
        /// yields whichever name the runtime picks.
        /// </summary>
        BLEManagerNull = 0x83,
        BLECharacteristicNull = 0x83, // Same as Manager Null
        BLEInvalidPassword = 0x84,
        BLENotAuthenticated = 0x85,
        BLEReadSameAsWrite = 0x86,
        BLEInvalidValue = 0x87,
        BLEInvalidDataLen = 0x88,
        BLEWrongConversion = 0x89,
        BLEInvalidPassphrase = 0x8A,
        BLECharactInitError = 0x8B,

        // Operations
        CancelledByUser = 0xA0,
        SaveSettingsAlreadyRunning = 0xA1,
        UpdateStatisticalAlreadyRunning = 0xA2,
        StatisticalPeriodNotPermitted = 0xA3
    }

    /// <summary>
    /// BLE State.
    /// </summary>
    public enum BLEState : byte
    {
        /// <summary>
        /// The values run in connection order, from scan to connect to disconnect. Undefined is set
        /// apart at 0xFF.
        /// </summary>
        Disconnected = 0,
        ScanRequested = 1,
        Scanning = 2,
        ConnectRequested = 3,
        Connecting = 4,
        Connected = 5,
        Disconnecting = 6,
        Undefined = 0xFF
    }

    /// <summary>
    /// Values of a state flag read as an int, such as battery 2's (FlagService1 bit 8: off or on).
    /// </summary>
    public static class TriStateProperty
    {
        public const int Off = 0;
    }
}
