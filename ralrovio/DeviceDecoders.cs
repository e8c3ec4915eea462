/*
 * Holds decoded readings, counters and setup values for three device variants as plain public
 * fields, sharing one base class. Packed flags and small fields live in value-type wrappers: a
 * 16-bit word with a 3-bit field, a 16-bit flag word, an 8-bit flag byte, a bit-reversed 8-bit
 * flag byte, and a 64-bit word of 3-bit slots. Each wrapper reads and writes its parts by shifting
 * and masking a single backing property, so it keeps no state beyond that value. The wrappers are
 * structs stored in fields, so a write through a property on the containing object's field changes
 * it in place, while a copy taken into a local must be assigned back. Only SPB20Data adds methods,
 * and they read FlagService0.
 */
using System;

namespace ralrovio
{
    /// <summary>
    /// Base set of readings and counters that all three subclasses in this file inherit, so code
    /// needing only these values can take a CommonDeviceData whatever the variant.
    /// </summary>
    public class CommonDeviceData
    {
        public UInt16 Setup_VEoc;			// fissato a 28.8V (valore 0x0900)
        public UInt16 Setup_VLB;			// 21.6V
        public UInt16 Setup_VELB;			// 18V
        public UInt16 Setup_Vnight;
        /// <summary>
        /// These three energy totals are Int32 because their stated upper bound of 4200000 would
        /// overflow a 16-bit field.
        /// </summary>
        public Int32 WhInBatt;            // 0 ... 4200000 
        public Int32 WhPan;               // 0 ... 4200000
        public Int32 WhLoad;              // 0 ... 4200000
        public UInt16 NCicli;             // 0 ... 65535
        public UInt16 NLowBattery;        // 0 ... 65535
        public UInt16 NOverLoad;          // 0 ... 65535
        public UInt16 NOverTemp;          // 0 ... 65535
        public UInt16 NOverVolt;          // 0 ... 65535
        public UInt16 NContatore;         // counter increase at every async package sent. This is the counter of old Async packages
        /// <summary>
        /// FlagBits is a struct held by value: setting FlagRemoteCmd.bitN through this field
        /// changes it in place, but a copy read into a local must be written back to take effect.
        /// </summary>
        public FlagBits FlagRemoteCmd;
        public UInt16 VPan;               // 0 ... 40V
        public UInt16 ILoad;              // corrente carico 0 ... 32.000 A (x10)
        public UInt16 TInt;               // -99.9 ... 99.9
        public UInt16 VBat1;              // tensione batteria
        public UInt16 TBat;               //-99.9 ... 99.9
        public UInt16 VEoCharge;          // tensione end-of-charge
    }   // struct _CommonData

    /// <summary>
    /// Extends the base with charge current, the VBat2, VLowBatt2 and Setup_VEocBatt2 group, three
    /// FlagBits service words and the packed Setup_Tabs word.
    /// </summary>
    public class WDualBData : CommonDeviceData
    {
        public UInt16 Setup_LoadMode_PELSALIA;	// impostazioni PELSALIA  0: M1, 1:M2, 2:M3, 3:M4 4:Xp4 
        /// <summary>
        /// The low three bits form the tabs field (0 to 7); bits 3 to 15 are read one at a time
        /// through SetupTabsBits.
        /// </summary>
        public SetupTabsBits Setup_Tabs;
        public UInt16 VExitFloat;
        public UInt16 VLowBatt2;
        public UInt16 Setup_VEocBatt2;
        public UInt16 ICharge;            // corrente di carica batteria 0 ... 32.000 A (x10)
        public UInt16 VBat2;              // tensione batteria
        /// <summary>
        /// The three FlagService words are independent FlagBits values; this class gives no meaning
        /// to their bits.
        /// </summary>
        public FlagBits FlagService1;
        public FlagBits FlagService2;
        public UInt16 TimerOre;       // 0 ... 32000 //Millisecondi di funzionamento x 100
        public FlagBits FlagService0; 			// il bit15 indica se il cicalino è abilitato
    }   // WDualBData

    /// <summary>
    /// Besides its fields, adds three readers that decode FlagService0 from bit 7, bit 9 and bits
    /// 12 to 14, which do not overlap.
    /// </summary>
    public class SPB20Data : CommonDeviceData
    {
        public byte Setup_LoadMode_SPB20;	// impostazione SPB20
        public byte Setup_AuxMode_SPB20;		// impostazione AUX
        public UInt16 FWVersion;			// Versione Firmware SPB20
        public UInt16 BootloaderVersion;	// Versione Bootloader
        public UInt16 HardwareVersion;		// Versione Hardware
        public byte Flag_Service_Cmd;		// Azione Comandabile CMD0 per SPB indoor e outdoor
        public UInt16 SensorActivity;
        /// <summary>
        /// Packed 64-bit word of sixteen 3-bit slots, decoded through the h1 to h16 properties of
        /// SPB20UserProfile.
        /// </summary>
        public SPB20UserProfile SPB20UP;
        public UInt16 ICharge;                    // corrente di carica batteria 0 ... 32.000 A (x10)
        public FlagBits FlagService0; 			// il bit15 indica se il cicalino è abilitato
        /// <summary>
        /// True only when bit 7 of FlagService0 is set; the other bits are ignored. Example: bytes
        /// 0x0080 gives true, 0x0040 gives false.
        /// </summary>
        public bool IsTestModeEnabled()
        {
            return (FlagService0.bit7 == 1);
        }

        /// <summary>
        /// Reads bit 9 of FlagService0; bytes 0x0200 gives true.
        /// </summary>
        public bool IsAuxPortEnabled()
        {
            return (FlagService0.bit9 == 1);
        }

        /// <summary>
        /// Returns a level from 0 to 7 taken from bits 12 to 14 of FlagService0. The shift is
        /// arithmetic on a signed Int16, so a set bit 15 sign-extends, but the 0x07 mask drops
        /// everything above bit 14. Example: bytes 0x3000 shifts to 3 and returns 3; 0xB000 shifts
        /// to -5 and also returns 3.
        /// </summary>
        public byte GetTestLampLevel()
        {
            return (byte)((FlagService0.bytes >> 12) & 0x07);
        }
    }   // struct _SPB20_Data

    /// <summary>
    /// Uses the 8-bit wrappers FlagByte and HourFlagByte in place of the 16-bit FlagBits of the
    /// other variants, and keeps ICharge as Int32.
    /// </summary>
    public class SPBLSData : CommonDeviceData        // per ora non so perche devo mettere Commondata
    {
        public byte FWVersion;			// Versione Firmware SPBLS
        public Int32 ICharge;                    // corrente di carica batteria 0 ... 32.000 A (x10)
        public byte Setup1;
        public byte Setup2;
        /// <summary>
        /// FlagByte numbers bits from the least significant end, so bit0 is val &amp; 0x01.
        /// </summary>
        public FlagByte FlagService;
        public byte CurrentHour;
        /// <summary>
        /// These four HourFlagByte fields number bits from the most significant end: GetBitAt(0)
        /// reads the top bit of val.
        /// </summary>
        public HourFlagByte ProgramH;
        public HourFlagByte ProgramL;
        public HourFlagByte RidottaH;
        public HourFlagByte RidottaL;
    }   // struct _SPB_LS_Data

    /// <summary>
    /// Wraps a signed 16-bit word as a 3-bit field in bits 0 to 2 plus single-bit accessors for
    /// bits 3 to 15. Each setter clears its target bits with a mask and ORs the new value in,
    /// leaving the other bits as they were.
    /// </summary>
    public struct SetupTabsBits
    {
        /// <summary>
        /// The whole raw word. Each accessor recomputes from this value on every call, so assigning
        /// it replaces every field at once.
        /// </summary>
        public Int16 bytes { get; set; }

        /// <summary>
        /// Example: bytes 0x002D gives tabs 5 (binary 101), bit3 1 and bit5 1.
        /// </summary>
        public byte tabs
        {
            get
            {
                return (byte)(bytes & 0x07);
            }
            // The value is ORed in without a mask, so callers pass 0 to 7; a larger value such as
            // 9 would also set bit 3.
            set
            {
                bytes = (short)((bytes & 0xFFF8) | value);
            }
        }
        public byte bit3
        {
            get
            {
                return (byte)((bytes >> 3) & 0x01);
            }
            // The bitN setters expect 0 or 1. Writing 0 clears the bit because the mask removes it
            // and nothing is ORed back; writing 2 or more would spill into higher bits.
            set
            {
                bytes = (short)((bytes & 0xFFF7) | (value << 3));
            }
        }
        public byte bit4
        {
            get
            {
                return (byte)((bytes >> 4) & 0x01);
            }
            set
            {
                bytes = (short)((bytes & 0xFFEF) | (value << 4));
            }
        }
        public byte bit5
        {
            get
            {
                return (byte)((bytes >> 5) & 0x01);
            }
            set
            {
                bytes = (short)((bytes & 0xFFDF) | (value << 5));
            }
        }
        public byte bit6
        {
            get
            {
                return (byte)((bytes >> 6) & 0x01);
            }
            set
            {
                bytes = (short)((bytes & 0xFFBF) | (value << 6));
            }
        }
        public byte bit7
        {
            get
            {
                return (byte)((bytes >> 7) & 0x01);
            }
            set
            {
                bytes = (short)((bytes & 0xFF7F) | (value << 7));
            }
        }
        public byte bit8
        {
            get
            {
                return (byte)((bytes >> 8) & 0x01);
            }
            set
            {
                bytes = (short)((bytes & 0xFEFF) | (value << 8));
            }
        }
        public byte bit9
        {
            get
            {
                return (byte)((bytes >> 9) & 0x01);
            }
            set
            {
                bytes = (short)((bytes & 0xFDFF) | (value << 9));
            }
        }
        public byte bit10
        {
            get
            {
                return (byte)((bytes >> 10) & 0x01);
            }
            set
            {
                bytes = (short)((bytes & 0xFBFF) | (value << 10));
            }
        }
        public byte bit11
        {
            get
            {
                return (byte)((bytes >> 11) & 0x01);
            }
            set
            {
                bytes = (short)((bytes & 0xF7FF) | (value << 11));
            }
        }
        public byte bit12
        {
            get
            {
                return (byte)((bytes >> 12) & 0x01);
            }
            set
            {
                bytes = (short)((bytes & 0xEFFF) | (value << 12));
            }
        }
        public byte bit13
        {
            get
            {
                return (byte)((bytes >> 13) & 0x01);
            }
            set
            {
                bytes = (short)((bytes & 0xDFFF) | (value << 13));
            }
        }
        public byte bit14
        {
            get
            {
                return (byte)((bytes >> 14) & 0x01);
            }
            set
            {
                bytes = (short)((bytes & 0xBFFF) | (value << 14));
            }
        }
        public byte bit15
        {
            get
            {
                return (byte)((bytes >> 15) & 0x01);
            }
            set
            {
                // value << 15 gives 0x8000, above the Int16 maximum. In an unchecked context the
                // cast back to short keeps the low 16 bits, so setting bit15 makes bytes negative.
                // The getter still returns 1 for it because the & 0x01 mask discards the
                // sign-extended ones that the arithmetic shift brings in.
                bytes = (short)((bytes & 0x7FFF) | (value << 15));
            }
        }

    }   // setup_tab

    /// <summary>
    /// Uses the same masking scheme as SetupTabsBits, but with single-bit accessors for all sixteen
    /// positions, bit0 being the least significant; this type backs the 16-bit flag fields of the
    /// device classes.
    /// </summary>
    public struct FlagBits
    {
        public Int16 bytes { get; set; }
        public byte bit0
        {
            get
            {
                return (byte)(bytes & 0x01);
            }
            set
            {
                // bit0 needs no shift; as with the other setters, passing anything but 0 or 1 sets
                // extra bits.
                bytes = (short)((bytes & 0xFFFE) | value);
            }
        }
        public byte bit1
        {
            get
            {
                return (byte)((bytes >> 1) & 0x01);
            }
            set
            {
                bytes = (short)((bytes & 0xFFFD) | (value << 1));
            }
        }
        public byte bit2
        {
            get
            {
                return (byte)((bytes >> 2) & 0x01);
            }
            set
            {
                bytes = (short)((bytes & 0xFFFB) | (value << 2));
            }
        }
        public byte bit3
        {
            get
            {
                return (byte)((bytes >> 3) & 0x01);
            }
            set
            {
                bytes = (short)((bytes & 0xFFF7) | (value << 3));
            }
        }
        public byte bit4
        {
            get
            {
                return (byte)((bytes >> 4) & 0x01);
            }
            set
            {
                bytes = (short)((bytes & 0xFFEF) | (value << 4));
            }
        }
        public byte bit5
        {
            get
            {
                return (byte)((bytes >> 5) & 0x01);
            }
            set
            {
                bytes = (short)((bytes & 0xFFDF) | (value << 5));
            }
        }
        public byte bit6
        {
            get
            {
                return (byte)((bytes >> 6) & 0x01);
            }
            set
            {
                bytes = (short)((bytes & 0xFFBF) | (value << 6));
            }
        }
        public byte bit7
        {
            get
            {
                return (byte)((bytes >> 7) & 0x01);
            }
            set
            {
                bytes = (short)((bytes & 0xFF7F) | (value << 7));
            }
        }
        public byte bit8
        {
            get
            {
                return (byte)((bytes >> 8) & 0x01);
            }
            set
            {
                bytes = (short)((bytes & 0xFEFF) | (value << 8));
            }
        }
        public byte bit9
        {
            get
            {
                // Bits 8 to 15 sit in the high byte; bytes 0x0200 reads bit9 as 1, the bit
                // SPB20Data.IsAuxPortEnabled checks.
                return (byte)((bytes >> 9) & 0x01);
            }
            set
            {
                bytes = (short)((bytes & 0xFDFF) | (value << 9));
            }
        }   // bit9
        public byte bit10
        {
            get
            {
                return (byte)((bytes >> 10) & 0x01);
            }
            set
            {
                bytes = (short)((bytes & 0xFBFF) | (value << 10));
            }
        }   // bit10
        public byte bit11
        {
            get
            {
                return (byte)((bytes >> 11) & 0x01);
            }
            set
            {
                bytes = (short)((bytes & 0xF7FF) | (value << 11));
            }
        }
        public byte bit12
        {
            get
            {
                return (byte)((bytes >> 12) & 0x01);
            }
            set
            {
                bytes = (short)((bytes & 0xEFFF) | (value << 12));
            }
        }
        public byte bit13
        {
            get
            {
                return (byte)((bytes >> 13) & 0x01);
            }
            set
            {
                bytes = (short)((bytes & 0xDFFF) | (value << 13));
            }
        }
        public byte bit14
        {
            get
            {
                return (byte)((bytes >> 14) & 0x01);
            }
            set
            {
                bytes = (short)((bytes & 0xBFFF) | (value << 14));
            }
        }
        public byte bit15
        {
            get
            {
                return (byte)((bytes >> 15) & 0x01);
            }
            set
            {
                // Same Int16 wrap as SetupTabsBits.bit15: setting this bit turns bytes negative.
                bytes = (short)((bytes & 0x7FFF) | (value << 15));
            }
        }
    }

    /// <summary>
    /// Eight-bit flag wrapper numbered from the least significant bit, with index-based access on
    /// top of the named bits; each setter casts back to byte, so val stays within 0 to 255.
    /// </summary>
    public struct FlagByte
    {
        public Byte val { get; set; }
        public byte bit0
        {
            get
            {
                return (byte)(val & 0x01);
            }
            set
            {
                val = (byte)((val & 0xFE) | value);
            }
        }
        public byte bit1
        {
            get
            {
                return (byte)((val >> 1) & 0x01);
            }
            set
            {
                val = (byte)((val & 0xFD) | (value << 1));
            }
        }
        public byte bit2
        {
            get
            {
                return (byte)((val >> 2) & 0x01);
            }
            set
            {
                val = (byte)((val & 0xFB) | (value << 2));
            }
        }
        public byte bit3
        {
            get
            {
                return (byte)((val >> 3) & 0x01);
            }
            set
            {
                val = (byte)((val & 0xF7) | (value << 3));
            }
        }
        public byte bit4
        {
            get
            {
                return (byte)((val >> 4) & 0x01);
            }
            set
            {
                val = (byte)((val & 0xEF) | (value << 4));
            }
        }
        public byte bit5
        {
            get
            {
                return (byte)((val >> 5) & 0x01);
            }
            set
            {
                val = (byte)((val & 0xDF) | (value << 5));
            }
        }
        public byte bit6
        {
            get
            {
                return (byte)((val >> 6) & 0x01);
            }
            set
            {
                val = (byte)((val & 0xBF) | (value << 6));
            }
        }
        public byte bit7
        {
            get
            {
                return (byte)((val >> 7) & 0x01);
            }
            set
            {
                val = (byte)((val & 0x7F) | (value << 7));
            }
        }
        /// <summary>
        /// Maps index 0 to 7 onto bit0 to bit7. Any other index returns 0, which cannot be told
        /// apart from a clear bit by the result alone.
        /// </summary>
        public byte GetBitAt(int idx)
        {
            if (idx == 0)
            {
                return bit0;
            }
            else if (idx == 1)
            {
                return bit1;
            }
            else if (idx == 2)
            {
                return bit2;
            }
            else if (idx == 3)
            {
                return bit3;
            }
            else if (idx == 4)
            {
                return bit4;
            }
            else if (idx == 5)
            {
                return bit5;
            }
            else if (idx == 6)
            {
                return bit6;
            }
            else if (idx == 7)
            {
                return bit7;
            }
            else
            {
                return 0;
            }
        }
        /// <summary>
        /// Writes one bit by index and returns true; for an index outside 0 to 7 it changes nothing
        /// and returns false. The parameter val hides the val property inside this method, so each
        /// branch passes the parameter to a bit property, which in turn rewrites the backing byte.
        /// Called on a copy of the struct, it leaves the original untouched.
        /// </summary>
        public bool SetBitAt(int idx, byte val)
        {
            if (idx == 0)
            {
                bit0 = val;
                return true;
            }
            else if (idx == 1)
            {
                bit1 = val;
                return true;
            }
            else if (idx == 2)
            {
                bit2 = val;
                return true;
            }
            else if (idx == 3)
            {
                bit3 = val;
                return true;
            }
            else if (idx == 4)
            {
                bit4 = val;
                return true;
            }
            else if (idx == 5)
            {
                bit5 = val;
                return true;
            }
            else if (idx == 6)
            {
                bit6 = val;
                return true;
            }
            else if (idx == 7)
            {
                bit7 = val;
                return true;
            }
            // Reached only when idx is outside 0 to 7.
            return false;
        }
    }

    /// <summary>
    /// Same masking as FlagByte but with the bit names reversed: bit0 is the most significant bit
    /// of val and bit7 the least, so index 0 in GetBitAt and SetBitAt addresses 0x80. Example: val
    /// 0x81 reads bit0 = 1, bit7 = 1 and the rest 0; val 0x40 reads bit1 = 1.
    /// </summary>
    public struct HourFlagByte
    {
        public Byte val { get; set; }
        /// <summary>
        /// Declared first but it is the lowest bit of val, at mask 0x01.
        /// </summary>
        public byte bit7
        {
            get
            {
                return (byte)(val & 0x01);
            }
            set
            {
                val = (byte)((val & 0xFE) | value);
            }
        }
        public byte bit6
        {
            get
            {
                return (byte)((val >> 1) & 0x01);
            }
            set
            {
                val = (byte)((val & 0xFD) | (value << 1));
            }
        }
        public byte bit5
        {
            get
            {
                return (byte)((val >> 2) & 0x01);
            }
            set
            {
                val = (byte)((val & 0xFB) | (value << 2));
            }
        }
        public byte bit4
        {
            get
            {
                return (byte)((val >> 3) & 0x01);
            }
            set
            {
                val = (byte)((val & 0xF7) | (value << 3));
            }
        }
        public byte bit3
        {
            get
            {
                return (byte)((val >> 4) & 0x01);
            }
            set
            {
                val = (byte)((val & 0xEF) | (value << 4));
            }
        }
        public byte bit2
        {
            get
            {
                return (byte)((val >> 5) & 0x01);
            }
            set
            {
                val = (byte)((val & 0xDF) | (value << 5));
            }
        }
        public byte bit1
        {
            get
            {
                return (byte)((val >> 6) & 0x01);
            }
            set
            {
                val = (byte)((val & 0xBF) | (value << 6));
            }
        }
        /// <summary>
        /// The top bit of val; the shift by 7 and the mask 0x7F are the ones FlagByte uses for its
        /// bit7.
        /// </summary>
        public byte bit0
        {
            get
            {
                return (byte)((val >> 7) & 0x01);
            }
            set
            {
                val = (byte)((val & 0x7F) | (value << 7));
            }
        }
        /// <summary>
        /// The index follows the reversed names, so walking idx from 0 to 7 reads val from its top
        /// bit down; an out-of-range index returns 0, as in FlagByte.
        /// </summary>
        public byte GetBitAt(int idx)
        {
            if (idx == 0)
            {
                return bit0;
            }
            else if (idx == 1)
            {
                return bit1;
            }
            else if (idx == 2)
            {
                return bit2;
            }
            else if (idx == 3)
            {
                return bit3;
            }
            else if (idx == 4)
            {
                return bit4;
            }
            else if (idx == 5)
            {
                return bit5;
            }
            else if (idx == 6)
            {
                return bit6;
            }
            else if (idx == 7)
            {
                return bit7;
            }
            else
            {
                return 0;
            }
        }
        /// <summary>
        /// Writes by the same reversed index, so SetBitAt(0, 1) on val 0 gives 0x80. Returns false
        /// and changes nothing outside 0 to 7.
        /// </summary>
        public bool SetBitAt(int idx, byte val)
        {
            if (idx == 0)
            {
                bit0 = val;
                return true;
            }
            else if (idx == 1)
            {
                bit1 = val;
                return true;
            }
            else if (idx == 2)
            {
                bit2 = val;
                return true;
            }
            else if (idx == 3)
            {
                bit3 = val;
                return true;
            }
            else if (idx == 4)
            {
                bit4 = val;
                return true;
            }
            else if (idx == 5)
            {
                bit5 = val;
                return true;
            }
            else if (idx == 6)
            {
                bit6 = val;
                return true;
            }
            else if (idx == 7)
            {
                bit7 = val;
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Packs sixteen 3-bit values, h1 to h16, into one UInt64: hN occupies bits 3(N-1) to 3(N-1)+2,
    /// so h16 ends at bit 47, and bits 48 to 63 are never read or written by these accessors. Each
    /// value ranges from 0 to 7.
    /// </summary>
    public struct SPB20UserProfile
    {
        /// <summary>
        /// Raw packed word; every slot is derived from it on each access.
        /// </summary>
        public UInt64 bytes { get; set; }
        public byte h1
        {
            get
            {
                // 0x0007 keeps three bits; each getter first shifts its slot down to bit 0.
                return (byte)(bytes & 0x0007);
            }
            set
            {
                // Each setter clears its three bits with a 64-bit mask and ORs the value in at its
                // offset. The value is not masked, so anything above 7 spills into the next slot:
                // h1 = 9 would also set bit 3, the low bit of h2.
                bytes = (bytes & 0xFFFFFFFFFFFFFFF8) | value;
            }
        }
        public byte h2
        {
            get
            {
                return (byte)((bytes >> 3) & 0x0007);
            }
            set
            {
                bytes = (bytes & 0xFFFFFFFFFFFFFFC7) | ((ulong)value << 3);
            }
        }
        public byte h3
        {
            get
            {
                return (byte)((bytes >> 6) & 0x0007);
            }
            set
            {
                bytes = (bytes & 0xFFFFFFFFFFFFFE3F) | ((ulong)value << 6);
            }
        }
        public byte h4
        {
            get
            {
                return (byte)((bytes >> 9) & 0x0007);
            }
            set
            {
                bytes = (bytes & 0xFFFFFFFFFFFFF1FF) | ((ulong)value << 9);
            }
        }
        public byte h5
        {
            get
            {
                return (byte)((bytes >> 12) & 0x0007);
            }
            set
            {
                bytes = (bytes & 0xFFFFFFFFFFFF8FFF) | ((ulong)value << 12);
            }
        }
        public byte h6
        {
            get
            {
                return (byte)((bytes >> 15) & 0x0007);
            }
            set
            {
                bytes = (bytes & 0xFFFFFFFFFFFC7FFF) | ((ulong)value << 15);
            }
        }
        public byte h7
        {
            get
            {
                return (byte)((bytes >> 18) & 0x0007);
            }
            set
            {
                bytes = (bytes & 0xFFFFFFFFFFE3FFFF) | ((ulong)value << 18);
            }
        }
        public byte h8
        {
            get
            {
                return (byte)((bytes >> 21) & 0x0007);
            }
            set
            {
                bytes = (bytes & 0xFFFFFFFFFF1FFFFF) | ((ulong)value << 21);
            }
        }
        public byte h9
        {
            get
            {
                return (byte)((bytes >> 24) & 0x0007);
            }
            set
            {
                bytes = (bytes & 0xFFFFFFFFF8FFFFFF) | ((ulong)value << 24);
            }
        }
        public byte h10
        {
            get
            {
                return (byte)((bytes >> 27) & 0x0007);
            }
            set
            {
                bytes = (bytes & 0xFFFFFFFFC7FFFFFF) | ((ulong)value << 27);
            }
        }
        public byte h11
        {
            get
            {
                return (byte)((bytes >> 30) & 0x0007);
            }
            set
            {
                bytes = (bytes & 0xFFFFFFFE3FFFFFFF) | ((ulong)value << 30);
            }
        }
        public byte h12
        {
            get
            {
                return (byte)((bytes >> 33) & 0x0007);
            }
            set
            {
                // The byte is widened to ulong before shifting. An int shift by 33 would be taken
                // modulo 32 and land at bit 1, and from h11 on an int result would also lose bits
                // past 31.
                bytes = (bytes & 0xFFFFFFF1FFFFFFFF) | ((ulong)value << 33);
            }
        }
        public byte h13
        {
            get
            {
                return (byte)((bytes >> 36) & 0x0007);
            }
            set
            {
                bytes = (bytes & 0xFFFFFF8FFFFFFFFF) | ((ulong)value << 36);
            }
        }
        public byte h14
        {
            get
            {
                return (byte)((bytes >> 39) & 0x0007);
            }
            set
            {
                bytes = (bytes & 0xFFFFFC7FFFFFFFFF) | ((ulong)value << 39);
            }
        }
        public byte h15
        {
            get
            {
                return (byte)((bytes >> 42) & 0x0007);
            }
            set
            {
                bytes = (bytes & 0xFFFFE3FFFFFFFFFF) | ((ulong)value << 42);
            }
        }
        public byte h16
        {
            get
            {
                return (byte)((bytes >> 45) & 0x0007);
            }
            set
            {
                // This mask clears only bits 45 to 47; bit 44 belongs to h15.
                bytes = (bytes & 0xFFFF1FFFFFFFFFFF) | ((ulong)value << 45);
            }
        }

        /// <summary>
        /// Overwrites all sixteen slots with a fixed pattern and leaves bits 48 to 63 as they were.
        /// After the first two assignments the low six bits are 1 | 2 &lt;&lt; 3 = 0x11. Called on
        /// the SPB20Data.SPB20UP field it changes that field in place, but called on a copy it does
        /// not.
        /// </summary>
        public void LoadSimulatedUP()
        {
            h1 = 1;
            h2 = 2;
            h3 = 3;
            h4 = 4;
            h5 = 4;
            h6 = 4;
            h7 = 4;
            h8 = 3;
            h9 = 3;
            h10 = 2;
            h11 = 2;
            h12 = 1;
            h13 = 0;
            h14 = 0;
            h15 = 0;
            h16 = 2;
        }

    }
}
