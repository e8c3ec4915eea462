using System;
using Xamarin.Forms;

namespace ralrovio
{
    /// <summary>
    /// Battery Type.
    /// </summary>
    public enum BatteryType : short
    {
        /// <summary>
        /// 0 means NotSpecified, so a default-initialised field reads as no battery type chosen.
        /// </summary>
        NotSpecified = 0,
        Flood = 1,
        Seal = 2,
        Lithium = 3
    }

    /// <summary>
    /// System Type.
    /// </summary>
    public enum SystemType : short
    {
        Unknown = -1,
        /// <summary>
        /// The values are multiples of the 12-unit base: 1, 2 and 4 times, matching the names 12,
        /// 24 and 48.
        /// </summary>
        System12 = 1,
        System24 = 2,
        System48 = 4
    }


    /// <summary>
    /// Id for real time list items.
    /// </summary>
    public enum ListItemId : int
    {
        /// <summary>
        /// Real-time item ids start at 0x1000 and chart ids at 0x2000, so the two id sets never
        /// overlap.
        /// </summary>
        PRODUCTION_ID = 0x1000,
        CONSUMPTION_ID = 0x1001,

        BATTERY_CYCLESCOUNT_ID = 0x1002,
        BATTERY_LOWBATTCOUNT_ID = 0x1003,
        BATTERY_OVERLOAD_COUNT_ID = 0x1004,
        BATTERY_OVERTEMP_COUNT_ID = 0x1005,

        SENSOR_ACTIVITY_ID = 0x1006,

        BATTERY1_ID = 0x1007,
        LOAD_HOUR_METER = 0x1008
    }


    /// <summary>
    /// Id for chart list items.
    /// </summary>
    public enum ChartListItemId : int
    {
        /// <summary>
        /// Chart ids are kept in their own 0x2000 range, apart from the real-time list ids.
        /// </summary>
        TENSION_CHART_ID = 0x2000,
        CURRENT_CHART_ID = 0x2001,
        POWER_CHART_ID = 0x2002,
        TEMPERATURE_CHART_ID = 0x2003
    }
}
