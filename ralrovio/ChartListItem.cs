/*
 * Maps a chart id to its display title with unit, such as "Power (W)" for POWER_CHART_ID.
 */
namespace ralrovio
{
    public static class ChartListItem
    {
        public static string GetChartTitle(ChartListItemId id)
        {
            switch (id)
            {
                case ChartListItemId.TENSION_CHART_ID: return "Voltage (V)";
                case ChartListItemId.CURRENT_CHART_ID: return "Current (A)";
                case ChartListItemId.POWER_CHART_ID: return "Power (W)";
                case ChartListItemId.TEMPERATURE_CHART_ID: return "Temperature (°C)";
            }
            // Any id without a case gets null rather than a default title.
            return null;
        }
    }

}
