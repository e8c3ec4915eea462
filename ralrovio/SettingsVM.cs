/*
 * Holds the settings of the connected device and turns them into editable setting rows and back
 * into byte payloads. UpdateSettings asks AppState for the device type and loads its values into
 * one device-specific settings object kept in data. UpdateGUI then builds Groups from that object,
 * and each row's command writes the user's choice straight back into it. The payload and SPBLS
 * getter methods read the same object, so UpdateSettings must run before UpdateGUI and before any
 * payload is built. Otherwise the generators return empty lists and the getters return their
 * fallback values. The H1 to H16 properties expose the SPB20 user profile to a separate profile
 * view.
 */
using System;
using System.Collections.Generic;

using Xamarin.Essentials;
using Xamarin.Forms;


namespace ralrovio
{
    /// <summary>
    /// Groups and IsUserProfileVisible notify through SetValue from BaseViewModel. The H1 to H16
    /// sliders raise OnPropertyChanged by hand, because they store into the settings object rather
    /// than into a field of this class.
    /// </summary>
    public class SettingsVM : BaseViewModel
    {
        /// <summary>
        /// The rows shown on the settings page, one SettingsGroup per section. UpdateGUI replaces
        /// the list for each device, and the SPBLS handlers walk it to find rows they must refresh.
        /// </summary>
        private List<SettingsGroup> groups;

        /// <summary>
        /// The single settings object for the connected device. Its runtime type is the only record
        /// of which device the values belong to, and the typed accessors below test it.
        /// UpdateSettings sets it to null first, so an unknown device leaves every accessor
        /// returning null.
        /// </summary>
        private SettingsData data;

        /// <summary>
        /// Kept from the last group build so OnPasswordEditDone can put the stored password back
        /// into the text field when the entry is rejected.
        /// </summary>
        TextFieldSettingVM password_vm;
        /// <summary>
        /// Set only when SPB20 groups are built; OnUpDoneClicked uses it to reset the row's
        /// background after the profile view closes.
        /// </summary>
        UserProfileSettingVM userprofile_vm;

        //only SPB20
        private bool isUserprofileVisible;

        /// <summary>
        /// The private setter goes through SetValue, so the page hears when UpdateGUI assigns a new
        /// list; Clear on the old list alone does not go through this setter.
        /// </summary>
        public List<SettingsGroup> Groups
        {
            get { return this.groups; }
            private set { SetValue(ref this.groups, value); }
        }

        /// <summary>
        /// Uses an is test, which also holds for any class derived from LE_SettingsData, so this
        /// can be non-null at the same time as one of the device-specific accessors. The password,
        /// reset and battery 1 type handlers act only through this view.
        /// </summary>
        public LE_SettingsData LE_SettData
        {
            get
            {
                if (this.data is LE_SettingsData)
                {
                    return this.data as LE_SettingsData;
                }
                return null;
            }
        }

        /// <summary>
        /// Returns the held object only when it is a WDualB_SettingsData, otherwise null; the
        /// change handlers rely on this null to skip fields of other devices.
        /// </summary>
        public WDualB_SettingsData WDualB_SettData
        {
            get
            {
                if (this.data is WDualB_SettingsData)
                {
                    return this.data as WDualB_SettingsData;
                }
                return null;
            }
        }

        /// <summary>
        /// Same test for the WDualB_E device; handlers shared with WDualB check both accessors and
        /// write whichever is non-null.
        /// </summary>
        public WDualBE_SettingsData WDualBE_SettData
        {
            get
            {
                if (this.data is WDualBE_SettingsData)
                {
                    return this.data as WDualBE_SettingsData;
                }
                return null;
            }
        }

        /// <summary>
        /// Non-null only for SPB20, and every H and HVal property below goes through it, so on
        /// other devices those properties read 0 or null and ignore writes.
        /// </summary>
        public SPB20_SettingsData SPB20_SettData
        {
            get
            {
                if (this.data is SPB20_SettingsData)
                {
                    return this.data as SPB20_SettingsData;
                }
                return null;
            }
        }

        /// <summary>
        /// Non-null only for SPB_LS; the bit-field handlers and the SPBLS getters return early when
        /// it is null.
        /// </summary>
        public SPBLS_SettingsData SPBLS_SettData
        {
            get
            {
                if (this.data is SPBLS_SettingsData)
                {
                    return this.data as SPBLS_SettingsData;
                }
                return null;
            }
        }

        /// <summary>
        /// Controls whether the SPB20 user profile view is shown; ShowSettingsUserProfileView sets
        /// it true and UP_DoneCommand sets it false.
        /// </summary>
        public bool IsUserProfileVisible
        {
            get { return this.isUserprofileVisible; }
            set { SetValue(ref this.isUserprofileVisible, value); }
        }

        /// <summary>
        /// Slider value for the first user profile entry, stored as a byte. The cast drops the
        /// fraction, so a slider value of 12.7 stores 12. Setting it raises both H1 and H1Val so
        /// the number label beside the slider follows the stored byte and not the raw float.
        /// </summary>
        public float H1
        {
            get
            {
                // Returns 0 on any device other than SPB20, so a slider bound here sits at its
                // start when no profile is loaded.
                if (SPB20_SettData != null) { return SPB20_SettData.spb20_up.h1; }
                return 0;
            }
            set
            {
                // Writes are dropped silently when there is no SPB20 data, and no change is
                // raised, so the view keeps its own value.
                if (SPB20_SettData != null)
                {
                    SPB20_SettData.spb20_up.h1 = (byte)value;
                    OnPropertyChanged("H1");
                    OnPropertyChanged("H1Val");
                }
            }
        }

        /// <summary>
        /// Same pattern as H1 for the second profile entry: byte truncation on write, 0 when no
        /// SPB20 data.
        /// </summary>
        public float H2
        {
            get
            {
                if (SPB20_SettData != null) { return SPB20_SettData.spb20_up.h2; }
                return 0;
            }
            set
            {
                if (SPB20_SettData != null)
                {
                    SPB20_SettData.spb20_up.h2 = (byte)value;
                    OnPropertyChanged("H2");
                    OnPropertyChanged("H2Val");
                }
            }
        }

        public float H3
        {
            get
            {
                if (SPB20_SettData != null) { return SPB20_SettData.spb20_up.h3; }
                return 0;
            }
            set
            {
                if (SPB20_SettData != null)
                {
                    SPB20_SettData.spb20_up.h3 = (byte)value;
                    OnPropertyChanged("H3");
                    OnPropertyChanged("H3Val");
                }
            }
        }

        public float H4
        {
            get
            {
                if (SPB20_SettData != null) { return SPB20_SettData.spb20_up.h4; }
                return 0;
            }
            set
            {
                if (SPB20_SettData != null)
                {
                    SPB20_SettData.spb20_up.h4 = (byte)value;
                    OnPropertyChanged("H4");
                    OnPropertyChanged("H4Val");
                }
            }
        }

        public float H5
        {
            get
            {
                if (SPB20_SettData != null) { return SPB20_SettData.spb20_up.h5; }
                return 0;
            }
            set
            {
                if (SPB20_SettData != null)
                {
                    SPB20_SettData.spb20_up.h5 = (byte)value;
                    OnPropertyChanged("H5");
                    OnPropertyChanged("H5Val");
                }
            }
        }

        public float H6
        {
            get
            {
                if (SPB20_SettData != null) { return SPB20_SettData.spb20_up.h6; }
                return 0;
            }
            set
            {
                if (SPB20_SettData != null)
                {
                    SPB20_SettData.spb20_up.h6 = (byte)value;
                    OnPropertyChanged("H6");
                    OnPropertyChanged("H6Val");
                }
            }
        }

        public float H7
        {
            get
            {
                if (SPB20_SettData != null) { return SPB20_SettData.spb20_up.h7; }
                return 0;
            }
            set
            {
                if (SPB20_SettData != null)
                {
                    SPB20_SettData.spb20_up.h7 = (byte)value;
                    OnPropertyChanged("H7");
                    OnPropertyChanged("H7Val");
                }
            }
        }

        public float H8
        {
            get
            {
                if (SPB20_SettData != null) { return SPB20_SettData.spb20_up.h8; }
                return 0;
            }
            set
            {
                if (SPB20_SettData != null)
                {
                    SPB20_SettData.spb20_up.h8 = (byte)value;
                    OnPropertyChanged("H8");
                    OnPropertyChanged("H8Val");
                }
            }
        }


        /// <summary>
        /// From here to H16 the entries repeat the H1 pattern; each property name matches a field
        /// h1 to h16 and its own Val property, which UpdateGUI_UserProfile refreshes in bulk.
        /// </summary>
        public float H9
        {
            get
            {
                if (SPB20_SettData != null) { return SPB20_SettData.spb20_up.h9; }
                return 0;
            }
            set
            {
                if (SPB20_SettData != null)
                {
                    SPB20_SettData.spb20_up.h9 = (byte)value;
                    OnPropertyChanged("H9");
                    OnPropertyChanged("H9Val");
                }
            }
        }

        public float H10
        {
            get
            {
                if (SPB20_SettData != null) { return SPB20_SettData.spb20_up.h10; }
                return 0;
            }
            set
            {
                if (SPB20_SettData != null)
                {
                    SPB20_SettData.spb20_up.h10 = (byte)value;
                    OnPropertyChanged("H10");
                    OnPropertyChanged("H10Val");
                }
            }
        }

        public float H11
        {
            get
            {
                if (SPB20_SettData != null) { return SPB20_SettData.spb20_up.h11; }
                return 0;
            }
            set
            {
                if (SPB20_SettData != null)
                {
                    SPB20_SettData.spb20_up.h11 = (byte)value;
                    OnPropertyChanged("H11");
                    OnPropertyChanged("H11Val");
                }
            }
        }

        public float H12
        {
            get
            {
                if (SPB20_SettData != null) { return SPB20_SettData.spb20_up.h12; }
                return 0;
            }
            set
            {
                if (SPB20_SettData != null)
                {
                    SPB20_SettData.spb20_up.h12 = (byte)value;
                    OnPropertyChanged("H12");
                    OnPropertyChanged("H12Val");
                }
            }
        }

        public float H13
        {
            get
            {
                if (SPB20_SettData != null) { return SPB20_SettData.spb20_up.h13; }
                return 0;
            }
            set
            {
                if (SPB20_SettData != null)
                {
                    SPB20_SettData.spb20_up.h13 = (byte)value;
                    OnPropertyChanged("H13");
                    OnPropertyChanged("H13Val");
                }
            }
        }

        public float H14
        {
            get
            {
                if (SPB20_SettData != null) { return SPB20_SettData.spb20_up.h14; }
                return 0;
            }
            set
            {
                if (SPB20_SettData != null)
                {
                    SPB20_SettData.spb20_up.h14 = (byte)value;
                    OnPropertyChanged("H14");
                    OnPropertyChanged("H14Val");
                }
            }
        }

        public float H15
        {
            get
            {
                if (SPB20_SettData != null) { return SPB20_SettData.spb20_up.h15; }
                return 0;
            }
            set
            {
                if (SPB20_SettData != null)
                {
                    SPB20_SettData.spb20_up.h15 = (byte)value;
                    OnPropertyChanged("H15");
                    OnPropertyChanged("H15Val");
                }
            }
        }

        /// <summary>
        /// Last of the sixteen entries; a new entry must also be added to the Val list below and to
        /// UpdateGUI_UserProfile, or its label will not refresh.
        /// </summary>
        public float H16
        {
            get
            {
                if (SPB20_SettData != null) { return SPB20_SettData.spb20_up.h16; }
                return 0;
            }
            set
            {
                if (SPB20_SettData != null)
                {
                    SPB20_SettData.spb20_up.h16 = (byte)value;
                    OnPropertyChanged("H16");
                    OnPropertyChanged("H16Val");
                }
            }
        }


        /// <summary>
        /// Text for the label next to the first slider, formatted from the stored byte rather than
        /// the slider's float. A stored 12 gives "12". Returns null, not an empty string, when no
        /// SPB20 data is held.
        /// </summary>
        public string H1Val
        {
            get
            {
                if (SPB20_SettData != null)
                {
                    return string.Format("{0}", SPB20_SettData.spb20_up.h1);
                }
                return null;
            }
        }

        public string H2Val
        {
            get
            {
                if (SPB20_SettData != null)
                {
                    return string.Format("{0}", SPB20_SettData.spb20_up.h2);
                }
                return null;
            }
        }

        public string H3Val
        {
            get
            {
                if (SPB20_SettData != null)
                {
                    return string.Format("{0}", SPB20_SettData.spb20_up.h3);
                }
                return null;
            }
        }

        public string H4Val
        {
            get
            {
                if (SPB20_SettData != null)
                {
                    return string.Format("{0}", SPB20_SettData.spb20_up.h4);
                }
                return null;
            }
        }

        public string H5Val
        {
            get
            {
                if (SPB20_SettData != null)
                {
                    return string.Format("{0}", SPB20_SettData.spb20_up.h5);
                }
                return null;
            }
        }

        public string H6Val
        {
            get
            {
                if (SPB20_SettData != null)
                {
                    return string.Format("{0}", SPB20_SettData.spb20_up.h6);
                }
                return null;
            }
        }

        public string H7Val
        {
            get
            {
                if (SPB20_SettData != null)
                {
                    return string.Format("{0}", SPB20_SettData.spb20_up.h7);
                }
                return null;
            }
        }

        public string H8Val
        {
            get
            {
                if (SPB20_SettData != null)
                {
                    return string.Format("{0}", SPB20_SettData.spb20_up.h8);
                }
                return null;
            }
        }

        /// <summary>
        /// Same text pattern as H1Val; each Val is refreshed by its H setter and by
        /// UpdateGUI_UserProfile.
        /// </summary>
        public string H9Val
        {
            get
            {
                if (SPB20_SettData != null)
                {
                    return string.Format("{0}", SPB20_SettData.spb20_up.h9);
                }
                return null;
            }
        }

        public string H10Val
        {
            get
            {
                if (SPB20_SettData != null)
                {
                    return string.Format("{0}", SPB20_SettData.spb20_up.h10);
                }
                return null;
            }
        }

        public string H11Val
        {
            get
            {
                if (SPB20_SettData != null)
                {
                    return string.Format("{0}", SPB20_SettData.spb20_up.h11);
                }
                return null;
            }
        }

        public string H12Val
        {
            get
            {
                if (SPB20_SettData != null)
                {
                    return string.Format("{0}", SPB20_SettData.spb20_up.h12);
                }
                return null;
            }
        }

        public string H13Val
        {
            get
            {
                if (SPB20_SettData != null)
                {
                    return string.Format("{0}", SPB20_SettData.spb20_up.h13);
                }
                return null;
            }
        }

        public string H14Val
        {
            get
            {
                if (SPB20_SettData != null)
                {
                    return string.Format("{0}", SPB20_SettData.spb20_up.h14);
                }
                return null;
            }
        }

        public string H15Val
        {
            get
            {
                if (SPB20_SettData != null)
                {
                    return string.Format("{0}", SPB20_SettData.spb20_up.h15);
                }
                return null;
            }
        }

        /// <summary>
        /// Last label property; it reads the stored byte, so after a truncating write of 7.9 it
        /// shows "7".
        /// </summary>
        public string H16Val
        {
            get
            {
                if (SPB20_SettData != null)
                {
                    return string.Format("{0}", SPB20_SettData.spb20_up.h16);
                }
                return null;
            }
        }

        /// <summary>
        /// Bound to the done button of the user profile view; it is assigned once in the
        /// constructor.
        /// </summary>
        public System.Windows.Input.ICommand UP_DoneCommand { get; set; }

        public SettingsVM()
        {
            // Wires the done button before any settings are loaded, so the command exists even
            // when no device is connected.
            this.UP_DoneCommand = new Command(OnUpDoneClicked);
        }

        private void OnUpDoneClicked()
        {
            // Hides the profile view and resets the profile row's background. The row may not
            // exist yet when the device is not SPB20, which is why it is checked for null.
            this.IsUserProfileVisible = false;
            if (userprofile_vm != null) { userprofile_vm.BackgroundColor = Color.White; }
        }

        /// <summary>
        /// Rebuilds data from AppState for the connected device. Each branch first creates the
        /// device's settings object and only then fills it through the typed accessor, which
        /// returns null until data holds that type, so the order must stay.
        /// </summary>
        public void UpdateSettings()
        {
            // Cleared first so that an unknown device, or a type none of the branches handle,
            // leaves every typed accessor returning null.
            this.data = null;

            PELSALIADeviceType device_type = AppState.State.GetConnectedDeviceType();
            // No device type means nothing to load; data stays null and UpdateGUI shows no groups.
            if (device_type == PELSALIADeviceType.Unknown) { return; }

            // WDualB loads seven battery 1 values, two battery 2 values, and the password; the
            // read order does not matter, since each value lands in its own field.
            if (device_type == PELSALIADeviceType.WDualB)//Pelsalia Dual B
            {
                //main data struct
                this.data = new WDualB_SettingsData();

                //battery 1

                ushort veoc = 0;
                veoc = AppState.State.GetBattery1VEoC();
                WDualB_SettData.batt1_veoc = veoc;

                ushort vlb = 0;
                vlb = AppState.State.GetBattery1VLB();
                WDualB_SettData.batt1_vlb = vlb;

                ushort velb = 0;
                velb = AppState.State.GetBattery1VELB();
                WDualB_SettData.batt1_velb = velb;

                ushort loadmode = 0;
                loadmode = AppState.State.GetBattery1LoadModeWDualB();
                WDualB_SettData.batt1_loadmode_pelsalia = loadmode;

                ushort vnight = 0;
                vnight = AppState.State.GetBattery1VNight();
                WDualB_SettData.batt1_vnight = vnight;

                short tabs = 0;
                tabs = AppState.State.GetBattery1TAbs();
                WDualB_SettData.batt1_tabs = tabs;

                ushort floatvoltage = 0;
                floatvoltage = AppState.State.GetBattery1FloatOutput();
                WDualB_SettData.batt1_floatoutput = floatvoltage;

                //battery 2

                ushort veoc_2 = 0;
                veoc_2 = AppState.State.GetBattery2VEoC();
                WDualB_SettData.batt2_veoc = veoc_2;

                ushort vlow_2 = 0;
                vlow_2 = AppState.State.GetBattery2VLowBatt();
                WDualB_SettData.batt2_lowbattvoltage = vlow_2;

                ushort password = 0;
                ErrorCode err_code;
                (err_code, password) = AppState.State.GetConnectedDevicePassword();
                // The four-digit format pads with zeros, so 7 becomes "0007" and 1234 stays
                // "1234"; a value above 9999 gives five characters.
                WDualB_SettData.password = password.ToString("0000");

                //local data
                WDualB_SettData.password_changed = false;
                // The local flags start false on every reload, so a password change or counter
                // reset from earlier is forgotten when settings are reloaded.
                WDualB_SettData.reset_counters = false;
            }
            else if (device_type == PELSALIADeviceType.WDualB_E)//Pelsalia Dual B Plus
            {
                //main data struct
                this.data = new WDualBE_SettingsData();

                //battery 1

                ushort veoc = 0;
                veoc = AppState.State.GetBattery1VEoC();
                // WDualB_E keeps only veoc, the absorption time and float output for battery 1,
                // matching the three rows GenerateWDualBEGroups builds.
                WDualBE_SettData.batt1_veoc = veoc;

                short tabs = 0;
                tabs = AppState.State.GetBattery1TAbs();
                WDualBE_SettData.batt1_tabs = tabs;

                ushort floatvoltage = 0;
                floatvoltage = AppState.State.GetBattery1FloatOutput();
                WDualBE_SettData.batt1_floatoutput = floatvoltage;

                //battery 2

                ushort veoc_2 = 0;
                veoc_2 = AppState.State.GetBattery2VEoC();
                WDualBE_SettData.batt2_veoc = veoc_2;

                ushort vlow_2 = 0;
                vlow_2 = AppState.State.GetBattery2VLowBatt();
                WDualBE_SettData.batt2_lowbattvoltage = vlow_2;

                ushort password = 0;
                ErrorCode err_code;
                (err_code, password) = AppState.State.GetConnectedDevicePassword();
                WDualBE_SettData.password = password.ToString("0000");

                //local data
                WDualBE_SettData.password_changed = false;
                // Cleared on reload for the same reason as in the WDualB branch.
                WDualBE_SettData.reset_counters = false;
            }
            else if (device_type == PELSALIADeviceType.SPB20)//SPB20
            {
                //main data struct
                this.data = new SPB20_SettingsData();

                //battery 1

                ushort veoc = 0;
                // SPB20 keeps battery 1 values only; load mode and aux mode are single bytes here,
                // unlike the 16-bit WDualB load mode.
                veoc = AppState.State.GetBattery1VEoC();
                SPB20_SettData.batt1_veoc = veoc;

                ushort vlb = 0;
                vlb = AppState.State.GetBattery1VLB();
                SPB20_SettData.batt1_vlb = vlb;

                ushort velb = 0;
                velb = AppState.State.GetBattery1VELB();
                SPB20_SettData.batt1_velb = velb;

                byte loadmode = 0;
                loadmode = AppState.State.GetBattery1LoadModeSPB20();
                SPB20_SettData.batt1_loadmode_spb20 = loadmode;

                byte auxmode = 0;
                auxmode = AppState.State.GetBattery1AuxModeSPB20();
                SPB20_SettData.batt1_auxmode_spb20 = auxmode;

                ushort vnight = 0;
                vnight = AppState.State.GetBattery1VNight();
                SPB20_SettData.batt1_vnight = vnight;

                //userprofile
                SPB20_SettData.spb20_up = new SPB20UserProfile();
                // The user profile arrives as one block of bytes from AppState; the h1 to h16
                // fields read by the sliders come from this object.
                SPB20_SettData.spb20_up.bytes = AppState.State.GetSPB20UserProfile();

                ushort password = 0;
                ErrorCode err_code;
                (err_code, password) = AppState.State.GetConnectedDevicePassword();
                // Same zero-padded four-digit text as the other devices, compared by
                // OnPasswordEditDone.
                SPB20_SettData.password = password.ToString("0000");

                //local data
                SPB20_SettData.password_changed = false;
                SPB20_SettData.reset_counters = false;
            }
            else if (device_type == PELSALIADeviceType.SPB_LS)//SPBLS
            {
                //main data struct
                this.data = new SPBLS_SettingsData();

                //setup1
                SPBLS_SettData.Setup1_SPBLS = AppState.State.GetSPBLSSetup1();
                //setup2
                SPBLS_SettData.Setup2_SPBLS = AppState.State.GetSPBLSSetup2();

                //current hour
                SPBLS_SettData.CurrentHour_SPBLS = AppState.State.GetSPBLSCurrentHour();

                //light hours program
                HourFlagByte val = AppState.State.GetSPBLSProgramH();
                // Fresh HourFlagByte instances are stored and given only the val, so later
                // SetBitAt edits change these objects and not the ones AppState returned.
                SPBLS_SettData.ProgramH_SPBLS = new HourFlagByte();
                SPBLS_SettData.ProgramH_SPBLS.val = val.val;
                val = AppState.State.GetSPBLSProgramL();
                SPBLS_SettData.ProgramL_SPBLS = new HourFlagByte();
                // The low program byte is copied the same way; the high and low bytes together
                // cover sixteen hour slots, eight each.
                SPBLS_SettData.ProgramL_SPBLS.val = val.val;

                //ridotta
                val = AppState.State.GetSPBLSRidottaH();
                SPBLS_SettData.RidottaH_SPBLS = new HourFlagByte();
                // The high ridotta byte holds the low bit of each hour's state;
                // OnLightHours_UpInside_SPBLS writes it next to the program bit.
                SPBLS_SettData.RidottaH_SPBLS.val = val.val;
                val = AppState.State.GetSPBLSRidottaL();
                SPBLS_SettData.RidottaL_SPBLS = new HourFlagByte();
                SPBLS_SettData.RidottaL_SPBLS.val = val.val;
            }
        }

        /// <summary>
        /// Builds Groups for the connected device from data. UpdateSettings must have run, or the
        /// generator sees a null accessor and returns an empty list.
        /// </summary>
        public void UpdateGUI()
        {
            // Clears the old list in place before a new one is assigned, so a view still holding
            // the old list sees it emptied.
            if (Groups != null) { Groups.Clear(); }

            SystemType system_type = AppState.State.GetDeviceSystemType();
            // In simulated mode the system type is forced to System24, so the option lists can be
            // built with no real device answering.
            if (AppDef.SIMULATED_DEVICE) { system_type = SystemType.System24; }
            // With no known system type the method returns after the clear, leaving Groups empty.
            if (system_type == SystemType.Unknown) { return; }
            
            PELSALIADeviceType device_type = AppState.State.GetConnectedDeviceType();
            // Also returns with Groups empty when no device type is known.
            if (device_type == PELSALIADeviceType.Unknown) { return; }

            if (device_type == PELSALIADeviceType.WDualB)//Pelsalia Dual B
            {
                // Each generator picks option lists for the system type and the current values
                // from its own typed settings object.
                Groups = GenerateWDualBGroups(system_type); 
            } else if (device_type == PELSALIADeviceType.WDualB_E)//Pelsalia Dual B Plus
            {
                Groups = GenerateWDualBEGroups(system_type);
            }
            else if (device_type == PELSALIADeviceType.SPB20)//SPB20
            {
                Groups = GenerateSPB20Groups(system_type);
            }
            else if (device_type == PELSALIADeviceType.SPB_LS)//SPBLS
            {
                Groups = GenerateSPBLSGroups(system_type);
            }

            // Reassigns the current list through the property setter after the branches; for a
            // device type no branch handles, Groups stays the cleared list.
            this.Groups = this.groups;
        }

        /// <summary>
        /// Builds three groups for WDualB: battery 1 with six drop-downs, battery 2 with two, and
        /// an others group with password and counter reset. Each drop-down follows the same steps:
        /// option list, selected item, view model, change command.
        /// </summary>
        private List<SettingsGroup> GenerateWDualBGroups(SystemType system_type)
        {
            List<SettingsGroup> groups = new List<SettingsGroup>();

            // Returns an empty list when data is not WDualB settings, for example when UpdateGUI
            // runs before UpdateSettings.
            if (this.WDualB_SettData == null) { return groups; }

            //-----------------------------------------------------
            //battery 1 group
            SettingsGroup batt1_group = new SettingsGroup(SettingsFactory.BATTERY1_WDUALB, SettingsFactory.ID_BATT1);

            //battery 1 type
            List<SelectorItem> itemsB1_VEOC = SettingsFactory.GetBatteryTypeList(system_type);
            // GetSelected picks the option matching the stored value; the handler later stores the
            // chosen item's Id back into the same field, so option Ids and stored values must use
            // the same encoding.
            var selItemB1_VEOC = SettingsFactory.GetSelected(itemsB1_VEOC, this.WDualB_SettData.batt1_veoc);
            // Title, row id, options and selection; the row id is what UpdateSPBLSGroup and the
            // SPBLS handlers match on when they look for a row.
            var b1_veoc = new DropDownSettingVM(SettingsFactory.BATTERY1_TYPE, SettingsFactory.ID_BATT1_TYPE, itemsB1_VEOC, selItemB1_VEOC);
            // The handler is shared with the WDualB_E and SPB20 builds and writes through
            // LE_SettData, not through WDualB_SettData.
            b1_veoc.OnValueChanged = new Command<SelectorItem>(OnBatt1VEOC_Changed);
            batt1_group.Add(b1_veoc);

            //battery 1 low battery 
            List<SelectorItem> itemsB1_LBV = SettingsFactory.GetBatteryLowBattList(system_type);
            var selItemB1_LBV = SettingsFactory.GetSelected(itemsB1_LBV, this.WDualB_SettData.batt1_vlb);
            var b1_lbv = new DropDownSettingVM(SettingsFactory.BATTERY1_LOWBATTERYVOLTAGE, SettingsFactory.ID_BATT1_LOWBATTVOLTAGE, itemsB1_LBV, selItemB1_LBV);
            b1_lbv.OnValueChanged = new Command<SelectorItem>(OnBatt1LowBatt_Changed);
            batt1_group.Add(b1_lbv);

            //battery 1 low battery output voltage
            List<SelectorItem> itemsB1_LBOV = SettingsFactory.GetBatteryLowBattOutputList(system_type);
            var selItemB1_LBOV = SettingsFactory.GetSelected(itemsB1_LBOV, this.WDualB_SettData.batt1_velb);
            var b1_lbov = new DropDownSettingVM(SettingsFactory.BATTERY1_LOWBATTERYOUTPUTVOLTAGE, SettingsFactory.ID_BATT1_LOWBATTOUTVOLTAGE, itemsB1_LBOV, selItemB1_LBOV);
            b1_lbov.OnValueChanged = new Command<SelectorItem>(OnBatt1LowBattOutput_Changed);
            batt1_group.Add(b1_lbov);


            //battery 1 load mode
            List<SelectorItem> itemsB1_LoadMode = SettingsFactory.GetBatteryLoadModeListPELSALIA(system_type);
            var selItemB1_LoadMode = SettingsFactory.GetSelected(itemsB1_LoadMode, this.WDualB_SettData.batt1_loadmode_pelsalia);
            var b1_loadmode = new DropDownSettingVM(SettingsFactory.BATTERY1_LOADMODE, SettingsFactory.ID_BATT1_LOADMODE, itemsB1_LoadMode, selItemB1_LoadMode);
            b1_loadmode.OnValueChanged = new Command<SelectorItem>(OnBatt1LoadModePELSALIA_Changed);
            batt1_group.Add(b1_loadmode);


            //battery 1 sunset
            List<SelectorItem> itemsB1_Sunset = SettingsFactory.GetBatterySunsetList(system_type);
            var selItemB1_Sunset = SettingsFactory.GetSelected(itemsB1_Sunset, this.WDualB_SettData.batt1_vnight);
            var b1_sunset = new DropDownSettingVM(SettingsFactory.BATTERY1_VNIGHT, SettingsFactory.ID_BATT1_VNIGHT, itemsB1_Sunset, selItemB1_Sunset);
            b1_sunset.OnValueChanged = new Command<SelectorItem>(OnBatt1Sunset_Changed);
            batt1_group.Add(b1_sunset);


            //battery 1 abs time 
            List<SelectorItem> itemsB1_Tabs = SettingsFactory.GetBatteryAbsTimeList(system_type);
            var selItemB1_Tabs = SettingsFactory.GetSelected(itemsB1_Tabs, this.WDualB_SettData.batt1_tabs);
            var b1_tabs = new DropDownSettingVM(SettingsFactory.BATTERY1_ABSTIME, SettingsFactory.ID_BATT1_ABSTIME, itemsB1_Tabs, selItemB1_Tabs);
            b1_tabs.OnValueChanged = new Command<SelectorItem>(OnBatt1Tabs_Changed);
            batt1_group.Add(b1_tabs);


            //battery 1 float output voltage
            List<SelectorItem> itemsB1_FO = SettingsFactory.GetBatteryFloatOutputList(system_type);
            var selItemB1_FO = SettingsFactory.GetSelected(itemsB1_FO, this.WDualB_SettData.batt1_floatoutput);
            var b1_fo = new DropDownSettingVM(SettingsFactory.BATTERY1_FLOATOUTPUTVOLTAGE, SettingsFactory.ID_BATT1_FLOATOUTPUTVOLTAGE, itemsB1_FO, selItemB1_FO);
            b1_fo.OnValueChanged = new Command<SelectorItem>(OnBatt1FloatOutputVoltage_Changed);
            batt1_group.Add(b1_fo);

            // Groups are added in page order: battery 1, then battery 2, then others.
            groups.Add(batt1_group);
            //-----------------------------------------------------
            //battery 2 group
            SettingsGroup batt2_group = new SettingsGroup(SettingsFactory.BATTERY2, SettingsFactory.ID_BATT2);

            //battery 2 type
            List<SelectorItem> itemsB2_VEOC = SettingsFactory.GetBatteryTypeList(system_type);
            var selItemB2_VEOC = SettingsFactory.GetSelected(itemsB2_VEOC, this.WDualB_SettData.batt2_veoc);
            var b2_veoc = new DropDownSettingVM(SettingsFactory.BATTERY2_TYPE, SettingsFactory.ID_BATT2_TYPE, itemsB2_VEOC, selItemB2_VEOC);
            b2_veoc.OnValueChanged = new Command<SelectorItem>(OnBatt2VEOC_Changed);
            batt2_group.Add(b2_veoc);

            //battery 2 alert low battery
            List<SelectorItem> itemsB2_LBV = SettingsFactory.GetBatteryAlertLowBattList(system_type);
            var selItemB2_LBV = SettingsFactory.GetSelected(itemsB2_LBV, this.WDualB_SettData.batt2_lowbattvoltage);
            var b2_lbv = new DropDownSettingVM(SettingsFactory.BATTERY2_ALERTBATTERYVOLTAGE, SettingsFactory.ID_BATT2_ALERTBATTVOLTAGE, itemsB2_LBV, selItemB2_LBV);
            b2_lbv.OnValueChanged = new Command<SelectorItem>(OnBatt2AlertLowBatt_Changed);
            batt2_group.Add(b2_lbv);

            // Battery 2 offers only type and alert low battery voltage.
            groups.Add(batt2_group);
            //-----------------------------------------------------
            //other stuff

            SettingsGroup settings_group = new SettingsGroup(SettingsFactory.OTHERS, SettingsFactory.ID_OTHERS);

            //password
            this.password_vm = new TextFieldSettingVM(SettingsFactory.OTHERS_PASSWORD, SettingsFactory.ID_OTHERS_PASSWORD, this.WDualB_SettData.password);
            // The field keeps this text row so OnPasswordEditDone can write the old value back
            // when the entry is rejected.
            this.password_vm.OnTextFieldEditDone = new Command<string>((string obj) =>
            {
                OnPasswordEditDone(obj);
            });
            settings_group.Add(this.password_vm);

            //reset counters
            SwitchSettingVM resetCnt = new SwitchSettingVM(SettingsFactory.OTHERS_RESETCNT, SettingsFactory.ID_OTHERS_RESETCOUNT, false);
            // The switch always starts off; turning it on sets reset_counters, which the payload
            // builders read when they decide whether to zero counters or write the reset flag.
            resetCnt.OnSwitchChangedCommand = new Command<bool>((bool obj) =>
            {
                OnResetCntValueChanged(obj);
            });
            settings_group.Add(resetCnt);

            groups.Add(settings_group);

            return groups;
        }

        /// <summary>
        /// Same layout as GenerateWDualBGroups, with battery 1 cut to type, absorption time and
        /// float output.
        /// </summary>
        private List<SettingsGroup> GenerateWDualBEGroups(SystemType system_type)
        {
            List<SettingsGroup> groups = new List<SettingsGroup>();

            // Empty list when data is not WDualB_E settings.
            if (this.WDualBE_SettData == null) { return groups; }

            //-----------------------------------------------------
            //battery 1 group
            SettingsGroup batt1_group = new SettingsGroup(SettingsFactory.BATTERY1_WDUALB, SettingsFactory.ID_BATT1);

            //battery 1 type
            List<SelectorItem> itemsB1_VEOC = SettingsFactory.GetBatteryTypeList(system_type);
            var selItemB1_VEOC = SettingsFactory.GetSelected(itemsB1_VEOC, this.WDualBE_SettData.batt1_veoc);
            var b1_veoc = new DropDownSettingVM(SettingsFactory.BATTERY1_TYPE, SettingsFactory.ID_BATT1_TYPE, itemsB1_VEOC, selItemB1_VEOC);
            b1_veoc.OnValueChanged = new Command<SelectorItem>(OnBatt1VEOC_Changed);
            batt1_group.Add(b1_veoc);

            //battery 1 abs time 
            List<SelectorItem> itemsB1_Tabs = SettingsFactory.GetBatteryAbsTimeList(system_type);
            var selItemB1_Tabs = SettingsFactory.GetSelected(itemsB1_Tabs, this.WDualBE_SettData.batt1_tabs);
            var b1_tabs = new DropDownSettingVM(SettingsFactory.BATTERY1_ABSTIME, SettingsFactory.ID_BATT1_ABSTIME, itemsB1_Tabs, selItemB1_Tabs);
            b1_tabs.OnValueChanged = new Command<SelectorItem>(OnBatt1Tabs_Changed);
            batt1_group.Add(b1_tabs);


            //battery 1 float output voltage
            List<SelectorItem> itemsB1_FO = SettingsFactory.GetBatteryFloatOutputList(system_type);
            var selItemB1_FO = SettingsFactory.GetSelected(itemsB1_FO, this.WDualBE_SettData.batt1_floatoutput);
            var b1_fo = new DropDownSettingVM(SettingsFactory.BATTERY1_FLOATOUTPUTVOLTAGE, SettingsFactory.ID_BATT1_FLOATOUTPUTVOLTAGE, itemsB1_FO, selItemB1_FO);
            b1_fo.OnValueChanged = new Command<SelectorItem>(OnBatt1FloatOutputVoltage_Changed);
            batt1_group.Add(b1_fo);

            groups.Add(batt1_group);
            //-----------------------------------------------------
            //battery 2 group
            SettingsGroup batt2_group = new SettingsGroup(SettingsFactory.BATTERY2, SettingsFactory.ID_BATT2);

            //battery 2 type
            List<SelectorItem> itemsB2_VEOC = SettingsFactory.GetBatteryTypeList(system_type);
            var selItemB2_VEOC = SettingsFactory.GetSelected(itemsB2_VEOC, this.WDualBE_SettData.batt2_veoc);
            var b2_veoc = new DropDownSettingVM(SettingsFactory.BATTERY2_TYPE, SettingsFactory.ID_BATT2_TYPE, itemsB2_VEOC, selItemB2_VEOC);
            b2_veoc.OnValueChanged = new Command<SelectorItem>(OnBatt2VEOC_Changed);
            batt2_group.Add(b2_veoc);

            //battery 2 alert low battery
            List<SelectorItem> itemsB2_LBV = SettingsFactory.GetBatteryAlertLowBattList(system_type);
            var selItemB2_LBV = SettingsFactory.GetSelected(itemsB2_LBV, this.WDualBE_SettData.batt2_lowbattvoltage);
            var b2_lbv = new DropDownSettingVM(SettingsFactory.BATTERY2_ALERTBATTERYVOLTAGE, SettingsFactory.ID_BATT2_ALERTBATTVOLTAGE, itemsB2_LBV, selItemB2_LBV);
            b2_lbv.OnValueChanged = new Command<SelectorItem>(OnBatt2AlertLowBatt_Changed);
            batt2_group.Add(b2_lbv);

            groups.Add(batt2_group);
            //-----------------------------------------------------
            //other stuff

            SettingsGroup settings_group = new SettingsGroup(SettingsFactory.OTHERS, SettingsFactory.ID_OTHERS);

            //password
            this.password_vm = new TextFieldSettingVM(SettingsFactory.OTHERS_PASSWORD, SettingsFactory.ID_OTHERS_PASSWORD, this.WDualBE_SettData.password);
            this.password_vm.OnTextFieldEditDone = new Command<string>((string obj) =>
            {
                OnPasswordEditDone(obj);
            });
            settings_group.Add(this.password_vm);

            //reset counters
            SwitchSettingVM resetCnt = new SwitchSettingVM(SettingsFactory.OTHERS_RESETCNT, SettingsFactory.ID_OTHERS_RESETCOUNT, false);
            resetCnt.OnSwitchChangedCommand = new Command<bool>((bool obj) =>
            {
                OnResetCntValueChanged(obj);
            });
            settings_group.Add(resetCnt);

            groups.Add(settings_group);

            return groups;
        }

        /// <summary>
        /// SPB20 has one battery group and an others group; the user profile row sits between load
        /// mode and aux mode.
        /// </summary>
        private List<SettingsGroup> GenerateSPB20Groups(SystemType system_type)
        {
            List<SettingsGroup> groups = new List<SettingsGroup>();

            // Empty list when data is not SPB20 settings.
            if (this.SPB20_SettData == null) { return groups; }

            SettingsGroup batt_group = new SettingsGroup(SettingsFactory.BATTERY_SPB, SettingsFactory.ID_BATT1);

            //battery 1 type
            List<SelectorItem> itemsB1_VEOC = SettingsFactory.GetBatteryTypeList(system_type);
            var selItemB1_VEOC = SettingsFactory.GetSelected(itemsB1_VEOC, this.SPB20_SettData.batt1_veoc);
            var b1_veoc = new DropDownSettingVM(SettingsFactory.BATTERY1_TYPE, SettingsFactory.ID_BATT1_TYPE, itemsB1_VEOC, selItemB1_VEOC);
            b1_veoc.OnValueChanged = new Command<SelectorItem>(OnBatt1VEOC_Changed);
            batt_group.Add(b1_veoc);

            //battery 1 low battery 
            List<SelectorItem> itemsB1_LBV = SettingsFactory.GetBatteryLowBattList(system_type);
            var selItemB1_LBV = SettingsFactory.GetSelected(itemsB1_LBV, this.SPB20_SettData.batt1_vlb);
            var b1_lbv = new DropDownSettingVM(SettingsFactory.BATTERY1_LOWBATTERYVOLTAGE, SettingsFactory.ID_BATT1_LOWBATTVOLTAGE, itemsB1_LBV, selItemB1_LBV);
            b1_lbv.OnValueChanged = new Command<SelectorItem>(OnBatt1LowBatt_Changed);
            batt_group.Add(b1_lbv);

            //battery 1 low battery output voltage
            List<SelectorItem> itemsB1_LBOV = SettingsFactory.GetBatteryLowBattOutputList(system_type);
            var selItemB1_LBOV = SettingsFactory.GetSelected(itemsB1_LBOV, this.SPB20_SettData.batt1_velb);
            var b1_lbov = new DropDownSettingVM(SettingsFactory.BATTERY1_LOWBATTERYOUTPUTVOLTAGE, SettingsFactory.ID_BATT1_LOWBATTOUTVOLTAGE, itemsB1_LBOV, selItemB1_LBOV);
            b1_lbov.OnValueChanged = new Command<SelectorItem>(OnBatt1LowBattOutput_Changed);
            batt_group.Add(b1_lbov);

            //battery 1 load mode spb20
            List<SelectorItem> itemsB1_LoadMode = SettingsFactory.GetBatteryLoadModeListSPB20(system_type);
            // The byte load mode is widened to short for GetSelected; OnBatt1LoadModeSPB20_Changed
            // narrows the chosen Id back to a byte.
            var selItemB1_LoadMode = SettingsFactory.GetSelected(itemsB1_LoadMode, (short)this.SPB20_SettData.batt1_loadmode_spb20);
            var b1_loadmode = new DropDownSettingVM(SettingsFactory.BATTERY1_LOADMODE, SettingsFactory.ID_BATT1_LOADMODE, itemsB1_LoadMode, selItemB1_LoadMode);
            b1_loadmode.OnValueChanged = new Command<SelectorItem>(OnBatt1LoadModeSPB20_Changed);
            batt_group.Add(b1_loadmode);

            //UP
            this.userprofile_vm = new UserProfileSettingVM(SettingsFactory.USERPROFILE, SettingsFactory.ID_BATT1_USERPROFILE, this.SPB20_SettData.spb20_up);
            // The row is kept in userprofile_vm so the done command can reset its background
            // later.
            batt_group.Add(this.userprofile_vm);

            //battery 1 aux mode spb20
            List<SelectorItem> itemsB1_AuxMode = SettingsFactory.GetBatteryAuxModeListSPB20(system_type);
            var selItemB1_AuxMode = SettingsFactory.GetSelected(itemsB1_AuxMode, (short)this.SPB20_SettData.batt1_auxmode_spb20);
            var b1_auxmode = new DropDownSettingVM(SettingsFactory.BATTERY1_AUXMODE, SettingsFactory.ID_BATT1_AUXMODE, itemsB1_AuxMode, selItemB1_AuxMode);
            b1_auxmode.OnValueChanged = new Command<SelectorItem>(OnBatt1AuxModeSPB20_Changed);
            batt_group.Add(b1_auxmode);

            //battery 1 sunset
            List<SelectorItem> itemsB1_Sunset = SettingsFactory.GetBatterySunsetList(system_type);
            var selItemB1_Sunset = SettingsFactory.GetSelected(itemsB1_Sunset, this.SPB20_SettData.batt1_vnight);
            var b1_sunset = new DropDownSettingVM(SettingsFactory.BATTERY1_VNIGHT, SettingsFactory.ID_BATT1_VNIGHT, itemsB1_Sunset, selItemB1_Sunset);
            b1_sunset.OnValueChanged = new Command<SelectorItem>(OnBatt1Sunset_Changed);
            batt_group.Add(b1_sunset);

            groups.Add(batt_group);
            //-----------------------------------------------------
            //other stuff

            SettingsGroup settings_group = new SettingsGroup(SettingsFactory.OTHERS, SettingsFactory.ID_OTHERS);

            //password
            this.password_vm = new TextFieldSettingVM(SettingsFactory.OTHERS_PASSWORD, SettingsFactory.ID_OTHERS_PASSWORD, this.SPB20_SettData.password);
            this.password_vm.OnTextFieldEditDone = new Command<string>((string obj) =>
            {
                OnPasswordEditDone(obj);
            });
            settings_group.Add(this.password_vm);

            //reset counters
            SwitchSettingVM resetCnt = new SwitchSettingVM(SettingsFactory.OTHERS_RESETCNT, SettingsFactory.ID_OTHERS_RESETCOUNT, false);
            resetCnt.OnSwitchChangedCommand = new Command<bool>((bool obj) =>
            {
                OnResetCntValueChanged(obj);
            });
            settings_group.Add(resetCnt);

            groups.Add(settings_group);

            return groups;
        }

        /// <summary>
        /// SPBLS rows are views onto bit fields of two setup bytes and four hour bytes; the
        /// handlers below rewrite single fields with masks. For firmware major version 2 and up, a
        /// battery type toggle is added and the type-dependent rows are refreshed.
        /// </summary>
        private List<SettingsGroup> GenerateSPBLSGroups(SystemType system_type)
        {
            List<SettingsGroup> groups = new List<SettingsGroup>();

            // Empty list when data is not SPBLS settings.
            if (this.SPBLS_SettData == null) { return groups; }

            // The initial battery type comes from AppState, not from bit 7 of Setup2; the toggle
            // handler later writes that bit.
            BatteryType batt_type = AppState.State.GetBattery1Type();

            SettingsGroup batt_group = new SettingsGroup(SettingsFactory.BATTERY_SPB, SettingsFactory.ID_BATT1);

            //BYTE SETUP 1
            //Low battery threshold
            List<SelectorItem> items_LowBattThresh = SettingsFactory.GetBatteryThresholdLowBattList(system_type);
            // Bits 0 to 3 of Setup1 hold the low battery threshold; for Setup1 0xA5 this reads 5.
            byte threshlb = (byte)(this.SPBLS_SettData.Setup1_SPBLS & 15);
            var selItem_ThreshLb = SettingsFactory.GetSelected(items_LowBattThresh, (short)threshlb);
            var spbls_threshlb = new DropDownSettingVM(SettingsFactory.BATTERY1_THRESHOLDBATTERYVOLTAGE, SettingsFactory.ID_BATT1_THRESHOLDBATTVOLTAGE, items_LowBattThresh, selItem_ThreshLb);
            spbls_threshlb.OnValueChanged = new Command<SelectorItem>(OnBatt1ThresholdLowBatt_Changed);
            batt_group.Add(spbls_threshlb);

            //Dark threshold
            List<SelectorItem> items_DarkThresh = SettingsFactory.GetBatteryThresholdDarkList(system_type);
            // Bits 4 and 5 of Setup2 hold the dark threshold; for Setup2 0x2F this reads 2.
            byte darkth = (byte)((this.SPBLS_SettData.Setup2_SPBLS >> 4) & 3);
            var selItem_ThreshDark = SettingsFactory.GetSelected(items_DarkThresh, (short)darkth);
            var spbls_threshdark = new DropDownSettingVM(SettingsFactory.BATTERY1_THRESHOLDDARK, SettingsFactory.ID_BATT1_THRESHOLDDARK, items_DarkThresh, selItem_ThreshDark);
            spbls_threshdark.OnValueChanged = new Command<SelectorItem>(OnBatt1ThresholdDark_Changed);
            batt_group.Add(spbls_threshdark);

            //Charge voltage
            List<SelectorItem> items_ChargeVoltage = SettingsFactory.GetBatteryChargeVoltageList(system_type, batt_type);
            // Bits 4 to 6 of Setup1 hold the charge voltage index; for Setup1 0xD3 this reads 5.
            byte cv = (byte)((this.SPBLS_SettData.Setup1_SPBLS >> 4) & 7);
            var selItem_ChargeVoltage = SettingsFactory.GetSelected(items_ChargeVoltage, (short)cv);
            var spbls_chargev = new DropDownSettingVM(SettingsFactory.BATTERY1_CHARGEVOLTAGE_FIXED, SettingsFactory.ID_BATT1_CHARGEVOLTAGE, items_ChargeVoltage, selItem_ChargeVoltage);
            spbls_chargev.OnValueChanged = new Command<SelectorItem>(OnBatt1ChargeVoltage_Changed);
            batt_group.Add(spbls_chargev);


            //BYTE SETUP 2
            //Low battery exit
            List<SelectorItem> items_LowBattExit = SettingsFactory.GetBatteryLowBattExitList(system_type, batt_type);
            // Bits 0 and 1 of Setup2 hold the low battery exit index.
            byte lbe = (byte)((this.SPBLS_SettData.Setup2_SPBLS) & 3);
            var selItem_LBE = SettingsFactory.GetSelected(items_LowBattExit, (short)lbe);
            var spbls_lowbattexit = new DropDownSettingVM(SettingsFactory.BATTERY1_LOWBATTEXIT, SettingsFactory.ID_BATT1_LOWBATTEXIT, items_LowBattExit, selItem_LBE);
            spbls_lowbattexit.OnValueChanged = new Command<SelectorItem>(OnBatt1LowBattExit_Changed);
            batt_group.Add(spbls_lowbattexit);

            //battery type
            byte version_fw = AppState.State.GetFWVersionMajor();
            // Below major version 2 no battery type row is added and UpdateSPBLSGroup is not
            // called, so the rows keep their first build.
            if (version_fw >= 2)
            {
                // The ids 2 and 3 are the values OnBatteryTypeChanged_SPBLS tests, so they must
                // stay in step with that handler; exactly one toggle starts on only when the type
                // is Seal or Lithium.
                ToggleVM battType_Pb = new ToggleVM(2, "Pb", batt_type==BatteryType.Seal, true);
                battType_Pb.OnSwitchToggledCommand = new Command<LTest.SwitchEventArgs>(OnBatteryTypeChanged_SPBLS);
                ToggleVM battType_Li = new ToggleVM(3, "Lithium", batt_type == BatteryType.Lithium, true);
                battType_Li.OnSwitchToggledCommand = new Command<LTest.SwitchEventArgs>(OnBatteryTypeChanged_SPBLS);
                TogglesSettingVM batteryType = new TogglesSettingVM(SettingsFactory.BATTERY1_TYPE, SettingsFactory.ID_BATT1_TYPE, new List<ToggleVM> { battType_Pb, battType_Li });
                batt_group.Add(batteryType);
            }

            //BYTE HOUR
            var itemsHours = SettingsFactory.GetLightHours(system_type, this.SPBLS_SettData.ProgramH_SPBLS, this.SPBLS_SettData.ProgramL_SPBLS,
                                                                        this.SPBLS_SettData.RidottaH_SPBLS, this.SPBLS_SettData.RidottaL_SPBLS,
                                                                        this.SPBLS_SettData.CurrentHour_SPBLS);
            // Every hour item shares one tap command; the tapped item's id selects the slot to
            // update.
            foreach(LightHourVM hour in itemsHours) { hour.OnLightHourUpInsideCommand = new Command<LTest.MultiStateEventArgs>(OnLightHours_UpInside_SPBLS); }
            // Bit 7 of Setup1 is the self-management flag that OnSelfManagementChanged_SPBLS
            // writes.
            bool manEnabled = (((this.SPBLS_SettData.Setup1_SPBLS >> 7) & 1) == 1);
            // The self-management state is passed in so the view starts in the mode the device
            // reports.
            LightHoursSettingVM lightHours = new LightHoursSettingVM(SettingsFactory.BATTERY1_LIGHTHOURS, SettingsFactory.ID_BATT1_LIGHTHOURS, itemsHours, manEnabled);
            lightHours.OnSelfManagementChanged = new Command<LTest.SwitchEventArgs>(OnSelfManagementChanged_SPBLS);
            batt_group.Add(lightHours);

            //groups add
            groups.Add(batt_group);

            // The battery type row exists only in this case, so only here do charge voltage and
            // low battery exit need refreshing for the type.
            if (version_fw >= 2) { UpdateSPBLSGroup(groups, batt_type); }

            return groups;
        }

        //refresh Settings item value
        //only SPBLS
        private void UpdateSPBLSGroup(List<SettingsGroup> groups, BatteryType battery)
        {
            // Refreshes the charge voltage and low battery exit drop-downs for a battery type in
            // place, without rebuilding Groups. Called after the SPBLS build and after each
            // battery type toggle.
            if (this.SPBLS_SettData == null) { return; }

            // The system type is fetched again from AppState here, not passed in by the caller.
            SystemType system_type = AppState.State.GetDeviceSystemType();

            bool bFoundCV = false;
            bool bFoundLBE = false;

            foreach(SettingsGroup group in groups)
            {
                foreach(SettingVM setting in group)
                {
                    // ---------------------------------------------------
                    //common settings
                    DropDownSettingVM DropDown = setting as DropDownSettingVM;

                    if (DropDown != null) 
                    {
                        // Rows are found by RefId, so the ids set in GenerateSPBLSGroups must
                        // match these.
                        if (DropDown.RefId == SettingsFactory.ID_BATT1_CHARGEVOLTAGE)
                        {
                            //only SPBLS
                            DropDown.Title = (battery == BatteryType.Lithium) ? SettingsFactory.BATTERY1_CHARGEVOLTAGE_25 : SettingsFactory.BATTERY1_CHARGEVOLTAGE_FIXED;

                            List <SelectorItem> items_ChargeVoltage = SettingsFactory.GetBatteryChargeVoltageList(system_type, battery);
                            // The stored index is reselected in the new list, so a change of
                            // battery type does not change Setup1, only which option shows as
                            // chosen.
                            byte cv = (byte)((this.SPBLS_SettData.Setup1_SPBLS >> 4) & 7);
                            var selItem_ChargeVoltage = SettingsFactory.GetSelected(items_ChargeVoltage, (short)cv);
                            DropDown.Items = items_ChargeVoltage;
                            DropDown.SelItem = selItem_ChargeVoltage;
                            bFoundCV = true;
                        }
                        else if (DropDown.RefId == SettingsFactory.ID_BATT1_LOWBATTEXIT)
                        {
                            List<SelectorItem> items_LowBattExit = SettingsFactory.GetBatteryLowBattExitList(system_type, battery);
                            // For Lithium the selection is forced to index 0 without writing
                            // Setup2, so the stored bits keep their old value until the user picks
                            // again.
                            byte lbe = (byte)(battery == BatteryType.Lithium ? 0 : (this.SPBLS_SettData.Setup2_SPBLS) & 3);
                            var selItem_LBE = SettingsFactory.GetSelected(items_LowBattExit, (short)lbe);
                            DropDown.Items = items_LowBattExit;
                            DropDown.SelItem = selItem_LBE;
                            bFoundLBE = true;
                        }
                    }
                    //---------------------------------------------------
                    if (bFoundLBE && bFoundCV) { break; }
                }
                // Stops after both rows are found; the inner break only leaves the current group's
                // loop.
                if (bFoundLBE && bFoundCV) { return; }
            }
        }

        //-------------------------------------------------------------
        //UP Page
        //only SPB20
        public void ShowSettingsUserProfileView(SPB20UserProfile userProfile)
        {
            // The argument is not used; the view reads the profile already loaded into data
            // through the H properties.
            this.IsUserProfileVisible = true;
            this.UpdateGUI_UserProfile();
        }

        /// <summary>
        /// Raises a change for every slider and label so the view rereads all sixteen profile bytes
        /// at once.
        /// </summary>
        private void UpdateGUI_UserProfile()
        {
            OnPropertyChanged("H1");
            OnPropertyChanged("H2");
            OnPropertyChanged("H3");
            OnPropertyChanged("H4");
            OnPropertyChanged("H5");
            OnPropertyChanged("H6");
            OnPropertyChanged("H7");
            OnPropertyChanged("H8");
            OnPropertyChanged("H9");
            OnPropertyChanged("H10");
            OnPropertyChanged("H11");
            OnPropertyChanged("H12");
            OnPropertyChanged("H13");
            OnPropertyChanged("H14");
            OnPropertyChanged("H15");
            OnPropertyChanged("H16");

            OnPropertyChanged("H1Val");
            OnPropertyChanged("H2Val");
            OnPropertyChanged("H3Val");
            OnPropertyChanged("H4Val");
            OnPropertyChanged("H5Val");
            OnPropertyChanged("H6Val");
            OnPropertyChanged("H7Val");
            OnPropertyChanged("H8Val");
            OnPropertyChanged("H9Val");
            OnPropertyChanged("H10Val");
            OnPropertyChanged("H11Val");
            OnPropertyChanged("H12Val");
            OnPropertyChanged("H13Val");
            OnPropertyChanged("H14Val");
            OnPropertyChanged("H15Val");
            OnPropertyChanged("H16Val");
        }

        //-------------------------------------------------------------

        //internal

        //password managing OK
        private void OnPasswordEditDone(string new_value)
        {
            // Acts only through LE_SettData, so nothing happens unless the held object is an
            // LE_SettingsData or derives from it.
            if (LE_SettData == null) { return; }

            // Anything other than exactly four characters is rejected, null included; "123" is
            // rejected, "0123" is accepted.
            bool write_back = false;
            if (new_value == null) { write_back = true; }
            else if (new_value.Length != 4) { write_back = true; }

            // On rejection the text field gets the stored password back, so the user sees the
            // value that will be kept.
            if (write_back && this.password_vm != null)
            {
                this.password_vm.Value = LE_SettData.password;
            }
            else
            {
                // Marks a change only when the new text differs from the stored one, or nothing
                // was stored; entering the same four characters again leaves password_changed
                // false.
                if (LE_SettData.password != null && LE_SettData.password.CompareTo(new_value) != 0 || LE_SettData.password == null)
                {
                    LE_SettData.password_changed = true;
                    LE_SettData.password = new_value;
                }
            }
        }

        /// <summary>
        /// False when no LE settings are held, which also covers no connected device.
        /// </summary>
        public bool IsPasswordChanged()
        {
            if (LE_SettData == null) { return false; }
            return LE_SettData.password_changed;
        }

        /// <summary>
        /// Returns the stored text as a number, for example "0042" gives 42. Returns 0 when there
        /// are no LE settings or the text does not parse as a ushort.
        /// </summary>
        public ushort GetNewPassword()
        {
            if (LE_SettData == null) { return 0; }
            if (ushort.TryParse(LE_SettData.password, out ushort val))
            {
                return val;
            }
            return 0;
        }

        //reset counters managing OK
        private void OnResetCntValueChanged(bool new_value)
        {
            // Stores the switch state; GetChar4Payload and GetChar3Payload_SPB20 read it to choose
            // between zeroing counters and leaving bytes untouched.
            if (LE_SettData == null) { return; }
            LE_SettData.reset_counters = new_value;
        }

        //battery 1 type changed OK
        private void OnBatt1VEOC_Changed(SelectorItem new_item)
        {
            // A null selection, which the drop-down may send when cleared, is ignored.
            if (new_item == null) { return; }
            if (LE_SettData == null) { return; }
            // Stores the option Id as the battery type value through LE_SettData, so the same
            // handler serves every device whose settings derive from LE_SettingsData.
            LE_SettData.batt1_veoc = (ushort)new_item.Id;
        }

        //SPBLS Batt1 low battery threshold changed OK
        private void OnBatt1ThresholdLowBatt_Changed(SelectorItem new_item)
        {
            if (new_item == null) { return; }
            if (this.SPBLS_SettData == null) { return; }

            // Keeps bits 4 to 7 of Setup1 and replaces bits 0 to 3. For Setup1 0xA5 and Id 3: 0xA5
            // & 0xF0 is 0xA0, OR 3 gives 0xA3. Id bits above 3 are dropped.
            this.SPBLS_SettData.Setup1_SPBLS = (byte)((this.SPBLS_SettData.Setup1_SPBLS & 0xF0) | ((byte)new_item.Id & 0xF));
        }

        //SPBLS Batt1 dark threshold changed OK
        private void OnBatt1ThresholdDark_Changed(SelectorItem new_item)
        {
            if (new_item == null) { return; }
            if (this.SPBLS_SettData == null) { return; }

            // Clears bits 4 and 5 of Setup2 and puts the low two Id bits there. For Setup2 0x3F
            // and Id 2: 0x3F & 0xCF is 0x0F, OR 0x20 gives 0x2F.
            this.SPBLS_SettData.Setup2_SPBLS = (byte)((this.SPBLS_SettData.Setup2_SPBLS & 0xCF) | (((byte)new_item.Id & 3) << 4));
        }

        //SPBLS Batt1 charge voltage changed OK
        private void OnBatt1ChargeVoltage_Changed(SelectorItem new_item)
        {
            if (new_item == null) { return; }
            if (this.SPBLS_SettData == null) { return; }

            // Clears bits 4 to 6 of Setup1, leaving the self-management bit 7 and the threshold
            // bits. For Setup1 0xA3 and Id 5: 0xA3 & 0x8F is 0x83, OR 0x50 gives 0xD3.
            this.SPBLS_SettData.Setup1_SPBLS = (byte)((this.SPBLS_SettData.Setup1_SPBLS & 0x8F) | (((byte)new_item.Id & 7) << 4));
        }

        //SPBLS Batt1 low battery exit changed OK
        private void OnBatt1LowBattExit_Changed(SelectorItem new_item)
        {
            if (new_item == null) { return; }
            if (this.SPBLS_SettData == null) { return; }

            // Replaces bits 0 and 1 of Setup2. For Setup2 0x2F and Id 1: 0x2F & 0xFC is 0x2C, OR 1
            // gives 0x2D.
            this.SPBLS_SettData.Setup2_SPBLS = (byte)((this.SPBLS_SettData.Setup2_SPBLS & 0xFC) | ((byte)new_item.Id & 3));
        }

        //battery 1 alert low battery changed OK
        private void OnBatt1LowBatt_Changed(SelectorItem new_item)
        {
            if (new_item == null) { return; }
            // Shared by the WDualB and SPB20 rows; at most one of the two accessors is non-null,
            // so only the held object changes.
            if (this.WDualB_SettData != null) { this.WDualB_SettData.batt1_vlb = (ushort)new_item.Id; }
            if (SPB20_SettData != null) { this.SPB20_SettData.batt1_vlb = (ushort)new_item.Id; }
        }

        //battery 1 low battery output voltage changed OK
        private void OnBatt1LowBattOutput_Changed(SelectorItem new_item)
        {
            if (new_item == null) { return; }
            // Same shared pattern for the low battery output voltage.
            if (this.WDualB_SettData != null) { this.WDualB_SettData.batt1_velb = (ushort)new_item.Id; }
            if (SPB20_SettData != null) { this.SPB20_SettData.batt1_velb = (ushort)new_item.Id; }
        }

        //battery 1 load mode changed OK
        private void OnBatt1LoadModePELSALIA_Changed(SelectorItem new_item)
        {
            if (new_item == null) { return; }
            // Only WDualB has this 16-bit load mode.
            if (this.WDualB_SettData != null) { this.WDualB_SettData.batt1_loadmode_pelsalia = (ushort)new_item.Id; }
        }

        //battery 1 load mode changed OK
        private void OnBatt1LoadModeSPB20_Changed(SelectorItem new_item)
        {
            if (new_item == null) { return; }
            // The Id is narrowed to a byte, matching the single byte the SPB20 payload writes at
            // offset 7.
            if (this.SPB20_SettData != null) { this.SPB20_SettData.batt1_loadmode_spb20 = (byte)new_item.Id; }
        }

        //battery 1 aux mode changed OK
        private void OnBatt1AuxModeSPB20_Changed(SelectorItem new_item)
        {
            if (new_item == null) { return; }
            // Aux mode is a single byte as well and goes to payload offset 8.
            if (this.SPB20_SettData != null) { this.SPB20_SettData.batt1_auxmode_spb20 = (byte)new_item.Id; }
        }

        //battery 1 sunset changed OK
        private void OnBatt1Sunset_Changed(SelectorItem new_item)
        {
            if (new_item == null) { return; }
            // Sunset voltage exists on WDualB and SPB20 only.
            if (this.WDualB_SettData != null) { this.WDualB_SettData.batt1_vnight = (ushort)new_item.Id; }
            if (SPB20_SettData != null) { this.SPB20_SettData.batt1_vnight = (ushort)new_item.Id; }
        }

        //battery 1 tabs changed OK
        private void OnBatt1Tabs_Changed(SelectorItem new_item)
        {
            if (new_item == null) { return; }
            // Absorption time is signed, so it is stored as short and serialized with the Int16
            // writer.
            if (this.WDualB_SettData != null) { this.WDualB_SettData.batt1_tabs = (short)new_item.Id; }
            if (WDualBE_SettData != null) { this.WDualBE_SettData.batt1_tabs = (short)new_item.Id; }
        }

        //battery 1 float output voltage changed OK
        private void OnBatt1FloatOutputVoltage_Changed(SelectorItem new_item)
        {
            if (new_item == null) { return; }
            // Float output exists on both WDualB variants.
            if (this.WDualB_SettData != null) { this.WDualB_SettData.batt1_floatoutput = (ushort)new_item.Id; }
            if (WDualBE_SettData != null) { this.WDualBE_SettData.batt1_floatoutput = (ushort)new_item.Id; }
        }

        //battery 2 type changed OK
        private void OnBatt2VEOC_Changed(SelectorItem new_item)
        {
            if (new_item == null) { return; }
            // Battery 2 type goes out in GetChar4Payload, not in the char 2 payload.
            if (this.WDualB_SettData != null) { this.WDualB_SettData.batt2_veoc = (ushort)new_item.Id; }
            if (WDualBE_SettData != null) { this.WDualBE_SettData.batt2_veoc = (ushort)new_item.Id; }
        }

        //battery 2 alert low battery changed OK
        private void OnBatt2AlertLowBatt_Changed(SelectorItem new_item)
        {
            if (new_item == null) { return; }
            // Battery 2 alert voltage is the last field of the char 2 payload for both WDualB
            // variants.
            if (this.WDualB_SettData != null) { this.WDualB_SettData.batt2_lowbattvoltage = (ushort)new_item.Id; }
            if (WDualBE_SettData != null) { this.WDualBE_SettData.batt2_lowbattvoltage = (ushort)new_item.Id; }
        }

        //SPBLS battery type OK
        private void OnBatteryTypeChanged_SPBLS(LTest.SwitchEventArgs args)
        {
            // Treats the two toggles as one choice: b true means Pb (Seal), false means Lithium.
            // The choice is stored in bit 7 of Setup2, the other toggle is set to match, and the
            // type-dependent rows are refreshed.
            if (args == null) { return; }
            if (this.SPBLS_SettData == null) { return; }

            // An id other than 2 or 3 leaves b true, so it is treated as Pb.
            bool b = true;
            // Switching Pb on gives Pb; switching Lithium on gives not-Pb, and switching Lithium
            // off gives Pb.
            if (args.id == 2) { b = args.toggled; }
            else if (args.id == 3) { b = !args.toggled; }

            // Keeps bits 0 to 6 of Setup2 and sets bit 7 to b. For Setup2 0x2D, Pb gives 0xAD and
            // Lithium gives 0x2D.
            this.SPBLS_SettData.Setup2_SPBLS = (byte)((this.SPBLS_SettData.Setup2_SPBLS & 0x7F) | ((((byte)(b ? 1 : 0))&1) << 7));

            // Walks the current Groups, so UpdateGUI must have built the SPBLS groups first.
            foreach (SettingsGroup group in this.Groups)
            {
                foreach(SettingVM setting in group)
                {
                    TogglesSettingVM toggles = setting as TogglesSettingVM;
                    if (toggles != null)
                    {
                        if (toggles.RefId == SettingsFactory.ID_BATT1_TYPE)
                        {
                            // Sets both toggles from b, so exactly one is on even when the event
                            // came from the toggle being switched off.
                            foreach(ToggleVM toggle in toggles.ItemsSource)
                            {
                                if (toggle.RefId == 2)
                                {
                                    toggle.IsToggled = b;
                                }
                                else if (toggle.RefId == 3)
                                {
                                    toggle.IsToggled = !b;
                                }
                            }
                            break;
                        }
                    }
                }
            }

            // Passes the type just chosen rather than AppState's value, so the charge voltage
            // title and low battery exit options follow the toggle.
            UpdateSPBLSGroup(this.Groups, b ? BatteryType.Seal : BatteryType.Lithium);
        }

        //SPBLS light hours
        private void OnLightHours_UpInside_SPBLS(LTest.MultiStateEventArgs args)
        {
            // Advances the tapped hour to its next state and writes that state as two bits: the
            // high bit in a program byte, the low bit in a ridotta byte.
            if (args == null) { return; }
            if (this.SPBLS_SettData == null) { return; }

            //update gui
            int newState = 0;
            // Walks the current Groups to find the hour item whose RefId matches the tapped id.
            foreach (SettingsGroup group in this.Groups)
            {
                foreach (SettingVM setting in group)
                {
                    LightHoursSettingVM lightHours = setting as LightHoursSettingVM;
                    if (lightHours != null)
                    {      
                        // With self-management on, taps change neither the view nor the stored
                        // bytes.
                        if (lightHours.SelfManagementEnabled) { return; }

                        if (lightHours.RefId == SettingsFactory.ID_BATT1_LIGHTHOURS)
                        {
                            foreach (LightHourVM lh in lightHours.ItemsSource)
                            {
                                if (lh.RefId == args.id)
                                {
                                    // States cycle in order; with 4 states, state 3 wraps to 0 and
                                    // state 1 moves to 2.
                                    newState = lh.CurrState + 1;

                                    // The wrap uses the item's own States count, so items with
                                    // fewer states wrap sooner.
                                    if (newState >= lh.States) { newState = 0; }
                                    lh.CurrState = newState;
                                    break;
                                }
                            }
                        }
                    }
                }
            }


            // Ids 0 to 7 go to the high bytes and 8 to 15 to the low bytes, each at bit id mod 8.
            // An id outside 0 to 15 writes nothing.
            for (int i=0; i<16; i++)
            {
                if (i == args.id)
                {
                    if (i < 8)
                    {
                        // For newState 2, h1 is 1 and h0 is 0. With id 10 this sets bit 2 of
                        // ProgramL and clears bit 2 of RidottaL.
                        byte h1 = (byte)((newState >> 1) & 1);
                        byte h0 = (byte)((newState >> 0) & 1);
                        this.SPBLS_SettData.ProgramH_SPBLS.SetBitAt(i % 8, h1);
                        this.SPBLS_SettData.RidottaH_SPBLS.SetBitAt(i % 8, h0);
                    }
                    else
                    {
                        byte h1 = (byte)((newState >> 1) & 1);
                        byte h0 = (byte)((newState >> 0) & 1);
                        this.SPBLS_SettData.ProgramL_SPBLS.SetBitAt(i % 8, h1);
                        this.SPBLS_SettData.RidottaL_SPBLS.SetBitAt(i % 8, h0);
                    }
                }
            }
        }

        //SPBLS
        private void OnSelfManagementChanged_SPBLS(LTest.SwitchEventArgs args)
        {
            if (args == null) { return; }
            if (this.SPBLS_SettData == null) { return; }

            // Keeps bits 0 to 6 of Setup1 and writes the switch state to bit 7, the bit
            // GenerateSPBLSGroups reads to start the view.
            this.SPBLS_SettData.Setup1_SPBLS = (byte)((this.SPBLS_SettData.Setup1_SPBLS & 0x7F) | ((((byte)(args.toggled ? 1 : 0)) & 1) << 7));
        }

        /// <summary>serializing for char 2 OK</summary>
        /// <param name="charact_data">returned array</param>
        /// <returns>Esito</returns>
        public ErrorCode GetChar2Payload(out byte[] charact_data)
        {
            // Fills a new 17-byte buffer: byte 0 is 0, then the device's battery settings at fixed
            // offsets. Fields the device lacks are left as the zeros of the new array.
            ErrorCode err = ErrorCode.Unknown;

            // The length is fixed for every device; each branch stops within 17 bytes.
            const int PAYLOAD_LENGTH = 17;

            charact_data = new byte[PAYLOAD_LENGTH];
            if (charact_data == null) { err = ErrorCode.NullObject; }
            else
            {
                if (charact_data.Length != PAYLOAD_LENGTH) { err = ErrorCode.BLEInvalidDataLen; }
                else
                {
                    int cnt = 0;

                    // Byte 0 is always 0 here, and values start at offset 1.
                    charact_data[cnt] = 0x00; cnt++;


                    // The device type from AppState must agree with the type of data, otherwise no
                    // branch runs and all 17 bytes stay zero while the method still returns
                    // Success.
                    PELSALIADeviceType device_type = AppState.State.GetConnectedDeviceType();
                    if (device_type == PELSALIADeviceType.WDualB && this.WDualB_SettData != null)
                    {
                        // WDualB layout, two bytes each: 1 veoc, 3 vlb, 5 velb, 7 load mode, 9
                        // vnight, 11 tabs, 13 float output, 15 battery 2 low voltage. That ends at
                        // 16, the last index.
                        err = ralrovio.Utils.BLEConverter.GetSwappedBytesFromUInt16(ref charact_data, cnt, this.WDualB_SettData.batt1_veoc);
                        if (err != ErrorCode.Success) { return err; }
                        cnt += 2;

                        err = ralrovio.Utils.BLEConverter.GetSwappedBytesFromUInt16(ref charact_data, cnt, this.WDualB_SettData.batt1_vlb);
                        if (err != ErrorCode.Success) { return err; }
                        cnt += 2;

                        err = ralrovio.Utils.BLEConverter.GetSwappedBytesFromUInt16(ref charact_data, cnt, this.WDualB_SettData.batt1_velb);
                        if (err != ErrorCode.Success) { return err; }
                        cnt += 2;

                        err = ralrovio.Utils.BLEConverter.GetSwappedBytesFromUInt16(ref charact_data, cnt, this.WDualB_SettData.batt1_loadmode_pelsalia);
                        if (err != ErrorCode.Success) { return err; }
                        cnt += 2;

                        err = ralrovio.Utils.BLEConverter.GetSwappedBytesFromUInt16(ref charact_data, cnt, this.WDualB_SettData.batt1_vnight);
                        if (err != ErrorCode.Success) { return err; }
                        cnt += 2;

                        err = ralrovio.Utils.BLEConverter.GetSwappedBytesFromInt16(ref charact_data, cnt, this.WDualB_SettData.batt1_tabs);
                        if (err != ErrorCode.Success) { return err; }
                        cnt += 2;

                        err = ralrovio.Utils.BLEConverter.GetSwappedBytesFromUInt16(ref charact_data, cnt, this.WDualB_SettData.batt1_floatoutput);
                        if (err != ErrorCode.Success) { return err; }
                        cnt += 2;

                        err = ralrovio.Utils.BLEConverter.GetSwappedBytesFromUInt16(ref charact_data, cnt, this.WDualB_SettData.batt2_lowbattvoltage);
                        if (err != ErrorCode.Success) { return err; }
                        cnt += 2;
                    }
                    else if (device_type == PELSALIADeviceType.WDualB_E && this.WDualBE_SettData != null)
                    {
                        // WDualB_E writes veoc at offset 1 and then skips four 16-bit slots, so
                        // offsets 3 to 10 stay zero.
                        err = ralrovio.Utils.BLEConverter.GetSwappedBytesFromUInt16(ref charact_data, cnt, this.WDualBE_SettData.batt1_veoc);
                        if (err != ErrorCode.Success) { return err; }
                        cnt += 2;

                        // These skips keep tabs, float output and battery 2 voltage at offsets 11,
                        // 13 and 15, the same positions as in the WDualB layout.
                        cnt += 2;
                        cnt += 2;
                        cnt += 2;
                        cnt += 2;

                        err = ralrovio.Utils.BLEConverter.GetSwappedBytesFromInt16(ref charact_data, cnt, this.WDualBE_SettData.batt1_tabs);
                        if (err != ErrorCode.Success) { return err; }
                        cnt += 2;

                        err = ralrovio.Utils.BLEConverter.GetSwappedBytesFromUInt16(ref charact_data, cnt, this.WDualBE_SettData.batt1_floatoutput);
                        if (err != ErrorCode.Success) { return err; }
                        cnt += 2;

                        err = ralrovio.Utils.BLEConverter.GetSwappedBytesFromUInt16(ref charact_data, cnt, this.WDualBE_SettData.batt2_lowbattvoltage);
                        if (err != ErrorCode.Success) { return err; }
                        cnt += 2;
                    }
                    else if (device_type == PELSALIADeviceType.SPB20 && this.SPB20_SettData != null)
                    {
                        // SPB20 layout: 1 veoc, 3 vlb, 5 velb as 16-bit values, then single bytes
                        // at 7 and 8, then vnight at 9.
                        err = ralrovio.Utils.BLEConverter.GetSwappedBytesFromUInt16(ref charact_data, cnt, this.SPB20_SettData.batt1_veoc);
                        if (err != ErrorCode.Success) { return err; }
                        cnt += 2;

                        err = ralrovio.Utils.BLEConverter.GetSwappedBytesFromUInt16(ref charact_data, cnt, this.SPB20_SettData.batt1_vlb);
                        if (err != ErrorCode.Success) { return err; }
                        cnt += 2;

                        err = ralrovio.Utils.BLEConverter.GetSwappedBytesFromUInt16(ref charact_data, cnt, this.SPB20_SettData.batt1_velb);
                        if (err != ErrorCode.Success) { return err; }
                        cnt += 2;

                        // Load mode and aux mode take one byte each, unlike the 16-bit WDualB load
                        // mode.
                        charact_data[cnt++] = this.SPB20_SettData.batt1_loadmode_spb20;

                        charact_data[cnt++] = this.SPB20_SettData.batt1_auxmode_spb20;

                        err = ralrovio.Utils.BLEConverter.GetSwappedBytesFromUInt16(ref charact_data, cnt, this.SPB20_SettData.batt1_vnight);
                        if (err != ErrorCode.Success) { return err; }
                        cnt += 2;

                        // Offsets 11 to 16 are skipped and stay zero for SPB20.
                        cnt += 2;
                        cnt += 2;
                        cnt += 2;
                    }

                    // Success is returned whenever no write failed, including when no branch ran.
                    err = ErrorCode.Success;

                }
            }

            return err;
        }

        /// <summary>serializing for char4 OK</summary>
        /// <param name="charact_data">array to fill</param>
        /// <returns>Esito</returns>
        public ErrorCode GetChar4Payload(ref byte[] charact_data)
        {
            // Writes into the caller's 17-byte array and leaves skipped offsets as the caller
            // filled them, since this array is not created here. Byte 0 is set to 0.
            ErrorCode err = ErrorCode.Unknown;

            PELSALIADeviceType device_type = AppState.State.GetConnectedDeviceType();
            // Returns Unknown before checking the array when no device type is known.
            if (device_type == PELSALIADeviceType.Unknown) { return err; }

            const int PAYLOAD_LENGTH = 17;

            // A null or wrongly sized array returns NullObject or BLEInvalidDataLen and leaves the
            // array untouched.
            if (charact_data == null) { err = ErrorCode.NullObject; }
            else
            {
                if (charact_data.Length != PAYLOAD_LENGTH) { err = ErrorCode.BLEInvalidDataLen; }
                else
                {
                    int cnt = 0;

                    charact_data[cnt] = 0x00; cnt++;

                    // SPB20: when a counter reset is requested, offsets 1 to 10 are written as
                    // five zero 16-bit values; otherwise they keep the caller's bytes. Offsets 11
                    // to 16 always keep the caller's bytes.
                    if (device_type == PELSALIADeviceType.SPB20)
                    {
                        //battery 1 counters (SPB20)
                        if (this.LE_SettData != null && this.LE_SettData.reset_counters)
                        {
                            // Zeros are written only when reset_counters is set through
                            // LE_SettData.
                            err = ralrovio.Utils.BLEConverter.GetSwappedBytesFromUInt16(ref charact_data, cnt, 0);
                            if (err != ErrorCode.Success) { return err; }
                            cnt += 2;

                            err = ralrovio.Utils.BLEConverter.GetSwappedBytesFromUInt16(ref charact_data, cnt, 0);
                            if (err != ErrorCode.Success) { return err; }
                            cnt += 2;

                            err = ralrovio.Utils.BLEConverter.GetSwappedBytesFromUInt16(ref charact_data, cnt, 0);
                            if (err != ErrorCode.Success) { return err; }
                            cnt += 2;

                            err = ralrovio.Utils.BLEConverter.GetSwappedBytesFromUInt16(ref charact_data, cnt, 0);
                            if (err != ErrorCode.Success) { return err; }
                            cnt += 2;

                            err = ralrovio.Utils.BLEConverter.GetSwappedBytesFromUInt16(ref charact_data, cnt, 0);
                            if (err != ErrorCode.Success) { return err; }
                            cnt += 2;
                        }
                        else
                        {
                            // Without a reset the same ten bytes are skipped, so later offsets
                            // keep their positions.
                            cnt += 2;
                            cnt += 2;
                            cnt += 2;
                            cnt += 2;
                            cnt += 2;
                        }

                        //battery 2 counters (SPB20)
                        cnt += 2;
                        // Three more 16-bit slots are skipped, bringing the offset to 17.
                        cnt += 2;
                        cnt += 2;
                    }
                    else if (device_type == PELSALIADeviceType.WDualB || device_type == PELSALIADeviceType.WDualB_E)
                    {
                        //battery 1 counters
                        cnt += 2;
                        // For both WDualB variants, offsets 1 to 8 keep the caller's bytes.
                        cnt += 2;
                        cnt += 2;
                        cnt += 2;

                        //battery 2 counters
                        if (device_type == PELSALIADeviceType.WDualB && this.WDualB_SettData != null)
                        {
                            // Battery 2 type is written at offset 9 from whichever variant's
                            // settings are held.
                            err = ralrovio.Utils.BLEConverter.GetSwappedBytesFromUInt16(ref charact_data, cnt, this.WDualB_SettData.batt2_veoc);
                            if (err != ErrorCode.Success) { return err; }
                            cnt += 2;
                        }
                        else if (device_type == PELSALIADeviceType.WDualB_E && this.WDualBE_SettData != null)
                        {
                            err = ralrovio.Utils.BLEConverter.GetSwappedBytesFromUInt16(ref charact_data, cnt, this.WDualBE_SettData.batt2_veoc);
                            if (err != ErrorCode.Success) { return err; }
                            cnt += 2;
                        }

                        // Offsets 11 to 14 keep the caller's bytes.
                        cnt += 2;

                        cnt += 2;


                        //reset counters
                        FlagBits flagBits = new FlagBits();
                        // Bit 0 is set only when LE_SettData asks for a counter reset; other flag
                        // bits stay 0.
                        if (this.LE_SettData != null && this.LE_SettData.reset_counters) { flagBits.bit0 = 1; }
                        // The flag word goes to offsets 15 and 16 big-endian, as the battery choice
                        // writes it; only bit0 is ever set here, meaning a counter reset was
                        // requested.
                        err = ralrovio.Utils.BLEConverter.GetSwappedBytesFromInt16(ref charact_data, cnt, flagBits.bytes);
                        if (err != ErrorCode.Success) { return err; }
                    }

                    err = ErrorCode.Success;
                }
            }

            return err;
        }

        /// <summary>serializing for char3 OK</summary>
        /// <param name="charact_data">array to fill</param>
        /// <returns>Esito</returns>
        //SPB20 only
        public ErrorCode GetChar3Payload_SPB20(ref byte[] charact_data)
        {
            // SPB20 only: byte 0 is 0, then three 32-bit and two 16-bit counter slots fill offsets
            // 1 to 16.
            ErrorCode err = ErrorCode.Unknown;

            // Any other device gets Unknown and its array is not touched.
            if (AppState.State.GetConnectedDeviceType() != PELSALIADeviceType.SPB20) { return err; }

            const int PAYLOAD_LENGTH = 17;

            if (charact_data == null) { err = ErrorCode.NullObject; }
            else
            {
                if (charact_data.Length != PAYLOAD_LENGTH) { err = ErrorCode.BLEInvalidDataLen; }
                else
                {
                    int cnt = 0;

                    // Byte 0 is written before the reset check, so it is set even when no counters
                    // are zeroed.
                    charact_data[cnt] = 0x00; cnt++;

                    //battery 1 counters (SPB20)
                    if (this.LE_SettData != null && this.LE_SettData.reset_counters)
                    {
                        // With a reset requested, offsets 1 to 12 become three zero 32-bit values
                        // and offsets 13 to 16 two zero 16-bit values, 1 + 12 + 4 = 17 bytes.
                        err = ralrovio.Utils.BLEConverter.GetSwappedBytesFromUInt32(ref charact_data, cnt, 0);
                        if (err != ErrorCode.Success) { return err; }
                        cnt += 4;

                        err = ralrovio.Utils.BLEConverter.GetSwappedBytesFromUInt32(ref charact_data, cnt, 0);
                        if (err != ErrorCode.Success) { return err; }
                        cnt += 4;

                        err = ralrovio.Utils.BLEConverter.GetSwappedBytesFromUInt32(ref charact_data, cnt, 0);
                        if (err != ErrorCode.Success) { return err; }
                        cnt += 4;

                        err = ralrovio.Utils.BLEConverter.GetSwappedBytesFromUInt16(ref charact_data, cnt, 0);
                        if (err != ErrorCode.Success) { return err; }
                        cnt += 2;

                        err = ralrovio.Utils.BLEConverter.GetSwappedBytesFromUInt16(ref charact_data, cnt, 0);
                        if (err != ErrorCode.Success) { return err; }
                        cnt += 2;
                    }
                    else
                    {
                        // Without a reset every counter slot keeps the caller's bytes; only the
                        // offset moves.
                        cnt += 4;
                        cnt += 4;
                        cnt += 4;
                        cnt += 2;
                        cnt += 2;
                    }

                    err = ErrorCode.Success;
                }
            }

            return err;
        }

        /// <summary>serializing for char5 OK</summary>
        /// <param name="charact_data">array to fill</param>
        /// <returns>Esito</returns>
        public ErrorCode GetChar5Payload_SPB20(ref byte[] charact_data)
        {
            // Byte 0 is 0, offsets 1 to 8 carry the SPB20 user profile as one 64-bit value, and
            // offsets 9 to 16 keep the caller's bytes.
            ErrorCode err = ErrorCode.Unknown;

            const int PAYLOAD_LENGTH = 17;

            if (charact_data == null) { err = ErrorCode.NullObject; }
            else
            {
                if (charact_data.Length != PAYLOAD_LENGTH) { err = ErrorCode.BLEInvalidDataLen; }
                else
                {
                    int cnt = 0;

                    charact_data[cnt] = 0x00; cnt++;

                    // The device type is not checked here; the profile is written only when SPB20
                    // settings are held, and otherwise offsets 1 to 8 keep the caller's bytes.
                    if (this.SPB20_SettData != null)
                    {
                        err = ralrovio.Utils.BLEConverter.GetSwappedBytesFromUInt64(ref charact_data, cnt, this.SPB20_SettData.spb20_up.bytes);
                        if (err != ErrorCode.Success) { return err; }
                    }
                    // The eight profile bytes are skipped whether or not they were written, so the
                    // layout does not move.
                    cnt += 8;

                    cnt += 2;
                    cnt += 2;
                    cnt += 2;
                    cnt += 2;

                    err = ErrorCode.Success;
                }
            }

            return err;
        }

        //SPBLS
        public ErrorCode GetSetup1_SPBLS(out byte setup_1)
        {
            // Returns Setup1 with Success only for a connected SPB_LS device with loaded settings;
            // otherwise 0 and Unknown.
            ErrorCode err = ErrorCode.Unknown;
            setup_1 = 0;
            // Both the AppState device type and the type of data must say SPB_LS.
            if (AppState.State.GetConnectedDeviceType() == PELSALIADeviceType.SPB_LS && this.SPBLS_SettData != null)
            {
                setup_1 = this.SPBLS_SettData.Setup1_SPBLS;
                err = ErrorCode.Success;
            }
            return err;
        }

        //SPBLS
        public ErrorCode GetSetup2_SPBLS(out byte setup_2)
        {
            // Same rule as GetSetup1_SPBLS, for the second setup byte.
            ErrorCode err = ErrorCode.Unknown;
            setup_2 = 0;
            if (AppState.State.GetConnectedDeviceType() == PELSALIADeviceType.SPB_LS && this.SPBLS_SettData != null)
            {
                setup_2 = this.SPBLS_SettData.Setup2_SPBLS;
                err = ErrorCode.Success;
            }
            return err;
        }

        //SPBLS
        public ErrorCode GetProgram_SPBLS(out HourFlagByte val, byte high)
        {
            // Returns a fresh HourFlagByte holding the program byte. high equal to 1 selects hours
            // 0 to 7; any other value selects hours 8 to 15.
            ErrorCode err = ErrorCode.Unknown;
            val = new HourFlagByte();
            if (AppState.State.GetConnectedDeviceType() == PELSALIADeviceType.SPB_LS && this.SPBLS_SettData != null)
            {
                // Only 1 counts as high; 2 also returns the low byte.
                if (high == 1) 
                {
                    val.val = this.SPBLS_SettData.ProgramH_SPBLS.val;
                    err = ErrorCode.Success;
                }
                else 
                {
                    val.val = this.SPBLS_SettData.ProgramL_SPBLS.val;
                    err = ErrorCode.Success;
                }
            }
            return err;
        }

        //SPBLS
        public ErrorCode GetRidotta_SPBLS(out HourFlagByte val, byte high)
        {
            // Same as GetProgram_SPBLS for the ridotta bytes, which hold the low bit of each
            // hour's state.
            ErrorCode err = ErrorCode.Unknown;
            val = new HourFlagByte();
            if (AppState.State.GetConnectedDeviceType() == PELSALIADeviceType.SPB_LS && this.SPBLS_SettData != null)
            {
                // high equal to 1 returns RidottaH, the slots for ids 0 to 7; every other value
                // returns RidottaL.
                if (high == 1)
                {
                    val.val = this.SPBLS_SettData.RidottaH_SPBLS.val;
                    err = ErrorCode.Success;
                }
                else
                {
                    val.val = this.SPBLS_SettData.RidottaL_SPBLS.val;
                    err = ErrorCode.Success;
                }
            }
            return err;
        }
    }
}
