/*
 * Builds the option lists that the settings pickers show, and holds the numeric setting IDs and
 * label strings for those settings. Each list is a List of SelectorItem whose Id is the raw value
 * to store and whose Name is the text to show. Most voltage lists are computed from the system
 * type, and 24 V values are mostly double the 12 V ones. Many lists also depend on the device type
 * read from AppState at call time, and a device or system type that no branch matches gives an
 * empty list. GetSelected maps a stored raw value back to its item, and GetLightHours turns four
 * hour flag bytes into sixteen LightHourVM rows.
 */
using System;
using System.Collections.Generic;
namespace ralrovio
{
    public class SettingsFactory
    {
        /// <summary>
        /// IDs come in three groups: 4096, 4352 and 4608 (0x1000, 0x1100, 0x1200) each name a
        /// group, and the group's entries count up from the next value.
        /// </summary>
        public static int ID_BATT1 = 4096;
        public static int ID_BATT1_TYPE = 4097;
        public static int ID_BATT1_LOWBATTVOLTAGE = 4098;
        public static int ID_BATT1_LOWBATTOUTVOLTAGE = 4099;
        public static int ID_BATT1_LOADMODE = 4100;
        public static int ID_BATT1_VNIGHT = 4101;
        public static int ID_BATT1_ABSTIME = 4102;
        public static int ID_BATT1_FLOATOUTPUTVOLTAGE = 4103;
        public static int ID_BATT1_AUXMODE = 4104;
        public static int ID_BATT1_USERPROFILE = 4105;
        public static int ID_BATT1_THRESHOLDBATTVOLTAGE = 4106;
        public static int ID_BATT1_THRESHOLDDARK = 4107;
        public static int ID_BATT1_CHARGEVOLTAGE = 4108;
        public static int ID_BATT1_LOWBATTEXIT = 4109;
        public static int ID_BATT1_LIGHTHOURS = 4110;

        public static int ID_BATT2 = 4352;
        public static int ID_BATT2_TYPE = 4353;
        public static int ID_BATT2_ALERTBATTVOLTAGE = 4354;

        public static int ID_OTHERS = 4608;
        public static int ID_OTHERS_PASSWORD = 4609;
        public static int ID_OTHERS_RESETCOUNT = 4610;

        /// <summary>
        /// Labels for the settings rows. BATTERY1_WDUALB and BATTERY_SPB are two headers for the
        /// first battery group, and BATTERY1_TYPE and BATTERY2_TYPE have the same text.
        /// </summary>
        public static string BATTERY1_WDUALB = "Battery 1";
        public static string BATTERY_SPB = "Battery";
        public static string BATTERY1_TYPE = "Battery Type";
        public static string BATTERY1_LOWBATTERYVOLTAGE = "Low Battery Voltage";
        public static string BATTERY1_THRESHOLDBATTERYVOLTAGE = "Threshold Battery Voltage";
        public static string BATTERY1_LOWBATTERYOUTPUTVOLTAGE = "Low Battery Output Voltage";
        public static string BATTERY1_LOADMODE = "Load Mode";
        public static string BATTERY1_AUXMODE = "Aux Mode";
        public static string BATTERY1_VNIGHT = "Sunset Threshold PV Voltage";
        public static string BATTERY1_THRESHOLDDARK = "Threshold Dark";
        public static string BATTERY1_CHARGEVOLTAGE_FIXED = "Charge Voltage (fixed)";
        public static string BATTERY1_CHARGEVOLTAGE_25 = "Charge Voltage (25\u00B0C)";
        public static string BATTERY1_LIGHTHOURS = "Light Hours";
        public static string BATTERY1_ABSTIME = "Absorption Time";
        public static string BATTERY1_FLOATOUTPUTVOLTAGE = "Float Output Voltage";
        public static string BATTERY1_LOWBATTEXIT = "Low Battery Exit";

        public static string BATTERY2 = "Battery 2";
        public static string BATTERY2_TYPE = "Battery Type";
        public static string BATTERY2_ALERTBATTERYVOLTAGE = "Alert Battery Voltage";

        public static string USERPROFILE = "User Profile";

        public static string OTHERS = "Others";
        public static string OTHERS_PASSWORD = "Password";
        public static string OTHERS_RESETCNT = "Reset Counters";


        /// <summary>
        /// IDs 0 and 1 are always Flood and Seal. Lithium entries 2 to 9 are added only for
        /// System12 and System24, so any other system type gets just two entries.
        /// </summary>
        public static List<SelectorItem> GetBatteryTypeList(SystemType sys)
        {
            List<SelectorItem> l = new List<SelectorItem>() {
                new SettingsSelectorItem(0, "Flood"),
                new SettingsSelectorItem(1, "Seal"),
            };

            if (sys == SystemType.System12)
            {
                // Steps of 0.1 from 14.0: ID 2 is "Lithium 14.0" and ID 9 is "Lithium 14.7".
                for (int i = 2; i <= 9; i++)
                {
                    float v = 14.0f + (i - 2) * 0.1f;
                    l.Add(new SettingsSelectorItem(i, String.Format("Lithium {0:F1}", v)));
                }
            }
            else if (sys == SystemType.System24)
            {
                // Steps of 0.2 from 28.0: ID 2 is "Lithium 28.0" and ID 9 is "Lithium 29.4".
                for (int i = 2; i <= 9; i++)
                {
                    float v = 28.0f + (i - 2) * 0.2f;
                    l.Add(new SettingsSelectorItem(i, String.Format("Lithium {0:F1}", v)));
                }
            }

            return l;
        }

        /// <summary>
        /// Returns an empty list for device types other than PELSALIA, WDualB_E and SPB20, and for
        /// unknown system types.
        /// </summary>
        public static List<SelectorItem> GetBatteryLowBattList(SystemType sys)
        {
            List<SelectorItem> l = new List<SelectorItem>() {};

            // The device type is read each time the method runs, so a list built earlier keeps the
            // device it was built for.
            PELSALIADeviceType dev = AppState.State.GetConnectedDeviceType();

            float step = 0.0f;
            if ((dev == PELSALIADeviceType.WDualB) || (dev == PELSALIADeviceType.WDualB_E))
            {
                step = 0.02f;

                if (sys == SystemType.System12)
                {
                    for (int i = 0; i <= 11; i++)
                    {
                        // For WDualB and WDualB_E, each step is 8 × 0.02 = 0.16 V: ID 0 is 10.80 V
                        // and ID 11 is 10.8 + 1.76 = 12.56 V.
                        float v = (float)10.8f + (8 * step) * i;
                        l.Add(new SettingsSelectorItem(i, String.Format("{0:F2} V", v)));
                    }
                }
                else if (sys == SystemType.System24)
                {
                    for (int i = 0; i <= 11; i++)
                    {
                        // Twice the 12 V value: ID 0 is 21.60 V and ID 11 is 25.12 V.
                        float v = (float)(10.8f + (8 * step) * i) * 2;
                        l.Add(new SettingsSelectorItem(i, String.Format("{0:F2} V", v)));
                    }
                }
            }
            else if (dev == PELSALIADeviceType.SPB20)
            {
                step = 0.01f;

                if (sys == SystemType.System12)
                {
                    for (int i = 0; i <= 11; i++)
                    {
                        // For SPB20, each step is 20 × 0.01 = 0.2 V: ID 0 is 10.80 V and ID 11 is
                        // 13.00 V.
                        float v = (float)10.8f + (20 * step) * i;
                        l.Add(new SettingsSelectorItem(i, String.Format("{0:F2} V", v)));
                    }
                }
                else if (sys == SystemType.System24)
                {
                    for (int i = 0; i <= 11; i++)
                    {
                        // Twice the 12 V value: 21.60 V up to 26.00 V.
                        float v = (float)(10.8f + (20 * step) * i) * 2;
                        l.Add(new SettingsSelectorItem(i, String.Format("{0:F2} V", v)));
                    }
                }
            }

            return l;
        }

        public static List<SelectorItem> GetBatteryLowBattOutputList(SystemType sys)
        {
            // "Auto" is ID 0 for every device, so this list is never empty. Voltage entries take
            // IDs 1 to 7.
            List<SelectorItem> l = new List<SelectorItem>() {
                new SettingsSelectorItem(0, "Auto"),
            };


            PELSALIADeviceType dev = AppState.State.GetConnectedDeviceType();

            float step = 0.0f;
            if ((dev == PELSALIADeviceType.WDualB) || (dev == PELSALIADeviceType.WDualB_E))
            {
                step = 0.02f;
                if (sys == SystemType.System12)
                {
                    for (int i = 1; i <= 7; i++)
                    {
                        // For WDualB and WDualB_E: 12.56 + 0.16 × i, so ID 1 is 12.72 V and ID 7
                        // is 13.68 V.
                        float v = (float)12.56f + (8 * step) * i;
                        l.Add(new SettingsSelectorItem(i, String.Format("{0:F2} V", v)));
                    }
                }
                else if (sys == SystemType.System24)
                {
					for (int i = 1; i <= 7; i++)
					{
						// Doubled: ID 1 is 25.44 V and ID 7 is 27.36 V.
						float v = (float)(12.56f + (8 * step) * i) * 2;
						l.Add(new SettingsSelectorItem(i, String.Format("{0:F2} V", v)));
					}
                }
            }
            else if (dev == PELSALIADeviceType.SPB20)
            {
                step = 0.01f;
                if (sys == SystemType.System12)
                {
					for (int i = 1; i <= 7; i++)
					{
						// For SPB20: 12.5 + 0.2 × i, so ID 1 is 12.70 V and ID 7 is 13.90 V.
						float v = (float)12.5f + (20 * step) * i;
						l.Add(new SettingsSelectorItem(i, String.Format("{0:F2} V", v)));
					}
                }
                else if (sys == SystemType.System24)
                {
					for (int i = 1; i <= 7; i++)
					{
                        // Doubled: ID 1 is 25.40 V and ID 7 is 27.80 V.
                        float v = (float)(12.5f + (20 * step) * i) * 2;
						l.Add(new SettingsSelectorItem(i, String.Format("{0:F2} V", v)));
					}
                }
            }

            return l;
        }

        /// <summary>
        /// Has 19 entries: 0 "Always ON", 1–16 hours after sunset, then 17 and 18. The system type
        /// is not used.
        /// </summary>
        public static List<SelectorItem> GetBatteryLoadModeListPELSALIA(SystemType sys)
        {
            List<SelectorItem> l = new List<SelectorItem>() {
                new SettingsSelectorItem(0, "Always ON"),
            };

            for (int i = 1; i <= 16; i++)
            {
                l.Add(new SettingsSelectorItem(i, String.Format("{0:D} hour after sunset", i)));
            }

            l.Add(new SettingsSelectorItem(17, "ON only at Night"));
            l.Add(new SettingsSelectorItem(18, "ON only at Day"));
            return l;
        }

        /// <summary>
        /// Has the same IDs 0–18 as the PELSALIA list, plus IDs 19–23, for 24 entries in all.
        /// </summary>
        public static List<SelectorItem> GetBatteryLoadModeListSPB20(SystemType sys)
        {
            List<SelectorItem> l = new List<SelectorItem>() {
                new SettingsSelectorItem(0, "Always ON"),
            };

            for (int i = 1; i <= 16; i++)
            {
                l.Add(new SettingsSelectorItem(i, String.Format("{0:D} hour after sunset", i)));
            }

            l.Add(new SettingsSelectorItem(17, "ON only at Night"));
            l.Add(new SettingsSelectorItem(18, "ON only at Day"));

            l.Add(new SettingsSelectorItem(19, "Auto 1"));
            l.Add(new SettingsSelectorItem(20, "Auto VBat"));
            l.Add(new SettingsSelectorItem(21, "Midnight 1"));
            l.Add(new SettingsSelectorItem(22, "Midnight 2"));
            l.Add(new SettingsSelectorItem(23, "User Profile"));
            return l;
        }


        /// <summary>
        /// "Always ON" and "Always OFF" take IDs 0 and 1, so the timed entries run from ID 2 to 17
        /// and the night and day modes move to 18 and 19, giving 20 entries.
        /// </summary>
        public static List<SelectorItem> GetBatteryAuxModeListSPB20(SystemType sys)
        {
            List<SelectorItem> l = new List<SelectorItem>() {
                new SettingsSelectorItem(0, "Always ON"),
                new SettingsSelectorItem(1, "Always OFF")
            };

            for (int i = 2; i <= 17; i++)
            {
                l.Add(new SettingsSelectorItem(i, String.Format("{0:D} hour after sunset", i)));
            }

            l.Add(new SettingsSelectorItem(18, "ON only at Night"));
            l.Add(new SettingsSelectorItem(19, "ON only at Day"));

            return l;
        }

        public static List<SelectorItem> GetBatterySunsetList(SystemType sys)
        {
            List<SelectorItem> l = new List<SelectorItem>() {};

            PELSALIADeviceType dev = AppState.State.GetConnectedDeviceType();

            if ((dev == PELSALIADeviceType.WDualB) || (dev == PELSALIADeviceType.WDualB_E))
            {
                // WDualB and WDualB_E get the same four entries for any system type: 2.00, 3.28,
                // 4.56, 5.84. Unlike the other voltage lists, these labels have no "V" suffix.
                for (int i = 0; i <= 3; i++)
                {
                    float v = (float)2.0f + (i) * 1.28f;
                    l.Add(new SettingsSelectorItem(i, String.Format("{0:F2}", v)));
                }
            }
            else if (dev == PELSALIADeviceType.SPB20)
            {
                if (sys == SystemType.System12)
                {
                    for (int i = 0; i <= 8; i++)
                    {
                        // Falls by 1 per step: ID 0 is 10.00 and ID 8 is 2.00.
                        float v = (float)12 - (i) - 2;
                        l.Add(new SettingsSelectorItem(i, String.Format("{0:F2}",v)));
                    }
                }
                else if (sys == SystemType.System24)
                {
                    for (int i = 0; i <= 8; i++)
                    {
                        // Falls by 2 per step: ID 0 is 20.00 and ID 8 is 4.00.
                        float v = (float)24-(i)*2-4;
                        l.Add(new SettingsSelectorItem(i, String.Format("{0:F2}", v)));
                    }
                }
            }

            return l;
        }

        public static List<SelectorItem> GetBatteryAbsTimeList(SystemType sys)
        {
            List<SelectorItem> l = new List<SelectorItem>() {};

            for (int i = 0; i <= 7; i++)
            {
                // Label is the ID plus one: ID 0 is "1 hour" and ID 7 is "8 hours".
                l.Add(new SettingsSelectorItem(i, String.Format("{0:D} {1}", i + 1, (i == 0) ? "hour" : "hours")));
            }
            return l;
        }

        /// <summary>
        /// Any system type other than System12 or System24 gives an empty list.
        /// </summary>
        public static List<SelectorItem> GetBatteryFloatOutputList(SystemType sys)
        {
            List<SelectorItem> l = new List<SelectorItem>() {};

            if (sys == SystemType.System12)
            {
                for (int i = 0; i <= 29; i++)
                {
                    // 10.6 + 0.1 × i: ID 0 is 10.60 V and ID 29 is 13.50 V.
                    float v = (float)10.6f + 5 * i * 0.02f;
                    l.Add(new SettingsSelectorItem(i, String.Format("{0:F2} V", v)));
                }
            }
            else if (sys == SystemType.System24)
            {
                for (int i = 0; i <= 29; i++)
                {
                    // 21.2 + 0.2 × i: ID 0 is 21.20 V and ID 29 is 27.00 V.
                    float v = (float)21.2f + 5 * i * 0.04f;
                    l.Add(new SettingsSelectorItem(i, String.Format("{0:F2} V", v)));
                }
            }

            return l;
        }

        /// <summary>
        /// Uses the same formulas and ranges as GetBatteryFloatOutputList: 10.60 to 13.50 V for 12
        /// V and 21.20 to 27.00 V for 24 V.
        /// </summary>
        public static List<SelectorItem> GetBatteryAlertLowBattList(SystemType sys)
        {
            List<SelectorItem> l = new List<SelectorItem>() {};

            if (sys == SystemType.System12)
            {
                for (int i = 0; i <= 29; i++)
                {
                    float v = (float)10.6f + 5 * i * 0.02f;
                    l.Add(new SettingsSelectorItem(i, String.Format("{0:F2} V", v)));
                }
            }
            else if (sys == SystemType.System24)
            {
                for (int i = 0; i <= 29; i++)
                {
                    float v = (float)21.2f + 5 * i * 0.04f;
                    l.Add(new SettingsSelectorItem(i, String.Format("{0:F2} V", v)));
                }
            }

            return l;
        }

        /// <summary>
        /// Only SPB_LS gets entries; any other device gets an empty list.
        /// </summary>
        public static List<SelectorItem> GetBatteryThresholdLowBattList(SystemType sys)
        {
            List<SelectorItem> l = new List<SelectorItem>();
            PELSALIADeviceType dev = AppState.State.GetConnectedDeviceType();

            if (dev == PELSALIADeviceType.SPB_LS)
            {
                // 0.08 V per count, doubled to 0.16 V for System24. Any other system type keeps
                // 0.08.
                float step = 0.08f;
                if (sys == SystemType.System24)
                    step *= 2;

                for (int i = 0; i <= 15; i++)
                {
                    // Counts 140 to 155: for 12 V, ID 0 is 11.20 V and ID 15 is 12.40 V; for 24 V,
                    // 22.40 V to 24.80 V.
                    float v = (140 + i) * step;
                    l.Add(new SettingsSelectorItem(i, String.Format("{0:F2} V", v)));
                }
            }

            return l;
        }

        public static List<SelectorItem> GetBatteryThresholdDarkList(SystemType sys)
        {
            List<SelectorItem> l = new List<SelectorItem>();
            PELSALIADeviceType dev = AppState.State.GetConnectedDeviceType();

            if (dev == PELSALIADeviceType.SPB_LS)
            {
                // ID 0 is a mode, not a voltage, so the voltage entries start at ID 1.
                l.Add(new SettingsSelectorItem(0, "Always Dark"));

                float step = 0.08f;
                if (sys == SystemType.System24)
                    step *= 2;

                for (int i = 1; i <= 3; i++)
                {
                    // Counts 24, 40 and 56: 1.92, 3.20 and 4.48 V for 12 V, and 3.84, 6.40 and
                    // 8.96 V for 24 V.
                    float v = (16*i+8) * step;
                    l.Add(new SettingsSelectorItem(i, String.Format("{0:F2} V", v)));
                }
            }

            return l;
        }

        public static List<SelectorItem> GetBatteryChargeVoltageList(SystemType sys, BatteryType battery)
        {
            List<SelectorItem> l = new List<SelectorItem>();
            PELSALIADeviceType dev = AppState.State.GetConnectedDeviceType();

            if (dev == PELSALIADeviceType.SPB_LS)
            {
                float step = 0.08f;
                // Lithium starts at count 168 and every other battery type at 176.
                int start = battery == BatteryType.Lithium ? 168 : 176;
                if (sys == SystemType.System24)
                    step *= 2;

                for (int i = 0; i <= 7; i++)
                {
                    // Counts rise by 2 per step. For 12 V Lithium, 168 × 0.08 = 13.44 V up to 182
                    // × 0.08 = 14.56 V. For other types, 14.08 V up to 15.20 V. The 24 V values
                    // are double.
                    float v = (i * 2 + start) * step;
                    l.Add(new SettingsSelectorItem(i, String.Format("{0:F2} V", v)));
                }
            }

            return l;
        }

        public static List<SelectorItem> GetBatteryLowBattExitList(SystemType sys, BatteryType battery)
        {
            List<SelectorItem> l = new List<SelectorItem>();
            PELSALIADeviceType dev = AppState.State.GetConnectedDeviceType();

            if (dev == PELSALIADeviceType.SPB_LS)
            {
                if (battery == BatteryType.Lithium)
                {
                    // Lithium gets a single entry, "13.00 V", for any system type.
                    l.Add(new SettingsSelectorItem(0, String.Format("{0:F2} V", 13f)));
                }
                else
                {
                    float step = 0.08f;
                    if (sys == SystemType.System24)
                        step *= 2;

                    for (int i = 0; i <= 3; i++)
                    {
                        // Gives negative values: -0.08, -0.24, -0.40 and -0.56 V for 12 V, and
                        // double for 24 V.
                        float v = -(i * 2 + 1) * step;
                        l.Add(new SettingsSelectorItem(i, String.Format("{0:F2} V", v)));
                    }
                }
            }

            return l;
        }

        /// <summary>
        /// Only SPB_LS gets the sixteen rows; any other device gets an empty list.
        /// </summary>
        public static List<LightHourVM> GetLightHours(SystemType sys, HourFlagByte PH, HourFlagByte PL, HourFlagByte RH, HourFlagByte RL, byte Current)
        {
            List<LightHourVM> l = new List<LightHourVM>();
            PELSALIADeviceType dev = AppState.State.GetConnectedDeviceType();

            if (dev == PELSALIADeviceType.SPB_LS)
            {
                for (int i = 0; i < 16; i++)
                {
                    HourFlagByte p, r;
                    // Hours 0–7 read bits from PH and RH, and hours 8–15 read the same bit
                    // positions from PL and RL.
                    if (i < 8)
                    {
                        p = PH;
                        r = RH;
                    }
                    else
                    {
                        p = PL;
                        r = RL;
                    }

                    String name = String.Format("{0}", i + 1);

                    // The bit from the p byte goes to bit 1 of flag and the bit from the r byte to
                    // bit 0, so one row's two bits are combined into one number.
                    int flag = p.GetBitAt((i % 8)) << 1
                        | r.GetBitAt((i % 8));

                    // Current is compared with the zero-based index, so a Current of 0 marks the
                    // row named "1". A Current of 16 or more marks no row.
                    bool currentHour = i == Current;

                    LightHourVM vm = new LightHourVM(i, name, "light.png", 3, flag, true, currentHour);

                    l.Add(vm);
                }
            }

            return l;
        }

        /// <summary>
        /// Returns null when the list is null, when val is not below items.Count, or when no item
        /// has that Id. Otherwise it returns the first item whose Id equals val. This works only
        /// for lists whose IDs all lie below their count.
        /// </summary>
        public static SelectorItem GetSelected(List<SelectorItem> items, UInt16 val)
        {
            if (items == null)
                return null;

            if ((val >= 0) && (val < items.Count))
            {
                SelectorItem item = items.Find(obj => obj.Id == val);
                return item;
            }

            return null;
        }

        /// <summary>
        /// Same lookup for a signed value. A negative val returns null before any search.
        /// </summary>
        public static SelectorItem GetSelected(List<SelectorItem> items, Int16 val)
        {
            if (items == null)
                return null;

            if ((val >= 0) && (val < items.Count))
            {
                SelectorItem item = items.Find(obj => obj.Id == val);
                return item;
            }

            return null;
        }
    }
}
