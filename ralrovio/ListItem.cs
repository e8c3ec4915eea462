/*
 * Turns a list item id into a short English display name through one switch whose cases each
 * return directly.
 */
namespace ralrovio
{
    public static class ListItem
    {
        public static string GetItemName (ListItemId id)
        {
            switch (id)
            {
                case ListItemId.PRODUCTION_ID: return "Production";
                case ListItemId.CONSUMPTION_ID: return "Consumption";
                case ListItemId.BATTERY_CYCLESCOUNT_ID: return "Cycles Count";
                case ListItemId.BATTERY_LOWBATTCOUNT_ID: return "Low Battery Count";
                case ListItemId.BATTERY_OVERLOAD_COUNT_ID: return "Overload Count";
                case ListItemId.BATTERY_OVERTEMP_COUNT_ID: return "Overtemp. Count";
                case ListItemId.SENSOR_ACTIVITY_ID: return "Sensor Activity";
                case ListItemId.BATTERY1_ID: return "Battery";
                case ListItemId.LOAD_HOUR_METER: return "Hour Meter Load";
            }
            // Ids with no case return null, so a caller that shows the name must handle a missing
            // label.
            return null;
        }
    }
}
