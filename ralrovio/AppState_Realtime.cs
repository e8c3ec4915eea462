/*
 * Exposes read-only accessors over the connected device's latest decoded data, and a timer that
 * keeps that data refreshed. Each accessor returns a neutral default (0, false, NotSpecified,
 * Unknown or an empty text) when no device is connected or when the data object is not the type
 * that device family uses. Derived values come from the converted voltages and currents: power is
 * voltage times current, percentages are fractions of a per-family ceiling clamped to 0..1, and
 * flow directions compare charge and load currents against a 0.1 A threshold. StartRealtimeUpdates
 * creates a repeating timer. On each tick a background task either replays simulated
 * characteristic records or requests the device's characteristics in sequence, then refreshes
 * realtimeVM on the main thread. StopRealtimeUpdates stops and discards the timer, so the next
 * start builds a new one.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ralrovio.Utils;

using Device = Xamarin.Forms.Device;
using Timer = System.Timers.Timer;
using Math = System.Math;

namespace ralrovio
{
    public partial class AppState
    {
        //
        // Props
        //
        public float GetConsumptionPowerPercentValue()
        {
            // The result is a 0..1 fraction of load power against a ceiling chosen by device
            // family and system voltage, not a 0..100 percentage.
            if (ConnectedDevice == null)
                return 0F;

            SystemType sys_type = ConnectedDevice.GetSystemType();

            PELSALIADeviceType device_type = ConnectedDevice.DeviceType;

            // max stays 0 for any family or system type not matched below, for example an Unknown
            // device or an Unknown system; the check after the branches turns that into a 0
            // result.
            float max = 0F;
            if (device_type == PELSALIADeviceType.WDualB || device_type == PELSALIADeviceType.WDualB_E)
            {
                if (sys_type == SystemType.System12)
                    max = ConnectedDevice.MAX_CONSUMPTION_POWER_VALUE_SYS12_WDUALB;
                else if (sys_type == SystemType.System24)
                    max = ConnectedDevice.MAX_CONSUMPTION_POWER_VALUE_SYS24_WDUALB;
            }
            else if (device_type == PELSALIADeviceType.SPB20)
            {
                if (sys_type == SystemType.System12)
                    max = ConnectedDevice.MAX_CONSUMPTION_POWER_VALUE_SYS12_SPB20;
                else if (sys_type == SystemType.System24)
                    max = ConnectedDevice.MAX_CONSUMPTION_POWER_VALUE_SYS24_SPB20;
            }
            else if (device_type == PELSALIADeviceType.SPB_LS)
            {
                if (sys_type == SystemType.System12)
                    max = ConnectedDevice.MAX_CONSUMPTION_POWER_VALUE_SYS12_SPBLS;
                else if (sys_type == SystemType.System24)
                    max = ConnectedDevice.MAX_CONSUMPTION_POWER_VALUE_SYS24_SPBLS;
            }

            // Prevents dividing by zero, or by a negative ceiling, when no ceiling matched.
            if (max <= 0F)
                return 0F;

            // Example: 60 W of load on a 120 W ceiling gives 0.5; 150 W gives 1.25, which the next
            // step clamps to 1.
            float val = GetConsumptionPowerValue() / max;

            // Clamping keeps gauges inside 0..1 even when readings exceed the ceiling.
            if (val > 1F) { val = 1F; }
            else if (val < 0F) { val = 0F; }

            return val;
        }

        public float GetConsumptionPowerValue()
        {
            float val = 0F;

            if (ConnectedDevice == null)
                return val;

            // Load power in watts is battery-1 voltage times load current, both converted by the
            // device object; for example, 12.5 V × 4 A = 50 W.
            val = ConnectedDevice.GetConvertedVBat1() * ConnectedDevice.GetConvertedILoad();

            LOGUtils.Log(TAG, "Consumption W " + val.ToString(), AppDef.VerbD, AppDef.LogRealtimeValues);

            return val;
        }

        public float GetConsumptionCurrentValue()
        {
            float val = 0F;

            if (ConnectedDevice == null)
                return val;

            // Load current only, as converted by the device, with no family checks.
            val = ConnectedDevice.GetConvertedILoad();

            LOGUtils.Log(TAG, "Consumption A " + val.ToString(), AppDef.VerbD, AppDef.LogRealtimeValues);

            return val;
        }

        public float GetConsumptionWH()
        {
            if (ConnectedDevice == null)
                return 0F;

            // The energy counter is read straight from the device data with no conversion here.
            return ConnectedDevice.Data.WhLoad;
        }

        public float GetBattery1Wh()
        {
            if (ConnectedDevice == null)
                return 0F;

            // Only SPB_LS units carry this counter; every other family returns 0.
            if (ConnectedDevice.DeviceType != PELSALIADeviceType.SPB_LS)
                return 0F;

            // The as cast yields null when Data is not SPBLSData, so a mismatched data object also
            // gives 0 rather than an exception.
            SPBLSData data = ConnectedDevice.Data as SPBLSData;
            if (data != null)
            {
                return data.WhInBatt;
            }

            return 0F;
        }

        public ushort GetContaOre()
        {
            if (ConnectedDevice == null)
                return 0;

            // Uses the same SPB_LS-only type check and cast pattern as GetBattery1Wh.
            if (ConnectedDevice.DeviceType != PELSALIADeviceType.SPB_LS)
                return 0;

            SPBLSData data = ConnectedDevice.Data as SPBLSData;
            if (data != null)
            {
                return data.NContatore;
            }

            return 0;
        }

        public int GetSensorActivityMin()
        {
            if (ConnectedDevice == null)
                return 0;

            // Sensor activity exists only in SPB20 data; other families, or a Data object of
            // another type, return 0.
            if (ConnectedDevice.DeviceType == PELSALIADeviceType.SPB20)
            {
                SPB20Data data = ConnectedDevice.Data as SPB20Data;
                if (data != null)
                {
                    return data.SensorActivity;
                }
            }

            return 0;
        }

        public float GetBattery1PowerPercentValue()
        {
            if (ConnectedDevice == null)
                return 0F;

            SystemType sys_type = ConnectedDevice.GetSystemType();

            PELSALIADeviceType device_type = ConnectedDevice.DeviceType;

            // Uses the same ceiling selection as the consumption percentage but with battery-1
            // limits; unmatched combinations leave max at 0 and return 0.
            float max = 0F;
            if (device_type == PELSALIADeviceType.WDualB || device_type == PELSALIADeviceType.WDualB_E)
            {
                if (sys_type == SystemType.System12)
                    max = ConnectedDevice.MAX_BATTERY1_POWER_VALUE_SYS12_WDUALB;
                else if (sys_type == SystemType.System24)
                    max = ConnectedDevice.MAX_BATTERY1_POWER_VALUE_SYS24_WDUALB;
            }
            else if (device_type == PELSALIADeviceType.SPB20)
            {
                if (sys_type == SystemType.System12)
                    max = ConnectedDevice.MAX_BATTERY1_POWER_VALUE_SYS12_SPB20;
                else if (sys_type == SystemType.System24)
                    max = ConnectedDevice.MAX_BATTERY1_POWER_VALUE_SYS24_SPB20;
            }
            else if (device_type == PELSALIADeviceType.SPB_LS)
            {
                if (sys_type == SystemType.System12)
                    max = ConnectedDevice.MAX_BATTERY1_POWER_VALUE_SYS12_SPBLS;
                else if (sys_type == SystemType.System24)
                    max = ConnectedDevice.MAX_BATTERY1_POWER_VALUE_SYS24_SPBLS;
            }

            if (max <= 0F)
                return 0F;

            // Example: 30 W on a 60 W ceiling gives 0.5.
            float val = GetBattery1PowerValue() / max;

            if (val > 1F) { val = 1F; }
            else if (val < 0F) { val = 0F; }

            return val;
        }

        public float GetBattery1PowerValue()
        {
            float val = 0F;

            if (ConnectedDevice == null)
                return val;

            // Only WDualB-style data carries FlagService1; for other families the cast is null and
            // the flag checks are skipped.
            WDualBData dataw = ConnectedDevice.Data as WDualBData;
            if (dataw != null)
            {
                // When bit9 is set, the method reports 0 W whatever the measured currents are.
                if (dataw.FlagService1.bit9 == 1)
                    return val;

                // if Batt1 not connected
                if (dataw.FlagService1.bit10 == 0)
                    return val;
            }

            // Battery power is battery-1 voltage times the magnitude of the net current, so
            // charging and discharging both give a positive value; for example, 12 V with 2 A
            // charge and 5 A load gives 12 × |2 − 5| = 36 W.
            val = ConnectedDevice.GetConvertedVBat1() * Math.Abs(ConnectedDevice.GetConvertedICharge() - ConnectedDevice.GetConvertedILoad());

            LOGUtils.Log(TAG, "Battery 1 W " + val.ToString(), AppDef.VerbD, AppDef.LogRealtimeValues);

            return val;
        }

        public float GetBattery1VoltageValue()
        {
            float val = 0F;

            if (ConnectedDevice == null)
                return val;

            // Returns the converted battery-1 voltage for every family.
            val = ConnectedDevice.GetConvertedVBat1();

            LOGUtils.Log(TAG, "Battery 1 V " + val.ToString(), AppDef.VerbD, AppDef.LogRealtimeValues);

            return val;
        }

        public string GetBattery1TemperatureTxt()
        {
            String text = String.Empty;

            // An empty string is returned when there is no device or it has no data yet.
            if (ConnectedDevice == null || ConnectedDevice.Data == null)
                return text;

            // SPB_LS reports temperature as an NTC reading that is mapped to a text range; other
            // families fall through to the numeric format at the end.
            if (this.GetConnectedDeviceType() == PELSALIADeviceType.SPB_LS)
            {
                String FIRST_T_SENSOR_TEMPERATURE_STRING  = ">55°C";
                String ERROR_T_SENSOR_TEMPERATURE_STRING  = "Err-NTC";

                // one range per 4 NTC steps, starting at 17
                String[] temperatureRanges = {
                                               /*00*/   "55°C",
                                               /*01*/   "49/54°C",
                                               /*02*/   "44/48°C",
                                               /*03*/   "40/43°C",
                                               /*04*/   "36/39°C",
                                               /*05*/   "32/35°C",
                                               /*06*/   "29/31°C",
                                               /*07*/   "27/28°C",
                                               /*08*/   "23/25°C",
                                               /*09*/   "20/22°C",
                                               /*10*/   "17/19°C",
                                               /*11*/   "14/16°C",
                                               /*12*/   "12/14°C",
                                               /*13*/   "9/11°C",
                                               /*14*/   "6/8°C",
                                               /*15*/   "4/6°C",
                                               /*16*/   "1/3°C",
                                               /*17*/   "-2/0°C",
                                               /*18*/   "-4/-2°C",
                                               /*19*/   "-7/-5°C",
                                               /*20*/   "<-8°C",
                                             };

                // Readings below 17 sit before the first table entry and show as the hottest text;
                // readings above 119 show as a sensor error.
                if (ConnectedDevice.Data.TBat < 17) { return FIRST_T_SENSOR_TEMPERATURE_STRING; }
                if (ConnectedDevice.Data.TBat > 119) { return ERROR_T_SENSOR_TEMPERATURE_STRING; }

                // Integer division groups readings in fours: TBat 17 to 20 gives index 0, TBat 50
                // gives 33 / 4 = 8 ("23/25°C"), and TBat 100 gives 83 / 4 = 20 ("<-8°C").
                int idx = (ConnectedDevice.Data.TBat - 17) / 4;

                // Readings 101 to 119 give indexes 21 to 25, past the 21-entry table, so they skip
                // this return and are formatted numerically below.
                if (idx < temperatureRanges.Length)
                {
                    return temperatureRanges[idx];
                }
            }

            // Formats the converted temperature with no decimals; for example, 23.6 becomes
            // "24°C".
            text = String.Format("{0:F0}", State.GetBattery1TemperatureValue()) + "°C";

            return text;
        }

        public float GetBattery1TemperatureValue()
        {
            float val = 0F;

            if (ConnectedDevice == null)
                return val;

            // Converted temperature, with no family checks.
            val = ConnectedDevice.GetConvertedTBat();

            LOGUtils.Log(TAG, "Battery 1 Temp " + val.ToString(), AppDef.VerbD, AppDef.LogRealtimeValues);

            return val;
        }

        public BatteryType GetBattery1Type()
        {
            // NotSpecified is returned with no device, for both WDualB variants, for Unknown
            // devices, and for SPB_LS data that fails the cast.
            BatteryType batt_type = BatteryType.NotSpecified;

            if (ConnectedDevice == null)
                return batt_type;

            if (ConnectedDevice.DeviceType == PELSALIADeviceType.WDualB)
            {
                batt_type = BatteryType.NotSpecified;
            }
            else if (ConnectedDevice.DeviceType == PELSALIADeviceType.WDualB_E)
            {
                batt_type = BatteryType.NotSpecified;
            }
            else if (ConnectedDevice.DeviceType == PELSALIADeviceType.SPB20)
            {
                // SPB20 derives the type from Setup_VEoc: 1 means Seal, 2 to 9 means Lithium, and
                // 0 or anything above 9 stays Flood.
                batt_type = BatteryType.Flood;
                if (ConnectedDevice.Data.Setup_VEoc == 1)
                    batt_type = BatteryType.Seal;
                else if (ConnectedDevice.Data.Setup_VEoc > 1 && ConnectedDevice.Data.Setup_VEoc <= 9)
                    batt_type = BatteryType.Lithium;
            }
            else if (ConnectedDevice.DeviceType == PELSALIADeviceType.SPB_LS)
            {
                SPBLSData data = ConnectedDevice.Data as SPBLSData;
                if (data != null)
                {
                    // Seal is the SPB_LS default; only firmware with a major version of 2 or later
                    // is read for a type bit.
                    batt_type = BatteryType.Seal;

                    if (GetFWVersionMajor() >= 2)
                    {
                        // Masks bit 7 of Setup2 and shifts it down to 0 or 1; for example, Setup2
                        // 0b1000_0011 gives 1 (Seal) and 0b0000_0011 gives 0 (Lithium).
                        byte type_bit7 = (byte)((data.Setup2 & 0b_1000_0000)>>7);
                        if(type_bit7==0) { batt_type = BatteryType.Lithium; } else { batt_type = BatteryType.Seal; }
                    }
                }
            }

            return batt_type;
        }

        public float GetBattery2PowerPercentValue()
        {
            if (ConnectedDevice == null)
                return 0F;

            // Only WDualB-family devices have a second battery; SPB20, SPB_LS and Unknown return
            // 0.
            if (ConnectedDevice.DeviceType == PELSALIADeviceType.Unknown || ConnectedDevice.DeviceType == PELSALIADeviceType.SPB20 || ConnectedDevice.DeviceType == PELSALIADeviceType.SPB_LS)
                return 0F;

            SystemType sys_type = ConnectedDevice.GetSystemType();

            float max = 0F;
            // Any device type reaching this point uses the WDualB ceilings; an unknown system type
            // leaves max at 0 and returns 0.
            if(sys_type == SystemType.System12)
                max = ConnectedDevice.MAX_BATTERY2_POWER_VALUE_SYS12_WDUALB;
            else if(sys_type == SystemType.System24)
                max = ConnectedDevice.MAX_BATTERY2_POWER_VALUE_SYS24_WDUALB;

            if (max <= 0F)
                return 0F;

            // Battery-2 power keeps its sign, so a discharging battery gives a negative fraction,
            // which the clamp turns into 0.
            float val = GetBattery2PowerValue() / max;

            if (val > 1F) { val = 1F; }
            else if (val < 0F) { val = 0F; }

            return val;
        }

        public float GetBattery2PowerValue()
        {
            float val = 0F;

            if (ConnectedDevice == null)
                return val;

            if (ConnectedDevice.DeviceType == PELSALIADeviceType.Unknown || ConnectedDevice.DeviceType == PELSALIADeviceType.SPB20 || ConnectedDevice.DeviceType == PELSALIADeviceType.SPB_LS)
                return val;

            WDualBData dataw = ConnectedDevice.Data as WDualBData;
            if (dataw != null)
            {
                // Uses the same bit9 check as battery 1, while bit11 is tested in place of bit10.
                if (dataw.FlagService1.bit9 == 1)
                    return val;

                // if Batt2 not connected
                if (dataw.FlagService1.bit11 == 0)
                    return val;
            }

            // Here the net current keeps its sign, so 13 V with 2 A charge and 5 A load gives 13 ×
            // −3 = −39 W, while 6 A charge and 2 A load gives 52 W.
            val = ConnectedDevice.GetConvertedVBat2() * (ConnectedDevice.GetConvertedICharge() - ConnectedDevice.GetConvertedILoad());

            LOGUtils.Log(TAG, "Battery 2 W " + val.ToString(), AppDef.VerbD, AppDef.LogRealtimeValues );

            return val;
        }

        public float GetBattery2VoltageValue()
        {
            float val = 0F;

            if (ConnectedDevice == null)
                return val;

            // The second-battery voltage is read only for WDualB-family devices.
            if (ConnectedDevice.DeviceType == PELSALIADeviceType.Unknown || ConnectedDevice.DeviceType == PELSALIADeviceType.SPB20 || ConnectedDevice.DeviceType == PELSALIADeviceType.SPB_LS)
                return val;

            val = ConnectedDevice.GetConvertedVBat2();

            LOGUtils.Log(TAG, "Battery 2 V " + val.ToString(), AppDef.VerbD, AppDef.LogRealtimeValues);

            return val;
        }

        public bool IsProductionFeedLoad()
        {
            // Reports false when no device is connected.
            if (ConnectedDevice == null)
                return false;

            // Production counts as feeding the load once at least 0.1 A reaches it; smaller
            // readings count as no flow.
            return GetProdToConsCurrentValue() >= 0.1;
        }

        public float GetProdToConsCurrentValue()
        {
            if (ConnectedDevice == null)
                return 0F;

            // The current from production to the load is the smaller of the charge and load
            // currents: 5 A charge with 3 A load gives 3 A, and 2 A charge with 3 A load gives 2
            // A.
            float ich = ConnectedDevice.GetConvertedICharge();
            float iload = ConnectedDevice.GetConvertedILoad();

            if(ich > iload)
                return iload;

            return ich;
        }

        public bool IsProductionFeedBattery1()
        {
            if (ConnectedDevice == null)
                return false;

            // Flag checks apply only to WDualB-style data; other families go straight to the
            // current comparison.
            WDualBData dataw = ConnectedDevice.Data as WDualBData;
            if (dataw != null)
            {
                if (dataw.FlagService1.bit9 == 1)
                    return false;

                // if Batt1 not connected
                if (dataw.FlagService1.bit10 == 0)
                    return false;
            }

            // Production charges battery 1 when charge exceeds load by at least 0.1 A; for
            // example, 5 A − 3 A = 2 A gives true, while 3.05 A − 3 A gives false.
            return (ConnectedDevice.GetConvertedICharge() - ConnectedDevice.GetConvertedILoad()) >= 0.1;
        }

        public float GetProdToBatt1CurrentValue()
        {
            if (ConnectedDevice == null)
                return 0F;

            WDualBData dataw = ConnectedDevice.Data as WDualBData;
            if (dataw != null)
            {
                if (dataw.FlagService1.bit9 == 1)
                    return 0F;

                // if Batt1 not connected
                if (dataw.FlagService1.bit10 == 0)
                    return 0F;
            }

            // Returns the signed surplus, which is negative when the load draws more than
            // production supplies; IsProductionFeedBattery1 decides whether that flow is shown.
            return (ConnectedDevice.GetConvertedICharge() - ConnectedDevice.GetConvertedILoad());
        }

        public bool IsProductionFeedBattery2()
        {
            if (ConnectedDevice == null)
                return false;

            // Unknown devices, and then the single-battery families, never report production into
            // battery 2.
            if (ConnectedDevice.DeviceType == PELSALIADeviceType.Unknown)
                return false;

            if (ConnectedDevice.DeviceType == PELSALIADeviceType.SPB20 || ConnectedDevice.DeviceType == PELSALIADeviceType.SPB_LS)
                return false;

            WDualBData dataw = ConnectedDevice.Data as WDualBData;
            if (dataw != null)
            {
                if (dataw.FlagService1.bit9 == 1)
                    return false;

                // if Batt2 not connected
                if (dataw.FlagService1.bit11 == 0)
                    return false;
            }

            // Applies the same 0.1 A surplus rule as battery 1, gated by the bit11 connection
            // flag.
            return (ConnectedDevice.GetConvertedICharge() - ConnectedDevice.GetConvertedILoad()) >= 0.1;
        }

        public float GetProdToBatt2CurrentValue()
        {
            if (ConnectedDevice == null)
                return 0F;

            if (ConnectedDevice.DeviceType == PELSALIADeviceType.Unknown || ConnectedDevice.DeviceType == PELSALIADeviceType.SPB20 || ConnectedDevice.DeviceType == PELSALIADeviceType.SPB_LS)
                return 0F;

            WDualBData dataw = ConnectedDevice.Data as WDualBData;
            if (dataw != null)
            {
                if (dataw.FlagService1.bit9 == 1)
                    return 0F;

                // if Batt2 not connected
                if (dataw.FlagService1.bit11 == 0)
                    return 0F;
            }

            // Uses the same signed arithmetic as GetProdToBatt1CurrentValue; only the guards
            // differ.
            return (ConnectedDevice.GetConvertedICharge() - ConnectedDevice.GetConvertedILoad());
        }

        public bool IsBattery1FeedLoad()
        {
            if (ConnectedDevice == null)
                return false;

            // Battery 1 feeds the load when load exceeds charge by at least 0.1 A; between −0.1 A
            // and +0.1 A, neither this nor IsProductionFeedBattery1 is true.
            return (ConnectedDevice.GetConvertedILoad() - ConnectedDevice.GetConvertedICharge()) >= 0.1;
        }

        public float GetBatt1ToConsCurrentValue()
        {
            if (ConnectedDevice == null)
                return 0F;

            // Takes the absolute difference, so it is positive in both directions; 3 A load with 5
            // A charge also gives 2 A.
            return Math.Abs(ConnectedDevice.GetConvertedILoad() - ConnectedDevice.GetConvertedICharge());
        }

        public short IsInLowBattery()
        {
            if (ConnectedDevice == null)
                return 0;

            // The alarm getters forward the device's short flag unchanged; GetEmoticonState
            // compares these flags with 1.
            return ConnectedDevice.IsInLowBattery();
        }

        public short IsInLowLowBattery()
        {
            if (ConnectedDevice == null)
                return 0;

            // The low-low alarm follows the same forwarding pattern and returns 0 when no device
            // is connected.
            return ConnectedDevice.IsInLowLowBattery();
        }

        public short IsInOverTemp()
        {
            if (ConnectedDevice == null)
                return 0;

            // Forwards the device's overtemperature flag.
            return ConnectedDevice.IsInOvertemp();
        }

        public short IsInOverLoad()
        {
            if (ConnectedDevice == null)
                return 0;

            // Forwards the device's overload flag.
            return ConnectedDevice.IsInOverload();
        }

        public short IsInOverVolt()
        {
            if (ConnectedDevice == null)
                return 0;

            // Overvoltage is reported only for SPB_LS; other families always read 0.
            if (ConnectedDevice.DeviceType != PELSALIADeviceType.SPB_LS)
                return 0;

            return ConnectedDevice.IsInOvervolt();
        }

        public int GetConsumptionState()
        {
            if (ConnectedDevice == null)
                return 0;

            // The consumption state comes from different flag bits per family: FlagService1 bit6
            // for WDualB and WDualB_E, and FlagService0 bit11 for SPB20; other families return 0.
            if(ConnectedDevice.DeviceType == PELSALIADeviceType.WDualB || ConnectedDevice.DeviceType == PELSALIADeviceType.WDualB_E)
            {
                WDualBData dataw = ConnectedDevice.Data as WDualBData;
                if (dataw != null)
                {
                    return dataw.FlagService1.bit6;
                }
            }

            if (ConnectedDevice.DeviceType == PELSALIADeviceType.SPB20)
            {
                SPB20Data data20 = ConnectedDevice.Data as SPB20Data;
                if (data20 != null)
                {
                    return data20.FlagService0.bit11;
                }
            }

            return 0;
        }

        public bool IsBattery2Present()
        {
            if (ConnectedDevice == null)
                return false;

            // Presence is decided by device family alone, not by the battery-2 connection flag.
            return ConnectedDevice.DeviceType == PELSALIADeviceType.WDualB || ConnectedDevice.DeviceType == PELSALIADeviceType.WDualB_E;
        }

        public int GetBattery2State()
        {
            if (ConnectedDevice == null)
                return 0;

            // Any WDualBData reports FlagService1 bit8, with no device-type check.
            WDualBData dataw = ConnectedDevice.Data as WDualBData;
            if (dataw != null)
            {
                return dataw.FlagService1.bit8;
            }

            return 0;
        }

        public int GetEmoticonState()
        {
            // 0=Smile
            // 1=Sad
            // 2=Dead
            // 3=Low Batt Alarm

            if (ConnectedDevice == null)
                return 2;

            // No device returns 2 above, and an Unknown system type also returns 2.
            SystemType sys_type = ConnectedDevice.GetSystemType();

            if (sys_type == SystemType.Unknown)
                return 2;

            // res starts at 0, so a system type other than 12 V, 24 V or Unknown gives 0.
            int res = 0;

            float vbat = ConnectedDevice.GetConvertedVBat1();

            if (sys_type == SystemType.System12)
            {
                // The 12 V thresholds are: 13.3 V or more gives 0, from 12.4 V up to 13.3 V gives
                // 1, and below 12.4 V gives 2; for example, 12.8 V gives 1.
                if(vbat >= 13.3) { res = 0; }
                else if (vbat < 13.3 && vbat >= 12.4) { res = 1; }
                else if (vbat < 12.4) { res = 2; }

                // Either low-battery alarm overrides the voltage result with 3, which is why this
                // check comes after the thresholds.
                if(IsInLowBattery() == 1 || IsInLowLowBattery() == 1) { res = 3; }
            }
            else if(sys_type == SystemType.System24)
            {
                // The 24 V thresholds are double the 12 V ones, 26.6 V and 24.8 V; for example,
                // 25.0 V gives 1.
                if (vbat >= 26.6) { res = 0; }
                else if (vbat < 26.6 && vbat >= 24.8) { res = 1; }
                else if (vbat < 24.8) { res = 2; }

                if (IsInLowBattery() == 1 || IsInLowLowBattery() == 1) { res = 3; }

            }

            return res;
        }

        public ushort GetBatteryCyclesCount()
        {
            if (ConnectedDevice == null)
                return 0;

            // The lifetime counters here and below are read directly from Data for every family.
            return ConnectedDevice.Data.NCicli;
        }

        public ushort GetBatteryLowBattCount()
        {
            if (ConnectedDevice == null)
                return 0;

            return ConnectedDevice.Data.NLowBattery;
        }

        public ushort GetBatteryOverLoadCount()
        {
            if (ConnectedDevice == null)
                return 0;

            return ConnectedDevice.Data.NOverLoad;
        }

        public ushort GetBatteryOverTempCount()
        {
            if (ConnectedDevice == null)
                return 0;

            return ConnectedDevice.Data.NOverTemp;
        }

        public ushort GetBatteryOverVoltCount()
        {
            if (ConnectedDevice == null)
                return 0;

            return ConnectedDevice.Data.NOverVolt;
        }

        public bool IsTestModeEnabled()
        {
            if (ConnectedDevice == null)
                return false;

            // Test mode, aux port and test lamp level are delegated to SPB20Data; they read false
            // or 0 for every other family.
            if (ConnectedDevice.DeviceType == PELSALIADeviceType.SPB20)
            {
                SPB20Data data = ConnectedDevice.Data as SPB20Data;
                if (data != null)
                {
                    return data.IsTestModeEnabled();
                }
            }

            return false;
        }

        public bool IsAuxPortEnabled()
        {
            if (ConnectedDevice == null)
                return false;

            if (ConnectedDevice.DeviceType == PELSALIADeviceType.SPB20)
            {
                SPB20Data data = ConnectedDevice.Data as SPB20Data;
                if (data != null)
                {
                    return data.IsAuxPortEnabled();
                }
            }

            return false;
        }

        public byte GetTestLampLevel()
        {
            if (ConnectedDevice == null)
                return 0;

            if (ConnectedDevice.DeviceType == PELSALIADeviceType.SPB20)
            {
                SPB20Data data = ConnectedDevice.Data as SPB20Data;
                if (data != null)
                {
                    return data.GetTestLampLevel();
                }
            }

            return 0;
        }

        public SystemType GetDeviceSystemType()
        {
            if (ConnectedDevice == null)
                return SystemType.Unknown;

            // Returns Unknown when no device is connected, the same value GetEmoticonState treats
            // as no usable system.
            return ConnectedDevice.GetSystemType();
        }

        public ushort GetBattery1VEoC()
        {
            if (ConnectedDevice == null)
                return 0;

            // The setup values below are returned raw from the device data, with no unit
            // conversion.
            return ConnectedDevice.Data.Setup_VEoc;
        }

        public ushort GetBattery2VEoC()
        {
            if (ConnectedDevice == null)
                return 0;

            // Battery-2 setup values exist only in WDualBData; other data types give 0.
            WDualBData dataw = ConnectedDevice.Data as WDualBData;
            if (dataw != null)
            {
                return dataw.Setup_VEocBatt2;
            }

            return 0;
        }

        public ushort GetBattery1VLB()
        {
            if (ConnectedDevice == null)
                return 0;

            return ConnectedDevice.Data.Setup_VLB;
        }

        public ushort GetBattery2VLowBatt()
        {
            if (ConnectedDevice == null)
                return 0;

            WDualBData dataw = ConnectedDevice.Data as WDualBData;
            if (dataw != null)
            {
                return dataw.VLowBatt2;
            }

            return 0;
        }

        public ushort GetBattery1VELB()
        {
            if (ConnectedDevice == null)
                return 0;

            return ConnectedDevice.Data.Setup_VELB;
        }

        public ushort GetBattery1LoadModeWDualB()
        {
            if (ConnectedDevice == null)
                return 0;

            WDualBData dataw = ConnectedDevice.Data as WDualBData;
            if (dataw != null)
            {
                // Load mode has separate getters per family because WDualB and SPB20 store it in
                // different fields of different widths (ushort versus byte).
                return dataw.Setup_LoadMode_PELSALIA;
            }

            return 0;
        }

        public byte GetBattery1LoadModeSPB20()
        {
            if (ConnectedDevice == null)
                return 0;

            SPB20Data data20 = ConnectedDevice.Data as SPB20Data;
            if (data20 != null)
            {
                return data20.Setup_LoadMode_SPB20;
            }

            return 0;
        }

        public byte GetBattery1AuxModeSPB20()
        {
            if (ConnectedDevice == null)
                return 0;

            SPB20Data data20 = ConnectedDevice.Data as SPB20Data;
            if (data20 != null)
            {
                return data20.Setup_AuxMode_SPB20;
            }

            return 0;
        }

        public ushort GetBattery1VNight()
        {
            if (ConnectedDevice == null)
                return 0;

            return ConnectedDevice.Data.Setup_Vnight;
        }

        public short GetBattery1TAbs()
        {
            if (ConnectedDevice == null)
                return 0;

            WDualBData dataw = ConnectedDevice.Data as WDualBData;
            if (dataw != null)
            {
                // Returns the bytes member of Setup_Tabs as a short.
                return dataw.Setup_Tabs.bytes;
            }

            return 0;
        }

        public ushort GetBattery1FloatOutput()
        {
            if (ConnectedDevice == null)
                return 0;

            WDualBData dataw = ConnectedDevice.Data as WDualBData;
            if (dataw != null)
            {
                return dataw.VExitFloat;
            }

            return 0;
        }

        public UInt64 GetSPB20UserProfile()
        {
            if (ConnectedDevice == null)
                return 0;

            if (ConnectedDevice.DeviceType == PELSALIADeviceType.SPB20)
            {
                SPB20Data data20 = ConnectedDevice.Data as SPB20Data;
                if (data20 != null)
                {
                    // The SPB20 user profile is returned as its 64-bit bytes value, or 0 when
                    // absent.
                    return data20.SPB20UP.bytes;
                }
            }

            return 0;
        }

        public byte GetSPBLSSetup1()
        {
            if (ConnectedDevice == null)
                return 0;

            // The SPB_LS getters check both the device type and the data cast; if either fails
            // they return 0.
            if (ConnectedDevice.DeviceType == PELSALIADeviceType.SPB_LS)
            {
                SPBLSData dataspb_ls = ConnectedDevice.Data as SPBLSData;
                if (dataspb_ls != null)
                {
                    return dataspb_ls.Setup1;
                }
            }
            return 0;
        }

        public byte GetSPBLSSetup2()
        {
            if (ConnectedDevice == null)
                return 0;

            if (ConnectedDevice.DeviceType == PELSALIADeviceType.SPB_LS)
            {
                SPBLSData dataspb_ls = ConnectedDevice.Data as SPBLSData;
                if (dataspb_ls != null)
                {
                    return dataspb_ls.Setup2;
                }
            }
            return 0;
        }

        public byte GetSPBLSCurrentHour()
        {
            if (ConnectedDevice == null)
                return 0;

            if (ConnectedDevice.DeviceType == PELSALIADeviceType.SPB_LS)
            {
                SPBLSData dataspb_ls = ConnectedDevice.Data as SPBLSData;
                if (dataspb_ls != null)
                {
                    return dataspb_ls.CurrentHour;
                }
            }
            return 0;
        }

        public HourFlagByte GetSPBLSProgramH()
        {
            // Schedule getters return a newly constructed HourFlagByte when no SPB_LS data is
            // available.
            if (ConnectedDevice == null)
                return new HourFlagByte();

            if (ConnectedDevice.DeviceType == PELSALIADeviceType.SPB_LS)
            {
                SPBLSData dataspb_ls = ConnectedDevice.Data as SPBLSData;
                if (dataspb_ls != null)
                {
                    return dataspb_ls.ProgramH;
                }
            }
            return new HourFlagByte();
        }

        public HourFlagByte GetSPBLSProgramL()
        {
            if (ConnectedDevice == null)
                return new HourFlagByte();

            if (ConnectedDevice.DeviceType == PELSALIADeviceType.SPB_LS)
            {
                SPBLSData dataspb_ls = ConnectedDevice.Data as SPBLSData;
                if (dataspb_ls != null)
                {
                    return dataspb_ls.ProgramL;
                }
            }
            return new HourFlagByte();
        }

        public HourFlagByte GetSPBLSRidottaH()
        {
            if (ConnectedDevice == null)
                return new HourFlagByte();

            if (ConnectedDevice.DeviceType == PELSALIADeviceType.SPB_LS)
            {
                SPBLSData dataspb_ls = ConnectedDevice.Data as SPBLSData;
                if (dataspb_ls != null)
                {
                    return dataspb_ls.RidottaH;
                }
            }
            return new HourFlagByte();
        }

        public HourFlagByte GetSPBLSRidottaL()
        {
            if (ConnectedDevice == null)
                return new HourFlagByte();

            if (ConnectedDevice.DeviceType == PELSALIADeviceType.SPB_LS)
            {
                SPBLSData dataspb_ls = ConnectedDevice.Data as SPBLSData;
                if (dataspb_ls != null)
                {
                    return dataspb_ls.RidottaL;
                }
            }
            return new HourFlagByte();
        }

        //
        // AUX
        //

        private void StartRealtimeUpdates()
        {
            // Creates and wires the timer only once; later calls just restart it, so the Elapsed
            // handler is not attached to the same timer twice.
            if (realtimeUpdateTimer == null)
            {
                realtimeUpdateTimer = new Timer();
                // AutoReset makes the timer fire every REALTIME_DATA_UPDATETIME milliseconds until
                // it is stopped.
                realtimeUpdateTimer.AutoReset = true; // repeat
                realtimeUpdateTimer.Interval = AppDef.REALTIME_DATA_UPDATETIME;
                realtimeUpdateTimer.Elapsed += RealtimeUpdateTimer_Elapsed;
            }

            if (realtimeUpdateTimer != null)
                realtimeUpdateTimer.Start();
        }

        private void RealtimeUpdateTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // With no realtime view model there is nothing to refresh, so the tick skips reading
            // altogether.
            if(realtimeVM == null)
                return;

            // System.Timers.Timer raises Elapsed on a thread-pool thread; the async work is
            // started with Task.Run and the handler returns without awaiting it.
            Task.Run(async () =>
            {
                ErrorCode ret = ErrorCode.Unknown;

                // When simulation is enabled and records exist, recorded characteristic payloads
                // are replayed instead of reading the device.
                if(AppDef.SIMULATE_BLE_REALTIME_DATA && realtime_simulated_datas != null && realtime_simulated_datas.Count > 0)
                {
                    // Takes a snapshot of the replay position; records whose idx equals it form
                    // one simulated frame.
                    int idx = realtime_simulated_idx;

                    RealtimeSimulatedData rc3 = null;
                    RealtimeSimulatedData rc6 = null;
                    RealtimeSimulatedData rc7 = null;

                    // Collects one record each for characteristics 3, 6 and 7 in this frame,
                    // stopping early once all three are found; other charact values are ignored.
                    foreach (RealtimeSimulatedData data in realtime_simulated_datas)
                    {
                        if (data.idx == idx)
                        {
                            if (data.charact == 3) { rc3 = data; }
                            else if (data.charact == 6) { rc6 = data; }
                            else if (data.charact == 7) { rc7 = data; }
                        }

                        if(rc3 != null && rc6 != null && rc7 != null)
                            break;
                    }

                    // If the frame lacks a characteristic, the fallback loop scans the whole list
                    // without breaking, so it picks the last record of that characteristic.
                    if (rc3 == null)
                    {
                        foreach (RealtimeSimulatedData data in realtime_simulated_datas)
                        {
                            if (data.charact == 3) { rc3 = data; }
                        }
                    }

                    if (rc6 == null)
                    {
                        foreach (RealtimeSimulatedData data in realtime_simulated_datas)
                        {
                            if (data.charact == 6) { rc6 = data; }
                        }
                    }

                    if (rc7 == null)
                    {
                        foreach (RealtimeSimulatedData data in realtime_simulated_datas)
                        {
                            if (data.charact == 7) { rc7 = data; }
                        }
                    }

                    // Characteristic 3 goes to UpdateCharact3, 6 goes to UpdateCharactData0, and 7
                    // goes to UpdateCharactData1.
                    if (rc3 != null)
                        ConnectedDevice.UpdateCharact3(rc3.data);

                    if (rc6 != null)
                        ConnectedDevice.UpdateCharactData0(rc6.data);

                    if (rc7 != null)
                        ConnectedDevice.UpdateCharactData1(rc7.data);

                    // The position advances by one per tick and wraps at the list Count; with 9
                    // records it runs 0 to 8 and back to 0, even when fewer distinct frame indexes
                    // exist.
                    realtime_simulated_idx++;

                    if (realtime_simulated_idx >= realtime_simulated_datas.Count)
                        realtime_simulated_idx = 0;

                    // A replay always counts as success, which clears any earlier warning.
                    ret = ErrorCode.Success;
                }
                else
                {
                    if (ConnectedDevice == null)
                    {
                        // With no device the tick reports NullObject, which the GUI step shows as
                        // a warning.
                        ret = ErrorCode.NullObject;
                    }
                    else
                    {
                        // SPB_LS units are polled with a single logger request; other families go
                        // through the characteristic request chain.
                        if (ConnectedDevice.DeviceType == PELSALIADeviceType.SPB_LS)
                        {
                            ret = await BT_RequestWLogger_SPBLS();
                        }
                        else
                        {
                            // Each request runs only if the previous one succeeded, so ret holds
                            // the first failure code and later reads are skipped.
                            ret = await BLE_RequestCharacteristic3();

                            if (ret == ErrorCode.Success)
                                ret = await BLE_RequestCharacteristic4();

                            // SPB20 reads Data1 before Data0, while WDualB reads Data0 before
                            // Data1; any other family stops after characteristics 3 and 4.
                            if (ConnectedDevice.DeviceType == PELSALIADeviceType.SPB20)
                            {
                                if (ret == ErrorCode.Success)
                                    ret = await BLE_RequestCharacteristicData1_SPB20();

                                if (ret == ErrorCode.Success)
                                    ret = await BLE_RequestCharacteristicData0_SPB20();
                            }
                            else if (ConnectedDevice.DeviceType == PELSALIADeviceType.WDualB || ConnectedDevice.DeviceType == PELSALIADeviceType.WDualB_E)
                            {
                                if (ret == ErrorCode.Success)
                                    ret = await BLE_RequestCharacteristicData0_WDualB();

                                if (ret == ErrorCode.Success)
                                    ret = await BLE_RequestCharacteristicData1_WDualB();
                            }
                        }

                        // The recording index advances only after a fully successful read while
                        // registration is active.
                        if (ret == ErrorCode.Success && IsRegisteringData)
                        {
                            realtime_data_idx++;
                        }
                    }

                }

                // The GUI update is queued to the main thread because this code runs on a
                // background task.
                Device.BeginInvokeOnMainThread(() =>
                {
                    // realtimeVM is checked again because it can be cleared between the tick and
                    // this dispatch.
                    if (realtimeVM == null)
                        return;

                    realtimeVM.UpdateGUI();

                    // The error code is shown as its byte value; on success, null is passed to
                    // clear any previous warning.
                    if (ret != ErrorCode.Success)
                        realtimeVM.SetWarning("Warning! Read realtime failed with code: " + (byte)ret);
                    else
                        realtimeVM.SetWarning(null);
                });
            });
        }

        private void StopRealtimeUpdates()
        {
            // Stops and drops the timer, so the next StartRealtimeUpdates builds a fresh timer
            // with its own handler; a tick whose task is already running still finishes and queues
            // its GUI update.
            if (realtimeUpdateTimer != null)
            {
                realtimeUpdateTimer.Stop();
            }
            realtimeUpdateTimer = null;
        }
    }
}
