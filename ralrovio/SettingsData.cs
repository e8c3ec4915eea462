/*
 * Plain data holders for device settings: a base SettingsData with derived classes, each adding
 * public fields for one family of devices, and a SettingsGroup that is a titled, numbered list of
 * SettingVM entries. The classes hold no logic, so callers fill and read the fields directly.
 */
using System;
using System.Collections.Generic;

namespace ralrovio
{
    // GROUPED SETTINGS
    public class SettingsGroup : List<SettingVM>
    {
        public int RefId { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// The constructor does not set Section, so it stays null until a caller assigns it.
        /// </summary>
        public IList<SettingsGroup> Section { get; set; }
        public SettingsGroup(string title, int id)
        {
            Title = title;
            RefId = id;
        }
    }

    // BATTERY SETTINGS MODEL
    public class SettingsData
    {
        public SettingsData() { }
    }

    #region L / LE
    public class LE_SettingsData : SettingsData
    {
        /// <summary>
        /// These fields are inherited by every W and SPB20 class below.
        /// </summary>
        public ushort batt1_veoc;
        public String password;
        public bool password_changed;
        public bool reset_counters;
        public LE_SettingsData() { }
    }
    #endregion

    #region W / WE
    /// <summary>
    /// WDualB_SettingsData and WDualBE_SettingsData both derive from LE_SettingsData, not from each
    /// other, so WDualBE lacks the vlb, velb, loadmode and vnight fields.
    /// </summary>
    public class WDualB_SettingsData : LE_SettingsData
    {
        public UInt16 batt1_vlb;
        public UInt16 batt1_velb;
        public UInt16 batt1_loadmode_pelsalia;
        public UInt16 batt1_vnight;
        /// <summary>
        /// batt1_tabs is the only signed battery field, so it can hold negative values.
        /// </summary>
        public Int16 batt1_tabs;
        public UInt16 batt1_floatoutput;
        public UInt16 batt2_veoc;
        public UInt16 batt2_lowbattvoltage;
        public WDualB_SettingsData() { }
    }

    public class WDualBE_SettingsData : LE_SettingsData
    {
        public short batt1_tabs;
        public ushort batt1_floatoutput;
        public ushort batt2_veoc;
        public ushort batt2_lowbattvoltage;
        public WDualBE_SettingsData() { }
    }
    #endregion

    #region XD / SPB20
    public class SPB20_SettingsData : LE_SettingsData
    {        
        public UInt16 batt1_vlb;
        public UInt16 batt1_velb;
        public Byte batt1_loadmode_spb20;
        public Byte batt1_auxmode_spb20;
        public UInt16 batt1_vnight;
        public SPB20UserProfile spb20_up;
        public SPB20_SettingsData() { }
    }
    #endregion

    #region XS4
    /// <summary>
    /// SPBLS_SettingsData derives straight from SettingsData, so it carries none of the LE
    /// password, counter-reset or batt1_veoc fields.
    /// </summary>
    public class SPBLS_SettingsData : SettingsData
    {
        public byte Setup1_SPBLS;
        public byte Setup2_SPBLS;
        public byte CurrentHour_SPBLS;
        public HourFlagByte ProgramH_SPBLS;
        public HourFlagByte ProgramL_SPBLS;
        public HourFlagByte RidottaH_SPBLS;
        public HourFlagByte RidottaL_SPBLS;
        public SPBLS_SettingsData() { }
    }
    #endregion
}
