/*
 * Wraps one scanned BLE device both as a selectable list item and as the decoder and encoder for
 * its data frames. The constructor picks a device type from the advertised name, or from AppDef
 * simulation flags, and creates the matching holder (WDualBData, SPB20Data or SPBLSData) in the
 * shared data field; later calls depend on that choice, and with an unnamed device the type stays
 * Unknown and data stays null. The UpdateCharact… and UpdateWLogger_SPBLS methods parse incoming
 * byte arrays into the holder, logging values and passing most fields through range checks. The
 * GetCharact… methods build 17-byte arrays from the same holder in the layout the matching Update
 * method reads. The GetConverted…, IsIn… and GetSystemType methods turn the stored raw numbers and
 * flag bits into display values, with factors chosen by device type.
 */
using System;
using BLE;
using ralrovio.Utils;
using Xamarin.Forms;

namespace ralrovio
{
    /// <summary>
    /// Equality through IEquatable compares Name, MAC and device type. Name and Selected go through
    /// SetValue from BaseViewModel, while the type, BT version and data holder are fixed once in
    /// the constructor and exposed read-only.
    /// </summary>
    public class PELSALIADevice : BaseViewModel, IEquatable<PELSALIADevice>
    {
        //TAG for Debug.
        private const string TAG = "PELSALIADevice";

        /// <summary>
        /// Set only in the constructor and never changed afterwards. Every type-dependent branch
        /// below switches on it, either directly or through DeviceType. This includes ImageKey, the
        /// choice of holder subtype, the frame layouts and every scale factor.
        /// </summary>
        private PELSALIADeviceType _type;
        /// <summary>
        /// Copied from the BLEDevice only when one is passed in. With a null device it keeps the
        /// enum's default value, because the constructor does not assign it on that path.
        /// </summary>
        private BluetoothVersion _bt_version;
        private string _name;
        private string _mac;
        private bool selected;
        /// <summary>
        /// Holder for every decoded value. The constructor assigns WDualBData for both WDualB
        /// variants, SPB20Data for SPB20 and SPBLSData for SPB_LS, and leaves null when the type is
        /// Unknown. Type-specific members are reached through `as` casts that skip the work on a
        /// mismatch. Members used directly on data (VPan, VBat1, ILoad, TBat, WhInBatt, Setup_VEoc
        /// and others) belong to the common CommonDeviceData base.
        /// </summary>
        private CommonDeviceData data;

        public string Name
        {
            get { return _name; }
            // The constructor assigns Name through this setter rather than writing _name directly.
            // It does the same for MAC, but writes _type, _bt_version and data as plain fields.
            set { SetValue(ref _name, value, "Name", false); }
        }

        public string MAC
        {
            get { return _mac; }
            set { SetValue(ref _mac, value, "MAC", false); }
        }

        /// <summary>
        /// Computed from _type on every read. Both WDualB variants share one icon, and SPB20 and
        /// SPB_LS share another. Unknown, and any type value not listed, gives null. Because
        /// nothing sets ImageKey itself, the constructor raises its change notice once the type is
        /// settled.
        /// </summary>
        public string ImageKey
        {
            get
            {
                if(_type == PELSALIADeviceType.Unknown)
                {
                    return null;
                }
                if(_type == PELSALIADeviceType.WDualB)
                {
                    return "wdualb_icon.png";
                }
                if(_type == PELSALIADeviceType.WDualB_E)
                {
                    return "wdualb_icon.png";
                }
                if(_type == PELSALIADeviceType.SPB20)
                {
                    return "spb20_icon.png";
                }
                if(_type == PELSALIADeviceType.SPB_LS)
                {
                    return "spb20_icon.png";
                }
                return null;
            }
        }

        public bool Selected
        {
            get { return selected; }
            set
            {
                // The selection state is stored first, so BackgroundColor already reads the new
                // value when it is announced on the next line.
                SetValue(ref selected, value, "Selected", false);
                // BackgroundColor has no field or setter of its own and is derived from Selected.
                // A listener on BackgroundColor would therefore not be told of the change without
                // this extra notice.
                OnPropertyChanged("BackgroundColor");
            }
        }

        public Color BackgroundColor
        {
            get
            {
                // Two states only: an unselected item is white and a selected one is light grey.
                if(!Selected)
                {
                    return Color.White;
                }
                return Color.LightGray;
            }
        }

        public PELSALIADeviceType DeviceType
        {
            get { return _type; }
        }

        public BluetoothVersion BTVersion
        {
            get { return _bt_version; }
        }

        public CommonDeviceData Data
        {
            get { return data; }
        }

        //Values
        public float MAX_PRODUCTION_POWER_VALUE_SYS12_WDUALB = 250f;
        /// <summary>
        /// Per-device ceilings for each quantity, in SYS12 and SYS24 forms. Each SYS24 value is
        /// exactly twice its SYS12 partner (250 and 500, 220 and 440). These are public instance
        /// fields rather than constants, so any holder of the object can change them, and each
        /// instance carries its own copy.
        /// </summary>
        public float MAX_PRODUCTION_POWER_VALUE_SYS24_WDUALB = 500f;
        public float MAX_CONSUMPTION_POWER_VALUE_SYS12_WDUALB = 220f;
        public float MAX_CONSUMPTION_POWER_VALUE_SYS24_WDUALB = 440f;
        public float MAX_BATTERY1_POWER_VALUE_SYS12_WDUALB = 220f;
        public float MAX_BATTERY1_POWER_VALUE_SYS24_WDUALB = 440f;
        public float MAX_BATTERY2_POWER_VALUE_SYS12_WDUALB = 220f;
        public float MAX_BATTERY2_POWER_VALUE_SYS24_WDUALB = 440f;

        /// <summary>
        /// The SPB20 set repeats the WDUALB numbers but has no BATTERY2 pair.
        /// </summary>
        public float MAX_PRODUCTION_POWER_VALUE_SYS12_SPB20 = 250f;
        public float MAX_PRODUCTION_POWER_VALUE_SYS24_SPB20 = 500f;
        public float MAX_CONSUMPTION_POWER_VALUE_SYS12_SPB20 = 220f;
        public float MAX_CONSUMPTION_POWER_VALUE_SYS24_SPB20 = 440f;
        public float MAX_BATTERY1_POWER_VALUE_SYS12_SPB20 = 220f;
        public float MAX_BATTERY1_POWER_VALUE_SYS24_SPB20 = 440f;

        /// <summary>
        /// The SPBLS set repeats the same numbers, also without a BATTERY2 pair.
        /// </summary>
        public float MAX_PRODUCTION_POWER_VALUE_SYS12_SPBLS = 250f;
        public float MAX_PRODUCTION_POWER_VALUE_SYS24_SPBLS = 500f;
        public float MAX_CONSUMPTION_POWER_VALUE_SYS12_SPBLS = 220f;
        public float MAX_CONSUMPTION_POWER_VALUE_SYS24_SPBLS = 440f;
        public float MAX_BATTERY1_POWER_VALUE_SYS12_SPBLS = 220f;
        public float MAX_BATTERY1_POWER_VALUE_SYS24_SPBLS = 440f;

        //Ranges
        protected Range<ushort> RANGE_VLOWBATTERY2 = new Range<ushort>(0, 29, 32);
        /// <summary>
        /// Each Range is built from two numbers and a third whose role belongs to the Range type.
        /// The Update methods call IsInRange on a freshly parsed local, and on failure call
        /// Limit(ref local), which can rewrite the local before it is stored. The setup ranges are
        /// narrow: for example 0 and 10 for VEOC, 0 and 7 for VELB, and 0 and 29 for the two fields
        /// above.
        /// </summary>
        protected Range<ushort> RANGE_VEXITFLOAT = new Range<ushort>(0, 29, 33);
        protected Range<short> RANGE_SETUP_TABS = new Range<short>(0, 7, 34);
        protected Range<ushort> RANGE_SETUP_VNIGHT_WDB = new Range<ushort>(0, 3, 35);
        protected Range<ushort> RANGE_SETUP_VNIGHT_SPB20 = new Range<ushort>(0, 8, 36);
        protected Range<ushort> RANGE_SETUP_LOADMODE_WDB = new Range<ushort>(0, 18, 37);
        /// <summary>
        /// The LoadMode and AuxMode ranges for SPB20 are Range&lt;byte&gt; because those fields
        /// arrive as single bytes. The WDualB LoadMode uses a ushort range because it arrives as a
        /// 2-byte word.
        /// </summary>
        protected Range<byte> RANGE_SETUP_LOADMODE_SPB20 = new Range<byte>(0, 23, 38);
        protected Range<byte> RANGE_SETUP_AUXMODE = new Range<byte>(0, 18, 39);
        protected Range<ushort> RANGE_SETUP_VELB = new Range<ushort>(0, 7, 40);
        protected Range<ushort> RANGE_SETUP_VLB = new Range<ushort>(0, 11, 41);
        protected Range<ushort> RANGE_SETUP_VEOC = new Range<ushort>(0, 10, 42);
        /// <summary>
        /// The three watt-hour ranges use 0 and int.MaxValue. SIMULATE_DATA_OUT_OF_RANGES sets
        /// Int32.MinValue for these three, which is below the 0 they are given.
        /// </summary>
        protected Range<int> RANGE_WHINBATT = new Range<int>(0, int.MaxValue, 48);
        protected Range<int> RANGE_WHPAN = new Range<int>(0, int.MaxValue, 49);
        protected Range<int> RANGE_WHLOAD = new Range<int>(0, int.MaxValue, 50);
        protected Range<ushort> RANGE_NCICLI = new Range<ushort>(0, 65535, 51);
        /// <summary>
        /// Narrower than its ushort type: 0 to 255. The simulation value 0xFFFF (65535) lies
        /// outside it.
        /// </summary>
        protected Range<ushort> RANGE_NLOWBATT = new Range<ushort>(0, 255, 52);
        /// <summary>
        /// The event counter ranges stop at 65532, three below ushort.MaxValue. The simulated
        /// UInt16.MaxValue (65535) is above that value.
        /// </summary>
        protected Range<ushort> RANGE_NOVERLOAD = new Range<ushort>(0, 65532, 64);
        protected Range<ushort> RANGE_NOVERTEMP = new Range<ushort>(0, 65532, 65);
        protected Range<ushort> RANGE_NOVERVOLT = new Range<ushort>(0, 65532, 66);
        protected Range<ushort> RANGE_CONTATORE = new Range<ushort>(0, 65532, 67);
        /// <summary>
        /// Uses the same 0-to-10 span as RANGE_SETUP_VEOC. It is applied only to the WDualB field
        /// in characteristic 4.
        /// </summary>
        protected Range<ushort> RANGE_SETUP_VEOCBATT2 = new Range<ushort>(0, 10, 68);
        /// <summary>
        /// The measurement ranges below pass the full ushort span, 0 to 65535. The FLAG ranges pass
        /// the full short span, -32768 to 32767.
        /// </summary>
        protected Range<ushort> RANGE_ICHARGE = new Range<ushort>(0, 65535, 96);
        protected Range<ushort> RANGE_VPAN = new Range<ushort>(0, 65535, 97);
        protected Range<ushort> RANGE_ILOAD = new Range<ushort>(0, 65535, 98);
        protected Range<ushort> RANGE_TINT = new Range<ushort>(0, 65535, 99);
        protected Range<ushort> RANGE_VBAT1 = new Range<ushort>(0, 65535, 100);
        protected Range<ushort> RANGE_VBAT2 = new Range<ushort>(0, 65535, 101);
        protected Range<ushort> RANGE_TBAT = new Range<ushort>(0, 65535, 102);
        protected Range<short> RANGE_FLAG1 = new Range<short>(-32768, 32767, 103);
        protected Range<ushort> RANGE_VEOCHARGE = new Range<ushort>(0, 65535, 112);
        protected Range<short> RANGE_FLAG0 = new Range<short>(-32768, 32767, 113);
        protected Range<short> RANGE_FLAG2 = new Range<short>(-32768, 32767, 114);
        protected Range<ushort> RANGE_TIMERORE = new Range<ushort>(0, 65535, 115);

        /// <summary>
        /// Classifies the device and builds its holder. With a null device, Name and MAC stay null,
        /// the type stays Unknown, data stays null and no ImageKey notice is raised. With a device
        /// whose Name is null, the type and data stay unset but MAC and BTVersion are still copied.
        /// Simulation flags are tested before any real name check, so when AppDef.SIMULATED_DEVICE
        /// is on, the advertised name only supplies a suffix.
        /// </summary>
        public PELSALIADevice(BLEDevice device)
        {
            _name = null;
            _mac = null;
            _type = PELSALIADeviceType.Unknown;

            if(device != null)
            {
                if(device.Name != null)
                {
                    if(AppDef.SIMULATED_DEVICE)
                    {
                        if(AppDef.SIMULATE_BUG_53)
                        {
                            // Under simulation, SIMULATE_BUG_53 forces WDualB; otherwise
                            // SIMULATE_BUG_58 forces SPB_LS; otherwise SPB20 is used. Each choice
                            // puts a type label in front of the advertised name.
                            _type = PELSALIADeviceType.WDualB;
                            Name = "WDualB " + device.Name;
                            data = new WDualBData();
                        }
                        else if(AppDef.SIMULATE_BUG_58)
                        {
                            _type = PELSALIADeviceType.SPB_LS;
                            Name = "SPB-LS " + device.Name;
                            data = new SPBLSData();
                        }
                        else
                        {
                            _type = PELSALIADeviceType.SPB20;
                            Name = "SPB-20 " + device.Name;
                            data = new SPB20Data();
                        }
                    }
                    else if(device.Name.ToLower().CompareTo(BLEDef.BLE_WDUALB_NAME.ToLower()) == 0)
                    {
                        // This is an exact match on the WDualB name, because CompareTo returns 0
                        // only for equal strings. Both sides are lower-cased first, so a
                        // difference in letter case alone does not stop the match.
                        _type = PELSALIADeviceType.WDualB;
                        Name = device.Name;
                        data = new WDualBData();
                    }
                    else if(device.Name.ToLower().CompareTo(BLEDef.BLE_WDUALBE_NAME.ToLower()) == 0)
                    {
                        // WDualB_E gets the same WDualBData holder as WDualB. Every branch below
                        // that tests for WDualB also tests WDualB_E and so serves this type too.
                        _type = PELSALIADeviceType.WDualB_E;
                        Name = device.Name;
                        data = new WDualBData();
                    }
                    else if(device.Name.ToLower().Contains(BLEDef.PREFIX_BT_SPBLS_NAME.ToLower()))
                    {
                        // Uses Contains, so the SPB_LS text may appear anywhere in the lower-cased
                        // name, not only at its start. This test runs after both exact WDualB
                        // checks, so those names never reach it.
                        _type = PELSALIADeviceType.SPB_LS;
                        Name = device.Name;
                        data = new SPBLSData();
                    }
                    else
                    {
                        // Any other named device falls through to SPB20, including a name that
                        // matches none of the known patterns. This branch, and the simulation
                        // branches, are the only ones that prefix the stored Name.
                        _type = PELSALIADeviceType.SPB20;
                        Name = "SPB-20 " + device.Name;
                        data = new SPB20Data();
                    }
                }
                // Runs for every non-null device, so MAC and BTVersion are set even when the name
                // was null and the type stayed Unknown.
                MAC = device.MAC;
                _bt_version = device.BTVersion;

                // ImageKey is derived from _type, which has no setter that would announce it. The
                // change is raised here, after every branch has finished setting _type.
                OnPropertyChanged("ImageKey");
            }
        }

        /// <summary>
        /// Decodes characteristic 2, the setup values, into data. It returns NullObject for a null
        /// array and BLEInvalidDataLen unless the array is exactly 17 bytes. Otherwise it returns
        /// Success, even when fields were out of range and passed through Limit, because the range
        /// result only selects the warning log. For SPB_LS and Unknown devices, or a holder of the
        /// wrong subtype, nothing is stored but Success is still returned.
        /// </summary>
        public ErrorCode UpdateCharact2(byte[] charact_data)
        {
            ErrorCode ret = ErrorCode.Unknown;

            if(charact_data == null)
            {
                ret = ErrorCode.NullObject;
            }
            else if(charact_data.Length != 17)
            {
                ret = ErrorCode.BLEInvalidDataLen;
            }
            else
            {
                // Byte 0 is never read, and fields start at index 1. In the WDualB layout, eight
                // 2-byte words give 1 + 8 × 2 = 17, so the last read ends at index 16. The same
                // cursor is reused by the SPB20 block below, which never runs in the same call
                // because the type tests exclude each other.
                int i = 1;
                if(DeviceType == PELSALIADeviceType.WDualB ||
                   DeviceType == PELSALIADeviceType.WDualB_E)
                {
                    WDualBData obj = data as WDualBData;
                    if(obj != null)
                    {
                        // Every WDualB field here is read with the SwapAndGet helpers. GetCharact2
                        // writes the same fields back with the matching GetSwappedBytesFrom
                        // helpers, in the same order.
                        ushort Setup_VEoc = BLEConverter.SwapAndGetUInt16(charact_data, i);
                        i += 2;
                        ushort Setup_VLB = BLEConverter.SwapAndGetUInt16(charact_data, i);
                        i += 2;
                        ushort Setup_VELB = BLEConverter.SwapAndGetUInt16(charact_data, i);
                        i += 2;
                        ushort Setup_LoadMode_PELSALIA = BLEConverter.SwapAndGetUInt16(charact_data, i);
                        i += 2;
                        ushort Setup_Vnight = BLEConverter.SwapAndGetUInt16(charact_data, i);
                        i += 2;
                        // The only signed word in this frame. It is checked against a Range<short>
                        // and stored through the .bytes member of obj.Setup_Tabs rather than as a
                        // plain field.
                        short Setup_Tabs = BLEConverter.SwapAndGetInt16(charact_data, i);
                        i += 2;
                        ushort VExitFloat = BLEConverter.SwapAndGetUInt16(charact_data, i);
                        i += 2;
                        ushort VLowBatt2 = BLEConverter.SwapAndGetUInt16(charact_data, i);
                        i += 2;

                        /* This if needed for simulation pourposes only */
                        if(AppDef.SIMULATE_DATA_OUT_OF_RANGES)
                        {
                            // These overrides are applied before the range checks so that the
                            // limiting path runs. For example, VEoc 12 is past the 10 given to
                            // RANGE_SETUP_VEOC, and VELB 199 is past its 7.
                            Setup_VEoc = 12;
                            Setup_VLB = 16;
                            Setup_VELB = 199;
                            Setup_LoadMode_PELSALIA = 100;
                            Setup_Vnight = 100;
                            Setup_Tabs = 100;
                            VExitFloat = 100;
                            VLowBatt2 = 100;
                        }

                        // Logs the received values before any limiting. A second line further down
                        // shows the adjusted values, but only when some check failed.
                        string strDebug = string.Format("Charact 2. VEoc: {0}, VLB: {1}, VELB: {2}, LoadMode: {3}, VNight: {4}, Tabs: {5}, VExitFloat: {6} VLowBatt2: {7}",
                                                        Setup_VEoc, Setup_VLB, Setup_VELB, Setup_LoadMode_PELSALIA, Setup_Vnight, Setup_Tabs, VExitFloat, VLowBatt2);
                        LOGUtils.Log(TAG, strDebug, AppDef.VerbD);

                        // Records only whether any check failed. It is never returned, and only
                        // decides whether the warning and the second debug line are logged.
                        ErrorCode err = ErrorCode.Success;

                        // The checks are independent of each other. Every field is tested and
                        // limited even after an earlier one fails, so several fields can be
                        // corrected in one frame.
                        if(!RANGE_SETUP_VEOC.IsInRange(Setup_VEoc))
                        {
                            RANGE_SETUP_VEOC.Limit(ref Setup_VEoc);
                            err = ErrorCode.ValueOutOfRange;
                        }

                        if(!RANGE_SETUP_VLB.IsInRange(Setup_VLB))
                        {
                            RANGE_SETUP_VLB.Limit(ref Setup_VLB);
                            err = ErrorCode.ValueOutOfRange;
                        }

                        if(!RANGE_SETUP_VELB.IsInRange(Setup_VELB))
                        {
                            RANGE_SETUP_VELB.Limit(ref Setup_VELB);
                            err = ErrorCode.ValueOutOfRange;
                        }

                        if(!RANGE_SETUP_LOADMODE_WDB.IsInRange(Setup_LoadMode_PELSALIA))
                        {
                            RANGE_SETUP_LOADMODE_WDB.Limit(ref Setup_LoadMode_PELSALIA);
                            err = ErrorCode.ValueOutOfRange;
                        }

                        if(!RANGE_SETUP_VNIGHT_WDB.IsInRange(Setup_Vnight))
                        {
                            RANGE_SETUP_VNIGHT_WDB.Limit(ref Setup_Vnight);
                            err = ErrorCode.ValueOutOfRange;
                        }

                        if(!RANGE_SETUP_TABS.IsInRange(Setup_Tabs))
                        {
                            RANGE_SETUP_TABS.Limit(ref Setup_Tabs);
                            err = ErrorCode.ValueOutOfRange;
                        }

                        if(!RANGE_VEXITFLOAT.IsInRange(VExitFloat))
                        {
                            RANGE_VEXITFLOAT.Limit(ref VExitFloat);
                            err = ErrorCode.ValueOutOfRange;
                        }

                        if(!RANGE_VLOWBATTERY2.IsInRange(VLowBatt2))
                        {
                            RANGE_VLOWBATTERY2.Limit(ref VLowBatt2);
                            err = ErrorCode.ValueOutOfRange;
                        }

                        if(err == ErrorCode.ValueOutOfRange)
                        {
                            LOGUtils.Log(TAG, "Some field was out of range.", AppDef.VerbW);
                            strDebug = string.Format("Charact 2 New values. VEoc: {0}, VLB: {1}, VELB: {2}, LoadMode: {3}, VNight: {4}, Tabs: {5}, VExitFloat: {6} VLowBatt2: {7}",
                                                        Setup_VEoc, Setup_VLB, Setup_VELB, Setup_LoadMode_PELSALIA, Setup_Vnight, Setup_Tabs, VExitFloat, VLowBatt2);
                            LOGUtils.Log(TAG, strDebug, AppDef.VerbD);
                        }

                        // Values are stored after limiting, so the holder never keeps the raw
                        // out-of-range reading. Setup_Tabs goes into its .bytes member, and the
                        // other seven are plain assignments.
                        obj.Setup_VEoc = Setup_VEoc;
                        obj.Setup_VLB = Setup_VLB;
                        obj.Setup_VELB = Setup_VELB;
                        obj.Setup_LoadMode_PELSALIA = Setup_LoadMode_PELSALIA;
                        obj.Setup_Vnight = Setup_Vnight;
                        obj.Setup_Tabs.bytes = Setup_Tabs;
                        obj.VExitFloat = VExitFloat;
                        obj.VLowBatt2 = VLowBatt2;
                    }
                }

                // The SPB20 layout matches WDualB for the first three words (indices 1 to 6).
                // After that, two single bytes take the place of the LoadMode word, VNight stays
                // at 9-10, and the three version words take the slots WDualB uses for Tabs,
                // VExitFloat and VLowBatt2 (11 to 16).
                if(DeviceType == PELSALIADeviceType.SPB20)
                {
                    SPB20Data obj = data as SPB20Data;
                    if(obj != null)
                    {
                        ushort Setup_VEoc = BLEConverter.SwapAndGetUInt16(charact_data, i);
                        i += 2;
                        ushort Setup_VLB = BLEConverter.SwapAndGetUInt16(charact_data, i);
                        i += 2;
                        ushort Setup_VELB = BLEConverter.SwapAndGetUInt16(charact_data, i);
                        i += 2;
                        // charact_data[i++] reads the byte at i and then advances by one. Byte 7
                        // becomes LoadMode and byte 8 becomes AuxMode.
                        byte Setup_LoadMode_SPB20 = charact_data[i++];
                        byte Setup_AuxMode_SPB20 = charact_data[i++];
                        ushort Setup_VNight = BLEConverter.SwapAndGetUInt16(charact_data, i);
                        i += 2;
                        // The bootloader, hardware and firmware words are logged and stored
                        // without any range check.
                        ushort BootloaderVersion = BLEConverter.SwapAndGetUInt16(charact_data, i);
                        i += 2;
                        ushort HardwareVersion = BLEConverter.SwapAndGetUInt16(charact_data, i);
                        i += 2;
                        ushort FWVersion = BLEConverter.SwapAndGetUInt16(charact_data, i);
                        i += 2;

                        /* This if needed for simulation pourposes only */
                        if(AppDef.SIMULATE_DATA_OUT_OF_RANGES)
                        {
                            // Only five of the six checked fields get simulated values. AuxMode
                            // keeps the value that was received.
                            Setup_VEoc = 12;
                            Setup_VLB = 16;
                            Setup_VELB = 199;
                            Setup_LoadMode_SPB20 = 100;
                            Setup_VNight = 100;
                        }

                        string strDebug =
                            string.Format("Charact 2. VEoc: {0}, VLB: {1}, VELB: {2}, LoadMode: {3}, AuxMode: {4}, VNight: {5}",
                                            Setup_VEoc, Setup_VLB, Setup_VELB, Setup_LoadMode_SPB20, Setup_AuxMode_SPB20, Setup_VNight);

                        LOGUtils.Log(TAG, strDebug, AppDef.VerbD);

                        strDebug =
                            string.Format("Charact 2. FW vers: {0}, HW vers: {1}, Bootloader vers: {2}",
                                            FWVersion, HardwareVersion, BootloaderVersion);
                        LOGUtils.Log(TAG, strDebug, AppDef.VerbD);

                        ErrorCode err = ErrorCode.Success;

                        if(!RANGE_SETUP_VEOC.IsInRange(Setup_VEoc))
                        {
                            RANGE_SETUP_VEOC.Limit(ref Setup_VEoc);
                            err = ErrorCode.ValueOutOfRange;
                        }

                        if(!RANGE_SETUP_VLB.IsInRange(Setup_VLB))
                        {
                            RANGE_SETUP_VLB.Limit(ref Setup_VLB);
                            err = ErrorCode.ValueOutOfRange;
                        }

                        if(!RANGE_SETUP_VELB.IsInRange(Setup_VELB))
                        {
                            RANGE_SETUP_VELB.Limit(ref Setup_VELB);
                            err = ErrorCode.ValueOutOfRange;
                        }

                        // SPB20 uses its own LoadMode and VNight ranges, separate from the WDualB
                        // ones. It also has an AuxMode check, which WDualB lacks, and no Tabs,
                        // VExitFloat or VLowBatt2 checks.
                        if(!RANGE_SETUP_LOADMODE_SPB20.IsInRange(Setup_LoadMode_SPB20))
                        {
                            RANGE_SETUP_LOADMODE_SPB20.Limit(ref Setup_LoadMode_SPB20);
                            err = ErrorCode.ValueOutOfRange;
                        }

                        if(!RANGE_SETUP_AUXMODE.IsInRange(Setup_AuxMode_SPB20))
                        {
                            RANGE_SETUP_AUXMODE.Limit(ref Setup_AuxMode_SPB20);
                            err = ErrorCode.ValueOutOfRange;
                        }

                        if(!RANGE_SETUP_VNIGHT_SPB20.IsInRange(Setup_VNight))
                        {
                            RANGE_SETUP_VNIGHT_SPB20.Limit(ref Setup_VNight);
                            err = ErrorCode.ValueOutOfRange;
                        }

                        if(err == ErrorCode.ValueOutOfRange)
                        {
                            LOGUtils.Log(TAG, "Some fields are out of range.", AppDef.VerbW);
                            strDebug = string.Format("Charact 2 new values. VEoc: {0}, VLB: {1}, VELB: {2}, LoadMode: {3}, AuxMode: {4}, VNight: {5}",
                                                        Setup_VEoc, Setup_VLB, Setup_VELB, Setup_LoadMode_SPB20, Setup_AuxMode_SPB20, Setup_VNight);
                            LOGUtils.Log(TAG, strDebug, AppDef.VerbD);

                            strDebug =
                                string.Format("Charact 2 new values. FW vers: {0}, HW vers: {1}, Bootloader vers: {2}",
                                                FWVersion, HardwareVersion, BootloaderVersion);
                            LOGUtils.Log(TAG, strDebug, AppDef.VerbD);
                        }

                        // Setup_Vnight is the base-class field shared with WDualB. The version
                        // words are copied unchanged from the frame.
                        obj.Setup_VEoc = Setup_VEoc;
                        obj.Setup_VLB = Setup_VLB;
                        obj.Setup_VELB = Setup_VELB;
                        obj.Setup_LoadMode_SPB20 = Setup_LoadMode_SPB20;
                        obj.Setup_AuxMode_SPB20 = Setup_AuxMode_SPB20;
                        obj.Setup_Vnight = Setup_VNight;
                        obj.HardwareVersion = HardwareVersion;
                        obj.BootloaderVersion = BootloaderVersion;
                        obj.FWVersion = FWVersion;
                    }
                }

                ret = ErrorCode.Success;
            }

            return ret;
        }

        /// <summary>
        /// Decodes characteristic 3, which uses one layout for all device types. Unlike the other
        /// decoders, it writes straight into the common base through data, with no type test or
        /// cast. Three signed 4-byte values and two 2-byte values fill indices 1 to 16. It returns
        /// NullObject, BLEInvalidDataLen for any length other than 17, or Success.
        /// </summary>
        public ErrorCode UpdateCharact3(byte[] charact_data)
        {
            ErrorCode ret = ErrorCode.Unknown;

            if(charact_data == null)
            {
                ret = ErrorCode.NullObject;
            }
            else if(charact_data.Length != 17)
            {
                ret = ErrorCode.BLEInvalidDataLen;
            }
            else
            {
                int i = 1;
                // Offsets are WhInBatt 1-4, WhPan 5-8, WhLoad 9-12, NCicli 13-14 and NLowBattery
                // 15-16.
                int WhInBatt = BLEConverter.SwapAndGetInt32(charact_data, i);
                i += 4;
                int WhPan = BLEConverter.SwapAndGetInt32(charact_data, i);
                i += 4;
                int WhLoad = BLEConverter.SwapAndGetInt32(charact_data, i);
                i += 4;
                ushort NCicli = BLEConverter.SwapAndGetUInt16(charact_data, i);
                i += 2;
                ushort NLowBattery = BLEConverter.SwapAndGetUInt16(charact_data, i);
                i += 2;

                /* This if needed for simulation pourposes only */
                if(AppDef.SIMULATE_DATA_OUT_OF_RANGES)
                {
                    // Int32.MinValue is below the 0 given to each Wh range, and 0xFFFF is above
                    // the 255 of RANGE_NLOWBATT. NCicli 0 stays inside its range, so four of the
                    // five fields take the limiting path.
                    WhInBatt = Int32.MinValue;
                    WhPan = Int32.MinValue;
                    WhLoad = Int32.MinValue;
                    NCicli = 0;
                    NLowBattery = 0xFFFF;
                }

                string strDebug = string.Format("Charact 3. WhInBatt: {0}, WhPan: {1}, WhLoad: {2}, NCicli: {3}, NLowBattery: {4}",
                                                WhInBatt, WhPan, WhLoad, NCicli, NLowBattery);
                LOGUtils.Log(TAG, strDebug, AppDef.VerbD);

                ErrorCode err = ErrorCode.Success;

                if(!RANGE_WHINBATT.IsInRange(WhInBatt))
                {
                    RANGE_WHINBATT.Limit(ref WhInBatt);
                    err = ErrorCode.ValueOutOfRange;
                }

                if(!RANGE_WHPAN.IsInRange(WhPan))
                {
                    RANGE_WHPAN.Limit(ref WhPan);
                    err = ErrorCode.ValueOutOfRange;
                }

                if(!RANGE_WHLOAD.IsInRange(WhLoad))
                {
                    RANGE_WHLOAD.Limit(ref WhLoad);
                    err = ErrorCode.ValueOutOfRange;
                }

                if(!RANGE_NCICLI.IsInRange(NCicli))
                {
                    RANGE_NCICLI.Limit(ref NCicli);
                    err = ErrorCode.ValueOutOfRange;
                }

                if(!RANGE_NLOWBATT.IsInRange(NLowBattery))
                {
                    RANGE_NLOWBATT.Limit(ref NLowBattery);
                    err = ErrorCode.ValueOutOfRange;
                }

                if(err == ErrorCode.ValueOutOfRange)
                {
                    LOGUtils.Log(TAG, "Some fields are out of range.", AppDef.VerbW);
                    strDebug = string.Format("Charact 3 new values. WhInBatt: {0}, WhPan: {1}, WhLoad: {2}, NCicli: {3}, NLowBattery: {4}",
                                                WhInBatt, WhPan, WhLoad, NCicli, NLowBattery);
                    LOGUtils.Log(TAG, strDebug, AppDef.VerbD);
                }

                // These fields live on the common base, which is why no subtype cast is needed
                // here.
                data.WhInBatt = WhInBatt;
                data.WhPan = WhPan;
                data.WhLoad = WhLoad;
                data.NCicli = NCicli;
                data.NLowBattery = NLowBattery;

                //SIMULATION
                if(AppDef.SIMULATE_BLE_CHARGE_TO_LOADANDBATTERY1)
                {
                    // These overrides run after the stores, so they replace the received and
                    // limited values in data. If both flags are set, the second block wins,
                    // leaving WhPan 0, WhLoad 20 and WhInBatt 0.
                    data.WhPan = 200;
                    data.WhLoad = 20;
                    data.WhInBatt = 100;
                }
                if(AppDef.SIMULATE_BLE_BATTERY1_TO_LOAD)
                {
                    data.WhPan = 0;
                    data.WhLoad = 20;
                    data.WhInBatt = 0;
                }


                ret = ErrorCode.Success;
            }

            return ret;
        }

        /// <summary>
        /// Decodes characteristic 4: event counters followed by fields that differ by type. It uses
        /// the same null and 17-byte checks as UpdateCharact2, and the same rule of returning
        /// Success after limiting. SPB_LS and Unknown devices store nothing.
        /// </summary>
        public ErrorCode UpdateCharact4(byte[] charact_data)
        {
            ErrorCode ret = ErrorCode.Unknown;

            if(charact_data == null)
            {
                ret = ErrorCode.NullObject;
            }
            else if(charact_data.Length != 17)
            {
                ret = ErrorCode.BLEInvalidDataLen;
            }
            else
            {
                int i = 1;
                if(_type == PELSALIADeviceType.WDualB ||
                   _type == PELSALIADeviceType.WDualB_E)
                {
                    WDualBData obj = data as WDualBData;
                    if(obj != null)
                    {
                        ushort NOverLoad = BLEConverter.SwapAndGetUInt16(charact_data, i);
                        i += 2;
                        ushort NOverTemp = BLEConverter.SwapAndGetUInt16(charact_data, i);
                        i += 2;
                        ushort NOverVolt = BLEConverter.SwapAndGetUInt16(charact_data, i);
                        i += 2;
                        ushort NContatore = BLEConverter.SwapAndGetUInt16(charact_data, i);
                        i += 2;
                        ushort Setup_VEocBatt2 = BLEConverter.SwapAndGetUInt16(charact_data, i);
                        i += 2;
                        // AhCap, TyBat and DVdt fill bytes 11 to 16. They are read only to move
                        // the cursor and are neither checked nor stored. The two unsigned ones use
                        // BitConverter, whose byte order is the platform's native order, rather
                        // than the swap helper used for their neighbours.
                        UInt16 Setup_AhCap = BitConverter.ToUInt16(charact_data, i);
                        i += 2;
                        UInt16 Setup_TyBat = BitConverter.ToUInt16(charact_data, i);
                        i += 2;
                        short Setup_DVdt = BLEConverter.SwapAndGetInt16(charact_data, i);
                        i += 2;

                        /* This if needed for simulation pourposes only */
                        if(AppDef.SIMULATE_DATA_OUT_OF_RANGES)
                        {
                            NOverLoad = UInt16.MaxValue;
                            NOverTemp = UInt16.MaxValue;
                            NOverVolt = UInt16.MaxValue;
                            NContatore = UInt16.MaxValue;
                            Setup_VEocBatt2 = UInt16.MaxValue;
                        }

                        string strDebug =
                            string.Format("Charact 4. NOverLoad: {0}, NOverTemp: {1}, NOverVolt: {2}, NContatore: {3}, Setup_VEocBatt2: {4}",
                                            NOverLoad, NOverTemp, NOverVolt, NContatore, Setup_VEocBatt2);
                        LOGUtils.Log(TAG, strDebug, AppDef.VerbD);

                        ErrorCode err = ErrorCode.Success;

                        if(!RANGE_NOVERLOAD.IsInRange(NOverLoad))
                        {
                            RANGE_NOVERLOAD.Limit(ref NOverLoad);
                            err = ErrorCode.ValueOutOfRange;
                        }

                        if(!RANGE_NOVERTEMP.IsInRange(NOverTemp))
                        {
                            RANGE_NOVERTEMP.Limit(ref NOverTemp);
                            err = ErrorCode.ValueOutOfRange;
                        }

                        if(!RANGE_NOVERVOLT.IsInRange(NOverVolt))
                        {
                            RANGE_NOVERVOLT.Limit(ref NOverVolt);
                            err = ErrorCode.ValueOutOfRange;
                        }

                        if(!RANGE_CONTATORE.IsInRange(NContatore))
                        {
                            RANGE_CONTATORE.Limit(ref NContatore);
                            err = ErrorCode.ValueOutOfRange;
                        }

                        // The simulated UInt16.MaxValue (65535) falls well outside the 0-to-10
                        // span, so this field is limited under simulation.
                        if(!RANGE_SETUP_VEOCBATT2.IsInRange(Setup_VEocBatt2))
                        {
                            RANGE_SETUP_VEOCBATT2.Limit(ref Setup_VEocBatt2);
                            err = ErrorCode.ValueOutOfRange;
                        }

                        if(err == ErrorCode.ValueOutOfRange)
                        {
                            LOGUtils.Log(TAG, "Some fields are out of range.", AppDef.VerbW);
                            strDebug =
                                string.Format("Charact 4 new values. NOverLoad: {0}, NOverTemp: {1}, NOverVolt: {2}, NContatore: {3}, Setup_VEocBatt2: {4}",
                                                NOverLoad, NOverTemp, NOverVolt, NContatore, Setup_VEocBatt2);
                            LOGUtils.Log(TAG, strDebug, AppDef.VerbD);
                        }

                        // Only the five checked fields are stored. The three trailing fields read
                        // above are discarded here, and GetCharact4 leaves their bytes at zero.
                        obj.NOverLoad = NOverLoad;
                        obj.NOverTemp = NOverTemp;
                        obj.NOverVolt = NOverVolt;
                        obj.NContatore = NContatore;
                        obj.Setup_VEocBatt2 = Setup_VEocBatt2;
                    }
                }

                if(_type == PELSALIADeviceType.SPB20)
                {
                    SPB20Data obj = data as SPB20Data;
                    if(obj != null)
                    {
                        // SPB20 layout: four counters at 1 to 8, SensorActivity at 9-10, reserved
                        // words at 11-12 and 13-14, a reserved byte at 15, and Flag_Service_Cmd as
                        // the last byte at index 16.
                        ushort NOverLoad = BLEConverter.SwapAndGetUInt16(charact_data, i);
                        i += 2;
                        ushort NOverTemp = BLEConverter.SwapAndGetUInt16(charact_data, i);
                        i += 2;
                        ushort NOverVolt = BLEConverter.SwapAndGetUInt16(charact_data, i);
                        i += 2;
                        ushort NContatore = BLEConverter.SwapAndGetUInt16(charact_data, i);
                        i += 2;
                        // Read with BitConverter rather than the swap helper, so SensorActivity
                        // keeps the platform's byte order. It is logged and stored without a range
                        // check.
                        ushort SensorActivity = BitConverter.ToUInt16(charact_data, i);
                        i += 2;
                        UInt16 RESERVED_POINT8_16 = BitConverter.ToUInt16(charact_data, i);
                        i += 2;
                        UInt16 RESERVED_POINT8_18 = BitConverter.ToUInt16(charact_data, i);
                        i += 2;
                        byte RESERVED_POINT8_20 = charact_data[i];
                        i += 1;
                        // Convert.ToByte on a byte returns it unchanged. Flag_Service_Cmd is
                        // stored unchecked, and it is the only non-counter field that GetCharact4
                        // writes back.
                        byte Flag_Service_Cmd = Convert.ToByte(charact_data[i]);
                        i += 1;

                        /* This if needed for simulation pourposes only */
                        if(AppDef.SIMULATE_DATA_OUT_OF_RANGES)
                        {
                            NOverLoad = UInt16.MaxValue;
                            NOverTemp = UInt16.MaxValue;
                            NOverVolt = UInt16.MaxValue;
                            NContatore = UInt16.MaxValue;
                        }

                        string strDebug =
                            string.Format("Charact 4. NOverLoad: {0}, NOverTemp: {1}, NOverVolt: {2}, NContatore: {3}, SensorActivity: {4}",
                                            NOverLoad, NOverTemp, NOverVolt, NContatore, SensorActivity);
                        LOGUtils.Log(TAG, strDebug, AppDef.VerbD);

                        ErrorCode err = ErrorCode.Success;

                        // Only the four counters are range-checked for SPB20. SensorActivity and
                        // Flag_Service_Cmd bypass the checks.
                        if(!RANGE_NOVERLOAD.IsInRange(NOverLoad))
                        {
                            RANGE_NOVERLOAD.Limit(ref NOverLoad);
                            err = ErrorCode.ValueOutOfRange;
                        }

                        if(!RANGE_NOVERTEMP.IsInRange(NOverTemp))
                        {
                            RANGE_NOVERTEMP.Limit(ref NOverTemp);
                            err = ErrorCode.ValueOutOfRange;
                        }

                        if(!RANGE_NOVERVOLT.IsInRange(NOverVolt))
                        {
                            RANGE_NOVERVOLT.Limit(ref NOverVolt);
                            err = ErrorCode.ValueOutOfRange;
                        }

                        if(!RANGE_CONTATORE.IsInRange(NContatore))
                        {
                            RANGE_CONTATORE.Limit(ref NContatore);
                            err = ErrorCode.ValueOutOfRange;
                        }

                        if(err == ErrorCode.ValueOutOfRange)
                        {
                            LOGUtils.Log(TAG, "Some fields are out of range.", AppDef.VerbW);
                            strDebug =
                                string.Format("Charact 4 new values. NOverLoad: {0}, NOverTemp: {1}, NOverVolt: {2}, NContatore: {3}, SensorActivity: {4}",
                                                NOverLoad, NOverTemp, NOverVolt, NContatore, SensorActivity);
                            LOGUtils.Log(TAG, strDebug, AppDef.VerbD);
                        }

                        obj.NOverLoad = NOverLoad;
                        obj.NOverTemp = NOverTemp;
                        obj.NOverVolt = NOverVolt;
                        obj.NContatore = NContatore;
                        obj.SensorActivity = SensorActivity;
                        obj.Flag_Service_Cmd = Flag_Service_Cmd;
                    }
                }

                ret = ErrorCode.Success;
            }

            return ret;
        }

        /// <summary>
        /// Decodes the SPB20 user profile. The 8-byte value at indices 1 to 8 goes into
        /// SPB20UP.bytes. The four 2-byte Auto values at 9 to 16 are read but discarded, and
        /// GetCharact5_SPB20 leaves those bytes zero. Nothing is range-checked. With a holder that
        /// is not SPB20Data, nothing is stored, but the log line and Success still follow.
        /// </summary>
        public ErrorCode UpdateCharact5_SPB20(byte[] charact_data)
        {
            ErrorCode ret = ErrorCode.Unknown;

            if(charact_data == null)
            {
                ret = ErrorCode.NullObject;
            }
            else if(charact_data.Length != 17)
            {
                ret = ErrorCode.BLEInvalidDataLen;
            }
            else
            {
                int i = 1;
                // Uses the 64-bit swap helper, which pairs with GetSwappedBytesFromUInt64 in the
                // encoder.
                UInt64 spb20_UP = BLEConverter.SwapAndGetUInt64(charact_data, i);
                i += 8;
                UInt16 SPB20_Auto_Autonomy = BitConverter.ToUInt16(charact_data, i);
                i += 2;
                UInt16 SPB20_Auto_Selfconsumption = BitConverter.ToUInt16(charact_data, i);
                i += 2;
                UInt16 SPB20_Auto_BatteryProtection = BitConverter.ToUInt16(charact_data, i);
                i += 2;
                UInt16 SPB20_Auto_FV = BitConverter.ToUInt16(charact_data, i);
                i += 2;

                SPB20Data obj = data as SPB20Data;
                if(obj != null)
                {
                    obj.SPB20UP.bytes = spb20_UP;
                }

                string strDebug =
                    string.Format("Charact 5. SPB20 UserProfile: {0}", spb20_UP);
                LOGUtils.Log(TAG, strDebug, AppDef.VerbD);

                ret = ErrorCode.Success;
            }

            return ret;
        }

        /// <summary>
        /// Decodes the frame holding ICharge, VPan, ILoad, TInt, VBat1, TBat and, for WDualB, VBat2
        /// and a flag word. It uses the same null and 17-byte checks as the other 17-byte decoders,
        /// and returns Success even after limiting. Only the WDualB variants and SPB20 are handled;
        /// other types store nothing.
        /// </summary>
        public ErrorCode UpdateCharactData0(byte[] charact_data)
        {
            ErrorCode ret = ErrorCode.Unknown;

            if(charact_data == null)
            {
                ret = ErrorCode.NullObject;
            }
            else if(charact_data.Length != 17)
            {
                ret = ErrorCode.BLEInvalidDataLen;
            }
            else
            {
                int i = 1;
                if(_type == PELSALIADeviceType.WDualB ||
                   _type == PELSALIADeviceType.WDualB_E)
                {
                    WDualBData obj = data as WDualBData;
                    if(obj != null)
                    {
                        ushort ICharge = BLEConverter.SwapAndGetUInt16(charact_data, i);
                        i += 2;
                        ushort VPan = BLEConverter.SwapAndGetUInt16(charact_data, i);
                        i += 2;
                        ushort ILoad = BLEConverter.SwapAndGetUInt16(charact_data, i);
                        i += 2;
                        // The fourth word is read into Setup_ExVeoc, but it is checked with
                        // RANGE_TINT, logged under the TInt label and stored in obj.TInt. Only the
                        // local variable's name differs from where the value ends up.
                        ushort Setup_ExVeoc = BLEConverter.SwapAndGetUInt16(charact_data, i);
                        i += 2;
                        ushort VBat1 = BLEConverter.SwapAndGetUInt16(charact_data, i);
                        i += 2;
                        ushort VBat2 = BLEConverter.SwapAndGetUInt16(charact_data, i);
                        i += 2;
                        ushort TBat = BLEConverter.SwapAndGetUInt16(charact_data, i);
                        i += 2;
                        // Signed flag word at 15-16. It is stored through FlagService1.bytes, not
                        // as a plain number.
                        short Flag1 = BLEConverter.SwapAndGetInt16(charact_data, i);
                        i += 2;

                        string strDebug =
                            string.Format("Charact Data 0. ICharge: {0}, VPan: {1}, ILoad: {2}, TInt: {3}, VBat1: {4}, VBat2: {5}, TBat: {6}, Flag1: {7}",
                                        ICharge, VPan, ILoad, Setup_ExVeoc, VBat1, VBat2, TBat, Flag1);
                        LOGUtils.Log(TAG, strDebug, AppDef.VerbD);

                        ErrorCode err = ErrorCode.Success;

                        if(!RANGE_ICHARGE.IsInRange(ICharge))
                        {
                            RANGE_ICHARGE.Limit(ref ICharge);
                            err = ErrorCode.ValueOutOfRange;
                        }

                        if(!RANGE_VPAN.IsInRange(VPan))
                        {
                            RANGE_VPAN.Limit(ref VPan);
                            err = ErrorCode.ValueOutOfRange;
                        }

                        if(!RANGE_ILOAD.IsInRange(ILoad))
                        {
                            RANGE_ILOAD.Limit(ref ILoad);
                            err = ErrorCode.ValueOutOfRange;
                        }

                        if(!RANGE_TINT.IsInRange(Setup_ExVeoc))
                        {
                            RANGE_TINT.Limit(ref Setup_ExVeoc);
                            err = ErrorCode.ValueOutOfRange;
                        }

                        if(!RANGE_VBAT1.IsInRange(VBat1))
                        {
                            RANGE_VBAT1.Limit(ref VBat1);
                            err = ErrorCode.ValueOutOfRange;
                        }

                        if(!RANGE_VBAT2.IsInRange(VBat2))
                        {
                            RANGE_VBAT2.Limit(ref VBat2);
                            err = ErrorCode.ValueOutOfRange;
                        }

                        if(!RANGE_TBAT.IsInRange(TBat))
                        {
                            RANGE_TBAT.Limit(ref TBat);
                            err = ErrorCode.ValueOutOfRange;
                        }

                        if(!RANGE_FLAG1.IsInRange(Flag1))
                        {
                            RANGE_FLAG1.Limit(ref Flag1);
                            err = ErrorCode.ValueOutOfRange;
                        }

                        // Unlike UpdateCharact2, only the warning is logged here. The debug line
                        // above already holds the received values, and the limited values are not
                        // logged again.
                        if(err == ErrorCode.ValueOutOfRange)
                        {
                            LOGUtils.Log(TAG, "Some fields are out of range.", AppDef.VerbW);
                        }

                        obj.ICharge = ICharge;
                        obj.VPan = VPan;
                        obj.ILoad = ILoad;
                        obj.TInt = Setup_ExVeoc;
                        obj.VBat1 = VBat1;
                        obj.VBat2 = VBat2;
                        obj.TBat = TBat;
                        obj.FlagService1.bytes = Flag1;

                        //Simulation to test VABatteria verde
                        if(AppDef.SIMULATE_BLE_CHARGE_TO_LOADANDBATTERY1)
                        {
                            // These overrides are applied after storing. For WDualB,
                            // GetConvertedICharge gives 600 × 0.008 = 4.8 and GetConvertedILoad
                            // gives 300 × 0.004 = 1.2. GetConvertedVBat1 gives 2400 × 0.02 = 48,
                            // and GetConvertedVBat2 gives 1900 × 0.02 = 38.
                            obj.ICharge = 600;
                            obj.ILoad = 300;
                            obj.VBat1 = 2400;
                            obj.VBat2 = 1900;
                        }
                        if(AppDef.SIMULATE_BLE_BATTERY1_TO_LOAD)
                        {
                            // With ICharge 100 and ILoad 600, the converted readings are 0.8 and
                            // 2.4, the reverse of the block above. If both flags are set, this
                            // block runs last and wins.
                            obj.ICharge = 100;
                            obj.ILoad = 600;
                            obj.VBat1 = 2400;
                            obj.VBat2 = 1900;
                        }
                    }
                }

                if(_type == PELSALIADeviceType.SPB20)
                {
                    SPB20Data obj = data as SPB20Data;
                    if(obj != null)
                    {
                        // SPB20 layout: five words at 1 to 10, two reserved bytes at 11 and 12,
                        // TBat at 13-14, and a reserved word at 15-16. This frame has no VBat2 and
                        // no flag word for SPB20.
                        ushort ICharge = BLEConverter.SwapAndGetUInt16(charact_data, i);
                        i += 2;
                        ushort VPan = BLEConverter.SwapAndGetUInt16(charact_data, i);
                        i += 2;
                        ushort ILoad = BLEConverter.SwapAndGetUInt16(charact_data, i);
                        i += 2;
                        ushort Setup_ExVeoc = BLEConverter.SwapAndGetUInt16(charact_data, i);
                        i += 2;
                        ushort VBat1 = BLEConverter.SwapAndGetUInt16(charact_data, i);
                        i += 2;
                        // Convert.ToByte on a byte is a plain copy. Both reserved bytes are read
                        // only to move the cursor.
                        byte RESERVED_POINT0_14_LSB = Convert.ToByte(charact_data[i]);
                        i++;
                        byte RESERVED_POINT0_14_MSB = Convert.ToByte(charact_data[i]);
                        i++;
                        ushort TBat = BLEConverter.SwapAndGetUInt16(charact_data, i);
                        i += 2;
                        // Bytes 15-16 end the 17-byte frame.
                        ushort RESERVED_POINT0_16 = BLEConverter.SwapAndGetUInt16(charact_data, i);
                        i += 2;

                        ErrorCode err = ErrorCode.Success;

                        // These are the same range objects the WDualB branch uses, applied only to
                        // the six SPB20 fields that are stored.
                        if(!RANGE_ICHARGE.IsInRange(ICharge))
                        {
                            RANGE_ICHARGE.Limit(ref ICharge);
                            err = ErrorCode.ValueOutOfRange;
                        }

                        if(!RANGE_VPAN.IsInRange(VPan))
                        {
                            RANGE_VPAN.Limit(ref VPan);
                            err = ErrorCode.ValueOutOfRange;
                        }

                        if(!RANGE_ILOAD.IsInRange(ILoad))
                        {
                            RANGE_ILOAD.Limit(ref ILoad);
                            err = ErrorCode.ValueOutOfRange;
                        }

                        if(!RANGE_TINT.IsInRange(Setup_ExVeoc))
                        {
                            RANGE_TINT.Limit(ref Setup_ExVeoc);
                            err = ErrorCode.ValueOutOfRange;
                        }

                        if(!RANGE_VBAT1.IsInRange(VBat1))
                        {
                            RANGE_VBAT1.Limit(ref VBat1);
                            err = ErrorCode.ValueOutOfRange;
                        }

                        if(!RANGE_TBAT.IsInRange(TBat))
                        {
                            RANGE_TBAT.Limit(ref TBat);
                            err = ErrorCode.ValueOutOfRange;
                        }

                        if(err == ErrorCode.ValueOutOfRange)
                        {
                            LOGUtils.Log(TAG, "Some fields are out of range.", AppDef.VerbW);
                        }

                        obj.ICharge = ICharge;
                        obj.VPan = VPan;
                        obj.ILoad = ILoad;
                        obj.TInt = Setup_ExVeoc;
                        obj.VBat1 = VBat1;
                        obj.TBat = TBat;

                        //Simulate to test VABatteria verde
                        if(AppDef.SIMULATE_BLE_CHARGE_TO_LOADANDBATTERY1)
                        {
                            // With SPB20 factors, GetConvertedICharge gives 600 × 0.01046 = 6.276
                            // and GetConvertedILoad gives 300 × 0.01046 = 3.138. GetConvertedVBat1
                            // gives 2400 × 0.01 = 24.
                            obj.ICharge = 600;
                            obj.ILoad = 300;
                            obj.VBat1 = 2400;
                        }
                        if(AppDef.SIMULATE_BLE_BATTERY1_TO_LOAD)
                        {
                            obj.ICharge = 100;
                            obj.ILoad = 600;
                            obj.VBat1 = 2400;
                        }

                        // This debug line is built from the locals after limiting. It shows the
                        // received values, not the simulation overrides written to obj above.
                        string strDebug =
                            string.Format("Charact Data 0. ICharge: {0}, VPan: {1}, ILoad: {2}, TInt: {3}, VBat1: {4}, TBat: {5}",
                                        ICharge, VPan, ILoad, Setup_ExVeoc, VBat1, TBat);
                        LOGUtils.Log(TAG, strDebug, AppDef.VerbD);
                    }
                }
                ret = ErrorCode.Success;
            }

            return ret;
        }

        /// <summary>
        /// Decodes the status frame: VeoCharge and Flag0 for both families, and Flag2 and TimerOre
        /// for WDualB. Bytes 9 to 16 are reserved and skipped. After storing, FlagService0 is
        /// adjusted so that GetSystemType finds a system bit. It uses the same null, 17-byte and
        /// Success rules as the other decoders; SPB_LS and Unknown store nothing.
        /// </summary>
        public ErrorCode UpdateCharactData1(byte[] charact_data)
        {
            ErrorCode ret = ErrorCode.Unknown;

            if(charact_data == null)
            {
                ret = ErrorCode.NullObject;
            }
            else if(charact_data.Length != 17)
            {
                ret = ErrorCode.BLEInvalidDataLen;
            }
            else
            {
                int i = 1;
                if(_type == PELSALIADeviceType.WDualB ||
                   _type == PELSALIADeviceType.WDualB_E)
                {
                    WDualBData obj = data as WDualBData;
                    if(obj != null)
                    {
                        ushort VeoCharge = BLEConverter.SwapAndGetUInt16(charact_data, i);
                        i += 2;
                        short Flag0 = BLEConverter.SwapAndGetInt16(charact_data, i);
                        i += 2;
                        short Flag2 = BLEConverter.SwapAndGetInt16(charact_data, i);
                        i += 2;
                        ushort TimerOre = BLEConverter.SwapAndGetUInt16(charact_data, i);
                        i += 2;
                        // Skipping the eight reserved bytes leaves i at 17, the frame length.
                        i += 8; //Reserved bytes.

                        ErrorCode err = ErrorCode.Success;

                        if(!RANGE_VEOCHARGE.IsInRange(VeoCharge))
                        {
                            RANGE_VEOCHARGE.Limit(ref VeoCharge);
                            err = ErrorCode.ValueOutOfRange;
                        }

                        if(!RANGE_FLAG0.IsInRange(Flag0))
                        {
                            RANGE_FLAG0.Limit(ref Flag0);
                            err = ErrorCode.ValueOutOfRange;
                        }

                        if(!RANGE_FLAG2.IsInRange(Flag2))
                        {
                            RANGE_FLAG2.Limit(ref Flag2);
                            err = ErrorCode.ValueOutOfRange;
                        }

                        if(!RANGE_TIMERORE.IsInRange(TimerOre))
                        {
                            RANGE_TIMERORE.Limit(ref TimerOre);
                            err = ErrorCode.ValueOutOfRange;
                        }

                        if(err == ErrorCode.ValueOutOfRange)
                        {
                            LOGUtils.Log(TAG, "Some fields are out of range.", AppDef.VerbW);
                        }

                        obj.VEoCharge = VeoCharge;
                        // All three flag words go in through their .bytes members, and TimerOre is
                        // stored as a plain field.
                        obj.FlagService0.bytes = Flag0;
                        obj.FlagService2.bytes = Flag2;
                        obj.TimerOre = TimerOre;

                        // If none of the 12 V, 24 V or 48 V bits (bit0, bit1, bit2) are set, bit0
                        // is forced to 1. GetSystemType then reports System12 rather than
                        // Unknown. The forced bit is held only in memory and is replaced on the
                        // next frame.
                        if(obj.FlagService0.bit0 == 0 &&
                           obj.FlagService0.bit1 == 0 &&
                           obj.FlagService0.bit2 == 0)
                        {
                            //Set PELSALIA 12 by default
                            obj.FlagService0.bit0 = 1;
                        }

                        //Simulate all errors to test icons
                        if(AppDef.SIMULATE_BLE_ALL_WARNINGS)
                        {
                            // Setting bits 3 to 6 makes IsInOvertemp, IsInOverload, IsInLowBattery
                            // and IsInLowLowBattery all return 1 for WDualB devices, because those
                            // methods read exactly these FlagService0 bits. This runs after the 12
                            // V default, so it never affects the system bits.
                            obj.FlagService0.bit3 = 1; //Overtemp
                            obj.FlagService0.bit4 = 1; //Overload
                            obj.FlagService0.bit5 = 1; //LowBattery
                            obj.FlagService0.bit6 = 1; //LowLowBattery
                        }

                        string strDebug =
                            string.Format("Charact Data 1. VeoCharge: {0}, Flag0: {1}, Flag2: {2}, TimerOre: {3}",
                                        VeoCharge, Flag0, Flag2, TimerOre);
                        LOGUtils.Log(TAG, strDebug, AppDef.VerbD);
                    }
                }

                if(_type == PELSALIADeviceType.SPB20)
                {
                    SPB20Data obj = data as SPB20Data;
                    if(obj != null)
                    {
                        ushort VeoCharge = BLEConverter.SwapAndGetUInt16(charact_data, i);
                        i += 2;
                        short Flag0 = BLEConverter.SwapAndGetInt16(charact_data, i);
                        i += 2;
                        // For SPB20, only VeoCharge and Flag0 are kept. The words at 5-6 and 7-8
                        // are read only to move the cursor, and Flag2 and TimerOre are not
                        // touched.
                        ushort RESERVED_POINT1_4 = BLEConverter.SwapAndGetUInt16(charact_data, i);
                        i += 2;
                        ushort RESERVED_POINT1_6 = BLEConverter.SwapAndGetUInt16(charact_data, i);
                        i += 2;
                        i += 8; //Reserved bytes.

                        ErrorCode err = ErrorCode.Success;

                        if(!RANGE_VEOCHARGE.IsInRange(VeoCharge))
                        {
                            RANGE_VEOCHARGE.Limit(ref VeoCharge);
                            err = ErrorCode.ValueOutOfRange;
                        }

                        if(!RANGE_FLAG0.IsInRange(Flag0))
                        {
                            RANGE_FLAG0.Limit(ref Flag0);
                            err = ErrorCode.ValueOutOfRange;
                        }

                        if(err == ErrorCode.ValueOutOfRange)
                        {
                            LOGUtils.Log(TAG, "Some fields are out of range.", AppDef.VerbW);
                        }

                        obj.VEoCharge = VeoCharge;
                        obj.FlagService0.bytes = Flag0;

                        // Same default as the WDualB branch: if bit0, bit1 and bit2 are all clear,
                        // bit0 is set so the system reports as 12 V.
                        if(obj.FlagService0.bit0 == 0 &&
                           obj.FlagService0.bit1 == 0 &&
                           obj.FlagService0.bit2 == 0)
                        {
                            obj.FlagService0.bit0 = 1;
                        }

                        //Simulate all errors to test icons
                        if(AppDef.SIMULATE_BLE_ALL_WARNINGS)
                        {
                            // These are the same four bits as in the WDualB branch. IsIn… reads
                            // them from SPB20's FlagService0 in the same way.
                            obj.FlagService0.bit3 = 1;
                            obj.FlagService0.bit4 = 1;
                            obj.FlagService0.bit5 = 1;
                            obj.FlagService0.bit6 = 1;
                        }

                        string strDebug =
                            string.Format("Charact Data 1. VeoCharge: {0}, Flag0: {1}",
                                          VeoCharge, Flag0);
                        LOGUtils.Log(TAG, strDebug, AppDef.VerbD);
                    }
                }

                ret = ErrorCode.Success;
            }

            return ret;
        }

        /// <summary>
        /// Decodes the SPB_LS logger frame, a packed layout unlike the 17-byte characteristics:
        /// many fields are single bytes, some share a byte, and signs sit in separate bits. It
        /// returns NullObject for null, BLEInvalidDataLen for any length other than
        /// BLEDef.SPBLS_WLOGGER_LEN, and BLEInvalidValue when byte 0 is not 240. Nothing is
        /// range-checked. With a holder that is not SPBLSData, it stores nothing but still returns
        /// Success.
        /// </summary>
        public ErrorCode UpdateWLogger_SPBLS(Byte[] bt_data)
        {
            ErrorCode ret = ErrorCode.Unknown;

            if(bt_data == null)
            {
                ret = ErrorCode.NullObject;
            }
            else if(bt_data.Length != BLEDef.SPBLS_WLOGGER_LEN)
            {
                ret = ErrorCode.BLEInvalidDataLen;
            }
            else if(bt_data[0] != 240)
            {
                ret = ErrorCode.BLEInvalidValue;
            }
            else
            {
                SPBLSData obj = data as SPBLSData;
                if(obj != null)
                {
                    // Bytes 1 to 3 are not read. The reads run from index 4 up to 38, so this
                    // parse relies on SPBLS_WLOGGER_LEN being at least 39.
                    int i = 4; //Jump header bytes.
                    // Bytes 4 to 10 are single-byte values: Setup1, Setup2, NCicli, NLowBattery,
                    // NOverLoad, NOverTemp and VEoCharge. Each is stored at its one-byte width.
                    byte Setup1 = bt_data[i++];
                    byte Setup2 = bt_data[i++];
                    byte NCicli = bt_data[i++];
                    byte NLowBattery = bt_data[i++];
                    byte NOverLoad = bt_data[i++];
                    byte NOverTemp = bt_data[i++];
                    byte VEoCharge = bt_data[i++];
                    // ProgramH and ProgramL, and later RidottaH and RidottaL, each start from
                    // default(HourFlagByte) and take one raw byte through .val. They sit at
                    // indices 11, 12, 37 and 38.
                    HourFlagByte ProgramH = default(HourFlagByte);
                    ProgramH.val = bt_data[i++];
                    HourFlagByte ProgramL = default(HourFlagByte);
                    ProgramL.val = bt_data[i++];
                    ushort NContatore = BLEConverter.SwapAndGetUInt16(bt_data, i);
                    i += 2; //Jump NContatore
                    // Sign and magnitude at 15-16. The top bit of the first byte chooses the sign,
                    // and clear means negative. The remaining 15 bits form the magnitude, high
                    // part first. For example, 0x81 0x02 gives +((0x01 << 8) + 2) = +258, while
                    // 0x01 0x02 gives -258.
                    short WhInBatt = (short)((short)(((bt_data[i] >> 7) & 0x01) == 0 ? -1 : 1) * (((bt_data[i] & 0x7F) << 8) + bt_data[i + 1]));
                    i += 2; //Jump WhInBatt
                    ushort WhLoad = BLEConverter.SwapAndGetUInt16(bt_data, i);
                    i += 2; //Jump WhLoad
                    ushort WhPan = BLEConverter.SwapAndGetUInt16(bt_data, i);
                    i += 2; //Jump WhPan
                    // Byte 21 is split in two. Its low nibble becomes the top four bits of a
                    // 12-bit VPan, and its high nibble becomes FWVersion. For example, 0x3A 0x10
                    // gives VPan (0xA << 8) + 0x10 = 2576 and FWVersion 3.
                    ushort VPan = (ushort)(((bt_data[i] & 0x0F) << 8) + bt_data[i + 1]);
                    byte FWVersion = (byte)((bt_data[i] & 0xF0) >> 4);
                    i += 2; //Jump VPan
                    FlagByte FlagService = default(FlagByte);
                    // Byte 23 becomes FlagService. Its bit6 later decides System12 versus
                    // System24, and other bits feed the IsIn… checks.
                    FlagService.val = bt_data[i];
                    i++;
                    byte TBat = bt_data[i];
                    i++;
                    // TBat was read from index 24. These three increments skip bytes 25 to 27, so
                    // TInt is read from 28.
                    i++;
                    i++;
                    i++;
                    byte TInt = bt_data[i];
                    i++;
                    // Only the low nibble of byte 29 is kept, so the value is 0 to 15. For
                    // example, 0x5B gives 11.
                    byte CurrentHour = (byte)(bt_data[i] & 0x0F);
                    i++;
                    byte VBat1 = bt_data[i];
                    i++;
                    // Bit1 of byte 31 is the sign, and clear means negative. Bit0 of byte 31 plus
                    // byte 32 form a 9-bit magnitude of 0 to 511. For example, 0x01 0x2C gives
                    // -((1 << 8) + 44) = -300.
                    var sign = (((bt_data[i] >> 1) & 0x01) == 0 ? -1 : 1);
                    short ICharge = (short)(sign * (((((bt_data[i] & 0x01) << 8)) + bt_data[i + 1])));
                    i += 2;
                    // Same 9-bit packing as ICharge, but unsigned: bit0 of byte 33 plus byte 34
                    // gives 0 to 511. The mask 0x00000001 equals 0x01.
                    ushort ILoad = (ushort)(((bt_data[i] & 0x00000001) << 8) + bt_data[i + 1]);
                    i += 2; //Jump ICharge & ILoad.
                    // The first skip passes ILoad at 33-34, and this one passes bytes 35-36. That
                    // places RidottaH at 37 and RidottaL at 38.
                    i += 2; //Jump the lasts 2 unused bytes.
                    HourFlagByte RidottaH = default(HourFlagByte);
                    RidottaH.val = bt_data[i];
                    i++;
                    HourFlagByte RidottaL = default(HourFlagByte);
                    RidottaL.val = bt_data[i];
                    i++;

                    obj.Setup1 = Setup1;
                    obj.Setup2 = Setup2;
                    obj.NCicli = NCicli;
                    obj.NLowBattery = NLowBattery;
                    obj.NOverLoad = NOverLoad;
                    obj.NOverTemp = NOverTemp;
                    obj.VEoCharge = VEoCharge;
                    obj.NContatore = NContatore;
                    obj.CurrentHour = CurrentHour;
                    obj.ProgramH = ProgramH;
                    obj.ProgramL = ProgramL;
                    obj.RidottaH = RidottaH;
                    obj.RidottaL = RidottaL;
                    obj.WhInBatt = WhInBatt;
                    obj.WhLoad = WhLoad;
                    obj.WhPan = WhPan;
                    obj.VPan = VPan;
                    obj.VBat1 = VBat1;

                    obj.ILoad = ILoad;
                    // The stored ICharge is the received signed value plus ILoad. For example,
                    // ICharge -300 with ILoad 120 stores -180, which GetConvertedICharge scales by
                    // 0.032 to -5.76.
                    int new_ICharge = ICharge + ILoad;
                    obj.ICharge = new_ICharge;

                    if(AppDef.SIMULATE_BUG_58)
                    {
                        // These overrides are applied after the real values. GetConvertedICharge
                        // then gives 281 × 0.032 = 8.992, and VBat1 173 converts to 13.84 in a
                        // System12 reading or 27.68 in System24.
                        obj.VBat1 = 173;
                        obj.ILoad = 0;
                        obj.ICharge = 281;
                    }

                    // These four are stored after the simulation block, which never changes them.
                    obj.TInt = TInt;
                    obj.TBat = TBat;
                    obj.FlagService = FlagService;
                    obj.FWVersion = FWVersion;
                }

                ret = ErrorCode.Success;
            }

            return ret;
        }

        /// <summary>
        /// Encodes the setup fields into a new 17-byte array, in the layout UpdateCharact2 reads,
        /// using the GetSwappedBytesFrom… helpers. Because the array is created here with 17 bytes,
        /// the null and length tests always lead to the encoding branch. The first three words are
        /// common to all types and the rest depend on type. Any helper failure is returned at once;
        /// otherwise the result is Success, also for types with no branch, where only those three
        /// words are written.
        /// </summary>
        public ErrorCode GetCharact2(out byte[] charact_data)
        {
            ErrorCode ret = ErrorCode.Unknown;

            // new byte[17] is zero-filled, so byte 0 and every slot not written below go out as 0.
            charact_data = new byte[17];

            if(charact_data == null)
            {
                ret = ErrorCode.NullObject;
            }
            else if(charact_data.Length != 17)
            {
                ret = ErrorCode.BLEInvalidDataLen;
            }
            else
            {
                // Starts at index 1, like the decoders, so each field lands where UpdateCharact2
                // reads it.
                int i = 1;
                // Success from each helper gates the next write. The nesting ends early with that
                // helper's code as soon as one fails.
                ret = BLEConverter.GetSwappedBytesFromUInt16(ref charact_data, i, data.Setup_VEoc);
                if(ret == ErrorCode.Success)
                {
                    i += 2;
                    ret = BLEConverter.GetSwappedBytesFromUInt16(ref charact_data, i, data.Setup_VLB);
                    if(ret == ErrorCode.Success)
                    {
                        i += 2;
                        ret = BLEConverter.GetSwappedBytesFromUInt16(ref charact_data, i, data.Setup_VELB);
                        if(ret == ErrorCode.Success)
                        {
                            i += 2;

                            if(_type == PELSALIADeviceType.WDualB ||
                               _type == PELSALIADeviceType.WDualB_E)
                            {
                                WDualBData obj = data as WDualBData;
                                if(obj != null)
                                {
                                    // The WDualB words fill 7-8, 9-10, 11-12, 13-14 and 15-16,
                                    // matching the decode order: LoadMode, Vnight, Tabs,
                                    // VExitFloat, VLowBatt2.
                                    ret = BLEConverter.GetSwappedBytesFromUInt16(ref charact_data, i, obj.Setup_LoadMode_PELSALIA);
                                    if(ret != ErrorCode.Success)
                                    {
                                        return ret;
                                    }
                                    i += 2;
                                    ret = BLEConverter.GetSwappedBytesFromUInt16(ref charact_data, i, obj.Setup_Vnight);
                                    if(ret != ErrorCode.Success)
                                    {
                                        return ret;
                                    }
                                    i += 2;
                                    ret = BLEConverter.GetSwappedBytesFromInt16(ref charact_data, i, obj.Setup_Tabs.bytes);
                                    if(ret != ErrorCode.Success)
                                    {
                                        return ret;
                                    }
                                    i += 2;
                                    ret = BLEConverter.GetSwappedBytesFromUInt16(ref charact_data, i, obj.VExitFloat);
                                    if(ret != ErrorCode.Success)
                                    {
                                        return ret;
                                    }
                                    i += 2;
                                    ret = BLEConverter.GetSwappedBytesFromUInt16(ref charact_data, i, obj.VLowBatt2);
                                    if(ret != ErrorCode.Success)
                                    {
                                        return ret;
                                    }
                                    i += 2;
                                }
                            }

                            if(_type == PELSALIADeviceType.SPB20)
                            {
                                SPB20Data obj = data as SPB20Data;
                                if(obj != null)
                                {
                                    // Single bytes are copied directly to indices 7 and 8. VNight
                                    // then goes to 9-10 from the base field.
                                    charact_data[i++] = obj.Setup_LoadMode_SPB20;
                                    charact_data[i++] = obj.Setup_AuxMode_SPB20;
                                    ret = BLEConverter.GetSwappedBytesFromUInt16(ref charact_data, i, data.Setup_Vnight);
                                    if(ret != ErrorCode.Success)
                                    {
                                        return ret;
                                    }
                                    i += 2;
                                    // Skips the bootloader slot (11-12) and the hardware slot
                                    // (13-14), which stay zero, so FWVersion lands at 15-16 as
                                    // UpdateCharact2 expects.
                                    i += 2;
                                    i += 2;
                                    ret = BLEConverter.GetSwappedBytesFromUInt16(ref charact_data, i, obj.FWVersion);
                                    if(ret != ErrorCode.Success)
                                    {
                                        return ret;
                                    }
                                    i += 2;
                                }
                            }
                            // Reached only when every write above succeeded, or when no type
                            // branch ran.
                            ret = ErrorCode.Success;
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Encodes the energy totals and counters in the same layout UpdateCharact3 reads, straight
        /// from the common base with no type test. The chain of helpers fills indices 1 to 16. The
        /// first failing call's code becomes the result, and Success comes only when all five
        /// writes succeed.
        /// </summary>
        public ErrorCode GetCharact3(out byte[] charact_data)
        {
            ErrorCode ret = ErrorCode.Unknown;

            charact_data = new byte[17];

            if(charact_data == null)
            {
                ret = ErrorCode.NullObject;
            }
            else if(charact_data.Length != 17)
            {
                ret = ErrorCode.BLEInvalidDataLen;
            }
            else
            {
                int i = 1;
                ret = BLEConverter.GetSwappedBytesFromInt32(ref charact_data, i, data.WhInBatt);
                if(ret == ErrorCode.Success)
                {
                    i += 4;
                    ret = BLEConverter.GetSwappedBytesFromInt32(ref charact_data, i, data.WhPan);
                    if(ret == ErrorCode.Success)
                    {
                        i += 4;
                        ret = BLEConverter.GetSwappedBytesFromInt32(ref charact_data, i, data.WhLoad);
                        if(ret == ErrorCode.Success)
                        {
                            i += 4;
                            ret = BLEConverter.GetSwappedBytesFromUInt16(ref charact_data, i, data.NCicli);
                            if(ret == ErrorCode.Success)
                            {
                                i += 2;
                                ret = BLEConverter.GetSwappedBytesFromUInt16(ref charact_data, i, data.NLowBattery);
                                if(ret == ErrorCode.Success)
                                {
                                    i += 2;
                                    ret = ErrorCode.Success; //Set success and end!
                                }
                            }
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Encodes characteristic 4. For WDualB, the four counters and Setup_VEocBatt2 fill 1 to
        /// 10, and the AhCap, TyBat and DVdt slots (11 to 16) stay zero. For SPB20, the counters
        /// fill 1 to 8 and Flag_Service_Cmd goes to the last byte. Helper failures return at once.
        /// </summary>
        public ErrorCode GetCharact4(out byte[] charact_data)
        {
            ErrorCode ret = ErrorCode.Unknown;

            charact_data = new byte[17];

            if(charact_data == null)
            {
                ret = ErrorCode.NullObject;
            }
            else if(charact_data.Length != 17)
            {
                ret = ErrorCode.BLEInvalidDataLen;
            }
            else
            {
                int i = 1;
                if(_type == PELSALIADeviceType.WDualB ||
                   _type == PELSALIADeviceType.WDualB_E)
                {
                    WDualBData obj = data as WDualBData;
                    if(obj != null)
                    {
                        ret = BLEConverter.GetSwappedBytesFromUInt16(ref charact_data, i, obj.NOverLoad);
                        if(ret != ErrorCode.Success)
                        {
                            return ret;
                        }
                        i += 2;
                        ret = BLEConverter.GetSwappedBytesFromUInt16(ref charact_data, i, obj.NOverTemp);
                        if(ret != ErrorCode.Success)
                        {
                            return ret;
                        }
                        i += 2;
                        ret = BLEConverter.GetSwappedBytesFromUInt16(ref charact_data, i, obj.NOverVolt);
                        if(ret != ErrorCode.Success)
                        {
                            return ret;
                        }
                        i += 2;
                        ret = BLEConverter.GetSwappedBytesFromUInt16(ref charact_data, i, obj.NContatore);
                        if(ret != ErrorCode.Success)
                        {
                            return ret;
                        }
                        i += 2;
                        ret = BLEConverter.GetSwappedBytesFromUInt16(ref charact_data, i, obj.Setup_VEocBatt2);
                        if(ret != ErrorCode.Success)
                        {
                            return ret;
                        }
                        i += 2;
                    }
                }

                if(_type == PELSALIADeviceType.SPB20)
                {
                    SPB20Data obj = data as SPB20Data;
                    if(obj != null)
                    {
                        ret = BLEConverter.GetSwappedBytesFromUInt16(ref charact_data, i, obj.NOverLoad);
                        if(ret != ErrorCode.Success)
                        {
                            return ret;
                        }
                        i += 2;
                        ret = BLEConverter.GetSwappedBytesFromUInt16(ref charact_data, i, obj.NOverTemp);
                        if(ret != ErrorCode.Success)
                        {
                            return ret;
                        }
                        i += 2;
                        ret = BLEConverter.GetSwappedBytesFromUInt16(ref charact_data, i, obj.NOverVolt);
                        if(ret != ErrorCode.Success)
                        {
                            return ret;
                        }
                        i += 2;
                        ret = BLEConverter.GetSwappedBytesFromUInt16(ref charact_data, i, obj.NContatore);
                        if(ret != ErrorCode.Success)
                        {
                            return ret;
                        }
                        i += 2;
                        // The skips pass SensorActivity (9-10), the reserved words (11-12, 13-14)
                        // and the reserved byte at 15. That leaves i at 16, where UpdateCharact4
                        // reads Flag_Service_Cmd.
                        i += 2; //SensorActivity is not written.
                        i += 2;
                        i += 2;
                        i++;
                        charact_data[i] = obj.Flag_Service_Cmd;
                    }
                }
                // Set even when neither branch ran, so SPB_LS callers receive Success with an
                // all-zero array.
                ret = ErrorCode.Success; //Set success and end!
            }

            return ret;
        }

        /// <summary>
        /// Encodes the SPB20 user profile into bytes 1 to 8 and leaves 9 to 16 zero. ret starts as
        /// Unknown and only the SPB20 branch changes it. For any other holder, the method returns
        /// Unknown with an all-zero array.
        /// </summary>
        public ErrorCode GetCharact5_SPB20(out byte[] charact_data)
        {
            ErrorCode ret = ErrorCode.Unknown;

            charact_data = new byte[17];

            if(charact_data == null)
            {
                ret = ErrorCode.NullObject;
            }
            else if(charact_data.Length != 17)
            {
                ret = ErrorCode.BLEInvalidDataLen;
            }
            else
            {
                int i = 1;
                SPB20Data obj = data as SPB20Data;
                if(obj != null)
                {
                    ret = BLEConverter.GetSwappedBytesFromUInt64(ref charact_data, i, obj.SPB20UP.bytes);
                }
                if(ret == ErrorCode.Success)
                {
                    i += 8;
                    i += 2; //SPB20_Auto_Autonomy is RESERVED
                    i += 2; //SPB20_Auto_Selfconsumption is RESERVED
                    i += 2; //SPB20_Auto_BatteryProtection is RESERVED
                    i += 2; //SPB20_Auto_FV is RESERVED

                    ret = ErrorCode.Success; //Set success and end!
                }
            }

            return ret;
        }

        /// <summary>
        /// Scales the raw VPan by a type factor. For raw 500, WDualB gives 500 × 0.04 = 20 and
        /// SPB20 gives 500 × 0.03 = 15. SPB_LS gives 500 × 0.08 = 40 in System12 and twice that,
        /// 80, in System24. It returns 0 for Unknown, and for SPB_LS when GetSystemType reports
        /// neither system.
        /// </summary>
        public float GetConvertedVPan()
        {
            if(_type == PELSALIADeviceType.WDualB ||
               _type == PELSALIADeviceType.WDualB_E)
            {
                return data.VPan * 0.04f;
            }

            if(_type == PELSALIADeviceType.SPB20)
            {
                return data.VPan * 0.03f;
            }

            if(_type == PELSALIADeviceType.SPB_LS)
            {
                SystemType sys = GetSystemType();
                if(sys == SystemType.System12)
                {
                    return data.VPan * 0.08f;
                }
                else if(sys == SystemType.System24)
                {
                    return data.VPan * 0.08f * 2f;
                }
            }
            return 0;
        }

        public float GetConvertedICharge()
        {
            // This simulation flag short-circuits every type with a fixed 18.5. GetConvertedILoad
            // returns 0 under the same flag.
            if(AppDef.SIMULATE_BUG_49)
            {
                return 18.5f;
            }

            // Factors by type are 0.008 for WDualB, 0.01046 for SPB20 and 0.032 for SPB_LS; a raw
            // 1000 becomes 8, 10.46 or 32. For SPB_LS, the raw value is the ICharge + ILoad sum
            // built in UpdateWLogger_SPBLS, so it can be negative.
            if(_type == PELSALIADeviceType.WDualB ||
               _type == PELSALIADeviceType.WDualB_E)
            {
                WDualBData obj = data as WDualBData;
                if(obj != null)
                {
                    return obj.ICharge * 0.008f;
                }
            }

            if(_type == PELSALIADeviceType.SPB20)
            {
                SPB20Data obj = data as SPB20Data;
                if(obj != null)
                {
                    return obj.ICharge * 0.01046f;
                }
            }

            if(_type == PELSALIADeviceType.SPB_LS)
            {
                SPBLSData obj = data as SPBLSData;
                if(obj != null)
                {
                    return obj.ICharge * 0.032f;
                }
            }

            return 0;
        }

        /// <summary>
        /// VBat1 factors are 0.02 for WDualB and 0.01 for SPB20; raw 1250 gives 25 or 12.5. SPB_LS
        /// uses 0.08, doubled in System24, so raw 150 gives 12 or 24. Any other case returns 0.
        /// </summary>
        public float GetConvertedVBat1()
        {
            if(_type == PELSALIADeviceType.WDualB ||
               _type == PELSALIADeviceType.WDualB_E)
            {
                return data.VBat1 * 0.02f;
            }

            if(_type == PELSALIADeviceType.SPB20)
            {
                return data.VBat1 * 0.01f;
            }

            if(_type == PELSALIADeviceType.SPB_LS)
            {
                SystemType sys = GetSystemType();
                if(sys == SystemType.System12)
                {
                    return data.VBat1 * 0.08f;
                }
                else if(sys == SystemType.System24)
                {
                    return data.VBat1 * 0.08f * 2f;
                }
            }

            return 0;
        }

        /// <summary>
        /// Only the WDualB variants carry VBat2, so every other type, or a holder of the wrong
        /// subtype, returns 0. For example, raw 1900 gives 38.
        /// </summary>
        public float GetConvertedVBat2()
        {
            if(_type == PELSALIADeviceType.WDualB ||
               _type == PELSALIADeviceType.WDualB_E)
            {
                WDualBData obj = data as WDualBData;
                if(obj != null)
                {
                    return obj.VBat2 * 0.02f;
                }
            }

            return 0;
        }

        /// <summary>
        /// ILoad factors are 0.004 for WDualB, 0.01046 for SPB20 and 0.032 for SPB_LS; raw 500
        /// gives 2, 5.23 or 16. The SIMULATE_BUG_49 check comes first and forces 0.
        /// </summary>
        public float GetConvertedILoad()
        {
            if(AppDef.SIMULATE_BUG_49)
            {
                return 0;
            }

            if(_type == PELSALIADeviceType.WDualB ||
               _type == PELSALIADeviceType.WDualB_E)
            {
                return data.ILoad * 0.004f;
            }
            if(_type == PELSALIADeviceType.SPB20)
            {
                return data.ILoad * 0.01046f;
            }
            if(_type == PELSALIADeviceType.SPB_LS)
            {
                return data.ILoad * 0.032f;
            }
            return 0;
        }

        /// <summary>
        /// Linear and decreasing in the raw value. For WDualB, raw 1000 gives 67.954 - 56.1 =
        /// 11.854. For SPB20, raw 2000 gives 97.151 - 65.2 = 31.951. SPB_LS has a TBat field but
        /// returns 0 here. ConvertTBat applies the same formulas in double arithmetic.
        /// </summary>
        public float GetConvertedTBat()
        {
            if(_type == PELSALIADeviceType.WDualB ||
               _type == PELSALIADeviceType.WDualB_E)
            {
                return 67.954f - data.TBat * 0.0561f;
            }
            else if(_type == PELSALIADeviceType.SPB20)
            {
                return 97.151f - data.TBat * 0.0326f;
            }

            return 0;
        }

        /// <summary>
        /// For SPB_LS, the answer comes from FlagService bit6: 1 means System24 and 0 means
        /// System12. For WDualB and SPB20, FlagService0 is checked in the order bit0, bit1, bit2,
        /// so the lowest set bit wins; bits 0 and 2 both set gives System12. After any
        /// UpdateCharactData1 frame, at least one of those bits is set, so those types report
        /// Unknown only before such a frame or with a mismatched holder.
        /// </summary>
        public SystemType GetSystemType()
        {
            if(DeviceType == PELSALIADeviceType.Unknown)
            {
                return SystemType.Unknown;
            }

            if(DeviceType == PELSALIADeviceType.SPB_LS)
            {
                SPBLSData obj = data as SPBLSData;
                if(obj != null)
                {
                    if(obj.FlagService.bit6 == 1)
                    {
                        return SystemType.System24;
                    }
                    else if(obj.FlagService.bit6 == 0)
                    {
                        return SystemType.System12;
                    }
                }
            }
            else if(DeviceType == PELSALIADeviceType.WDualB ||
                    DeviceType == PELSALIADeviceType.WDualB_E)
            {
                WDualBData obj = data as WDualBData;
                if(obj != null)
                {
                    if(obj.FlagService0.bit0 == 1)
                    {
                        return SystemType.System12;
                    }
                    else if(obj.FlagService0.bit1 == 1)
                    {
                        return SystemType.System24;
                    }
                    else if(obj.FlagService0.bit2 == 1)
                    {
                        return SystemType.System48;
                    }
                }
            }
            else if(DeviceType == PELSALIADeviceType.SPB20)
            {
                SPB20Data obj = data as SPB20Data;
                if(obj != null)
                {
                    if(obj.FlagService0.bit0 == 1)
                    {
                        return SystemType.System12;
                    }
                    else if(obj.FlagService0.bit1 == 1)
                    {
                        return SystemType.System24;
                    }
                    else if(obj.FlagService0.bit2 == 1)
                    {
                        return SystemType.System48;
                    }
                }
            }

            return SystemType.Unknown;
        }

        /// <summary>
        /// Returns the raw bit, 0 or 1, rather than a bool. The overtemp bit is bit4 of FlagService
        /// for SPB_LS but bit3 of FlagService0 for WDualB and SPB20. Unknown types and mismatched
        /// holders give 0.
        /// </summary>
        public byte IsInOvertemp()
        {
            if(DeviceType == PELSALIADeviceType.Unknown)
            {
                return 0;
            }

            if(DeviceType == PELSALIADeviceType.SPB_LS)
            {
                SPBLSData obj = data as SPBLSData;
                if(obj != null)
                {
                    return obj.FlagService.bit4;
                }
            }
            else if(DeviceType == PELSALIADeviceType.WDualB ||
                    DeviceType == PELSALIADeviceType.WDualB_E)
            {
                WDualBData obj = data as WDualBData;
                if(obj != null)
                {
                    return obj.FlagService0.bit3;
                }
            }
            else if(DeviceType == PELSALIADeviceType.SPB20)
            {
                SPB20Data obj = data as SPB20Data;
                if(obj != null)
                {
                    return obj.FlagService0.bit3;
                }
            }
            return 0;
        }

        /// <summary>
        /// The bit positions are swapped compared with IsInOvertemp: SPB_LS uses bit3 and WDualB
        /// and SPB20 use bit4. Callers must go through these methods rather than reading bits
        /// directly.
        /// </summary>
        public byte IsInOverload()
        {
            if(DeviceType == PELSALIADeviceType.Unknown)
            {
                return 0;
            }

            if(DeviceType == PELSALIADeviceType.SPB_LS)
            {
                SPBLSData obj = data as SPBLSData;
                if(obj != null)
                {
                    return obj.FlagService.bit3;
                }
            }
            else if(DeviceType == PELSALIADeviceType.WDualB ||
                    DeviceType == PELSALIADeviceType.WDualB_E)
            {
                WDualBData obj = data as WDualBData;
                if(obj != null)
                {
                    return obj.FlagService0.bit4;
                }
            }
            else if(DeviceType == PELSALIADeviceType.SPB20)
            {
                SPB20Data obj = data as SPB20Data;
                if(obj != null)
                {
                    return obj.FlagService0.bit4;
                }
            }
            return 0;
        }

        /// <summary>
        /// Only SPB_LS reports this state, from FlagService bit1. Every other type returns 0.
        /// </summary>
        public byte IsInOvervolt()
        {
            if(DeviceType == PELSALIADeviceType.Unknown)
            {
                return 0;
            }

            if(DeviceType == PELSALIADeviceType.SPB_LS)
            {
                SPBLSData obj = data as SPBLSData;
                if(obj != null)
                {
                    return obj.FlagService.bit1;
                }
            }
            return 0;
        }

        /// <summary>
        /// Bit5 in both flag layouts: FlagService for SPB_LS and FlagService0 for WDualB and SPB20.
        /// </summary>
        public byte IsInLowBattery()
        {
            if(DeviceType == PELSALIADeviceType.Unknown)
            {
                return 0;
            }

            if(DeviceType == PELSALIADeviceType.SPB_LS)
            {
                SPBLSData obj = data as SPBLSData;
                if(obj != null)
                {
                    return obj.FlagService.bit5;
                }
            }
            else if(DeviceType == PELSALIADeviceType.WDualB ||
                    DeviceType == PELSALIADeviceType.WDualB_E)
            {
                WDualBData obj = data as WDualBData;
                if(obj != null)
                {
                    return obj.FlagService0.bit5;
                }
            }
            else if(DeviceType == PELSALIADeviceType.SPB20)
            {
                SPB20Data obj = data as SPB20Data;
                if(obj != null)
                {
                    return obj.FlagService0.bit5;
                }
            }
            return 0;
        }

        /// <summary>
        /// SPB_LS always returns 0 here. Its bit6 is the System24 marker read by GetSystemType, not
        /// a battery flag. WDualB and SPB20 use FlagService0 bit6.
        /// </summary>
        public byte IsInLowLowBattery()
        {
            if(DeviceType == PELSALIADeviceType.Unknown)
            {
                return 0;
            }

            if(DeviceType == PELSALIADeviceType.SPB_LS)
            {
                return 0;
            }
            else if(DeviceType == PELSALIADeviceType.WDualB ||
                    DeviceType == PELSALIADeviceType.WDualB_E)
            {
                WDualBData obj = data as WDualBData;
                if(obj != null)
                {
                    return obj.FlagService0.bit6;
                }
            }
            else if(DeviceType == PELSALIADeviceType.SPB20)
            {
                SPB20Data obj = data as SPB20Data;
                if(obj != null)
                {
                    return obj.FlagService0.bit6;
                }
            }

            return 0;
        }

        /// <summary>
        /// Maps System12, System24 and System48 to 1, 2 and 4, which equal 1 shifted by the
        /// FlagService0 bit index GetSystemType tests (bit0, bit1, bit2). Unknown, or any other
        /// value, gives -1.
        /// </summary>
        public static short GetSystemTypeValue(SystemType sys)
        {
            if(sys == SystemType.System12)
            {
                return 1;
            }
            else if(sys == SystemType.System24)
            {
                return 2;
            }
            else if(sys == SystemType.System48)
            {
                return 4;
            }
            return -1;
        }

        /// <summary>
        /// Returns false for a null other, or when the other's Name or MAC is null. Otherwise Name
        /// and MAC are compared with string CompareTo, which applies the current culture's rules,
        /// and the device types must match as well.
        /// </summary>
        public bool Equals(PELSALIADevice other)
        {
            if(other == null)
            {
                return false;
            }
            else if(other.Name == null)
            {
                return false;
            }
            else if(other.MAC == null)
            {
                return false;
            }

            if(Name.CompareTo(other.Name) == 0 &&
               MAC.CompareTo(other.MAC) == 0 &&
               _type == other._type)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Static form of GetConvertedTBat for a given type and raw value. It computes in double
        /// and casts to float, so the last digits can differ slightly from the instance method. For
        /// example, WDualB raw 500 gives 67.954 - 28.05 = 39.904.
        /// </summary>
        public static float ConvertTBat(PELSALIADeviceType type, ushort value)
        {
            if(type == PELSALIADeviceType.WDualB ||
               type == PELSALIADeviceType.WDualB_E)
            {
                return (float)(67.954 - value * 0.0561);
            }
            else if(type == PELSALIADeviceType.SPB20)
            {
                return (float)(97.151 - value * 0.0326);
            }
            return 0;
        }

        /// <summary>
        /// WDualB is linear: 0.1 × value / 4 equals value / 40, so raw 400 gives 83.797 - 10 =
        /// 73.797. SPB20 uses a quadratic: raw 1000 gives 4 - 49.9 + 113.39 = 67.49, and raw 0
        /// gives 113.39. Other types return 0.
        /// </summary>
        public static float ConvertTInt(PELSALIADeviceType type, ushort value)
        {
            if(type == PELSALIADeviceType.WDualB ||
               type == PELSALIADeviceType.WDualB_E)
            {
                return (float)(83.797 - 0.1 * value / 4);
            }
            else if(type == PELSALIADeviceType.SPB20)
            {
                return (float)(4 * Math.Pow(10, -6) * Math.Pow(value, 2) - 0.0499 * value + 113.39);
            }
            return 0;
        }

    }
}
