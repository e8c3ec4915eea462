using System;
using Xamarin.Essentials;

namespace ralrovio
{
    /// <summary>
    /// Stores statistics sync metadata per period code; the time and the device are separate keys,
    /// so one can exist without the other.
    /// </summary>
    public class PreferencesManager
    {
        #region Public Methods

        // Set the last date and time [Stat Data] data was updated, for the feature whose code [Session, Daily, Weekly, Monthly, Annual]  is kept in the period parameter.
        public void SetStatDataUpdateTime(DateTime value, int period)
        {
            // Period 2 gives the key "STATDATA_UPDATETIME_KEY_2"; changing the format orphans
            // values already saved under the old keys.
            var key = string.Format(STATDATA_UPDATE_TIME_KEY_FMT, period);
            Preferences.Set(key, value);
        }


        // Test if exists the last date and time [Stat Data] data were updated, for the feature whose code [Session, Daily, Weekly, Monthly, Annual]  is kept in the period parameter.
        public bool HasStatDataUpdateTime(int period)
        {
            var key = string.Format(STATDATA_UPDATE_TIME_KEY_FMT, period);
            return Preferences.ContainsKey(key);
        }


        // Get the last date and time [Stat Data] data was updated or synchronized, for the feature whose code [Session, Daily, Weekly, Monthly, Annual]  is kept in the period parameter.
        public DateTime GetStatDataUpdateTime(int period)
        {
            var key = string.Format(STATDATA_UPDATE_TIME_KEY_FMT, period);
            // Returns DateTime.MinValue when nothing is stored; use HasStatDataUpdateTime to tell
            // that apart from a saved value.
            return Preferences.Get(key, DateTime.MinValue);
        }


        // Set the device MAC address for which the [Stat Data] data is recorded, for the feature whose code [Session, Daily, Weekly, Monthly, Annual] is kept in the period parameter.
        public void SetStatDataUpdateDevice(string value, int period)
        {
            var key = string.Format(STATDATA_UPDATE_DEVICE_KEY_FMT, period);
            Preferences.Set(key, value);
        }


        // Test if exists the Bluetooth device MAC address for which the [Stat Data] data is recorded, for the feature whose code [Session, Daily, Weekly, Monthly, Annual] is kept in the period parameter.
        public bool HasStatDataUpdateDevice(int period)
        {
            var key = string.Format(STATDATA_UPDATE_DEVICE_KEY_FMT, period);
            return Preferences.ContainsKey(key);
        }


        // Get the device MAC address for which the [Stat Data] data was updated or synchronized, for the feature whose code [Session, Daily, Weekly, Monthly, Annual] is kept in the period parameter.
        public string GetStatDataUpdateDevice(int period)
        {
            var key = string.Format(STATDATA_UPDATE_DEVICE_KEY_FMT, period);
            // Returns null when no device has been saved for this period.
            return Preferences.Get(key, null);
        }

        #endregion


        #region Private Attributes
        /// <summary>
        /// "D" formats the period as plain decimal digits, with a leading minus for negative codes.
        /// </summary>
        static string STATDATA_UPDATE_TIME_KEY_FMT = "STATDATA_UPDATETIME_KEY_{0:D}";
        static string STATDATA_UPDATE_DEVICE_KEY_FMT = "STATDATA_UPDATEDEVMAC_KEY_{0:D}";
        #endregion
    }
}
