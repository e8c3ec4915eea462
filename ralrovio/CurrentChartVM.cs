/*
 * Turns an array of StatisticalData samples into charge and load current series for a line chart,
 * and sets the axis bounds, tick labels and label formatters held by the ChartVM base.
 * UpdateCurrentChartVM scales each raw sample by a factor chosen from the connected device type
 * and rounds the y range out to multiples of 10. Only after that does it call
 * UpdateDefaultLabelValues, which reads those bounds. The two ChartData fields are reused across
 * updates: each update replaces their point arrays, and the toggle commands flip their visibility
 * and re-assign Datas.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Windows.Input;

using LTest;

using Xamarin.Forms;

#endregion

namespace ralrovio {
    public class CurrentChartVM : ChartVM {
        // IChagre visibility
        ChartData iChargeDatas = new ChartData { strokeColor = Color.FromHex("#42D179"), strokeWidth = 4, isVisible = true };
        public bool IsIChargeVisible {
            get { return iChargeDatas.isVisible; }
            set { SetValue(ref iChargeDatas.isVisible, value, "IsIChargeVisible"); }
        }
        public ICommand IChargeToggledCommand { get; set; }
        // ILoad visibility
        ChartData iLoadDatas = new ChartData { strokeColor = Color.FromHex("#4267B2"), strokeWidth = 4, isVisible = true };
        public bool IsILoadVisible {
            get { return iLoadDatas.isVisible; }
            set { SetValue(ref iLoadDatas.isVisible, value, "IsILoadVisible"); }
        }
        public ICommand ILoadToggledCommand { get; set; }
        // Zoom update
        public ICommand ZoomUpdatedCommand { get; set; }

        public CurrentChartVM() : base(ChartListItemId.CURRENT_CHART_ID) {
            IChargeToggledCommand = new Command(OnIChargeToggled);
            ILoadToggledCommand = new Command(OnILoadToggled);
            ZoomUpdatedCommand = new Command<float>(OnZoomUpdated);
        }

        /// <summary>
        /// The flag flip is followed by ForceDatasUpdate so the series list is assigned again after
        /// every toggle.
        /// </summary>
        void OnIChargeToggled() {
            IsIChargeVisible = !IsIChargeVisible;
            ForceDatasUpdate();
        }
        void OnILoadToggled() {
            IsILoadVisible = !IsILoadVisible;
            ForceDatasUpdate();
        }
        /// <summary>
        /// Assigning null and then the same list makes Datas go through a real change even though
        /// its final reference is unchanged; no points are rebuilt.
        /// </summary>
        void ForceDatasUpdate() {
            List<ChartData> datas_temp = Datas;
            Datas = null;
            Datas = datas_temp;
        }

        /// <summary>
        /// Clears the series and sets fixed axes of x 0..144 and y 0..10, the same y range an
        /// update falls back to when nothing is plotted; default labels then fall every 144/7 ≈
        /// 20.57 on x and every 2 on y.
        /// </summary>
        public void LoadEmptyChartVM() {
            Datas = null;

            MinX = 0;
            MinY = (float)Math.Floor(0d) * 10;
            MaxX = 144;
            MaxY = (float)Math.Ceiling(1d) * 10;
            XLabelFormatter = FormatX_Empty;
            YLabelFormatter = FormatY;
            UpdateDefaultLabelValues();
        }
        /// <summary>
        /// A null array leaves the chart untouched; an empty array gives no series, a 0..10 y axis
        /// and x bounds 0..0, so every x label is 0.
        /// </summary>
        public void UpdateCurrentChartVM(StatisticalData[] stat_data) {
            if(stat_data == null)
                return;

            List<ChartData> datas = new List<ChartData>();

            // Starting at opposite extremes lets the first value replace both; if no value is
            // seen, min_y stays above max_y.
            float min_y = float.MaxValue;
            float max_y = float.MinValue;

            PELSALIADeviceType device_type = AppState.State.GetConnectedDeviceType();
            float icharge_coef = 0;
            float iload_coef = 0;
            // Each point's x is its sample index; for WDualB a raw ICharge of 1000 plots as 8.0
            // and a raw ILoad of 500 as 2.0.
            if(device_type == PELSALIADeviceType.WDualB) {
                icharge_coef = 0.008f;
                iload_coef = 0.004f;

                iChargeDatas.points = new Point[stat_data.Length];
                iLoadDatas.points   = new Point[stat_data.Length];

                for(int i = 0; i < stat_data.Length; i++) {
                    float icharge = (float)(stat_data[i].ICharge * icharge_coef);
                    float iload = (float)(stat_data[i].ILoad * iload_coef);
                    iChargeDatas.points[i] = new Point(i, icharge);
                    iLoadDatas.points[i]   = new Point(i, iload);

                    min_y = Math.Min(min_y, Math.Min(icharge, iload));
                    max_y = Math.Max(max_y, Math.Max(icharge, iload));
                }

                datas.Add(iChargeDatas);
                datas.Add(iLoadDatas);
            } else if(device_type == PELSALIADeviceType.WDualB_E) {
                // WDualB_E plots charge only: the load points are cleared and iLoadDatas is left
                // out of the list.
                icharge_coef = 0.008f;

                iChargeDatas.points = new Point[stat_data.Length];
                iLoadDatas.points = null;

                for(int i = 0; i < stat_data.Length; i++) {
                    float icharge = (float)(stat_data[i].ICharge * icharge_coef);
                    iChargeDatas.points[i] = new Point(i, icharge);

                    min_y = Math.Min(min_y, icharge);
                    max_y = Math.Max(max_y, icharge);
                }

                datas.Add(iChargeDatas);
            } else if(device_type == PELSALIADeviceType.SPB20) {
                icharge_coef = 0.01046f;
                iload_coef   = 0.01046f;

                iChargeDatas.points = new Point[stat_data.Length];
                iLoadDatas.points   = new Point[stat_data.Length];

                for(int i = 0; i < stat_data.Length; i++) {
                    float icharge = (float)(stat_data[i].ICharge * icharge_coef);
                    float iload = (float)(stat_data[i].ILoad * iload_coef);
                    iChargeDatas.points[i] = new Point(i, icharge);
                    iLoadDatas.points[i]   = new Point(i, iload);

                    min_y = Math.Min(min_y, Math.Min(icharge, iload));
                    max_y = Math.Max(max_y, Math.Max(icharge, iload));
                }

                datas.Add(iChargeDatas);
                datas.Add(iLoadDatas);
            }
            // A flat range is widened by 1 so the rounding below cannot give a zero-height axis:
            // all values at 10.0 give 10..11, hence a 10..20 axis rather than 10..10.
            if(min_y == max_y)
                max_y = min_y + 1;
            // With no sample (an empty array, or a device type not handled above) the axes are
            // those of the empty chart, 0..10.
            if(min_y > max_y) {
                min_y = 0;
                max_y = 1;
            }

            Datas = datas;

            MinX = 0;
            // Both ends round outward to multiples of 10, e.g. 2.0..8.0 becomes 0..10 and 12.5..31
            // becomes 10..40; x spans one unit per sample.
            MinY = (float)Math.Floor(min_y / 10) * 10;
            MaxX = stat_data.Length;
            MaxY = (float)Math.Ceiling(max_y / 10) * 10;
            XLabelFormatter = FormatX;
            YLabelFormatter = FormatY;
            UpdateDefaultLabelValues();
        }

        void OnZoomUpdated(float zoom) {
            UpdateLabelValues(zoom);
        }

        /// <summary>
        /// Splits the axes into 7 x intervals and 5 y intervals, giving 8 and 6 evenly spaced
        /// values including both ends, e.g. y 0..10 gives 0, 2, 4, 6, 8, 10. The arrays go into
        /// label_x_values/label_y_values and LabelValuesX/LabelValuesY, and last_zoom returns to 1.
        /// </summary>
        void UpdateDefaultLabelValues() {
            int nbLine = 5;
            int nbCol = 7;

            float taux_x = (MaxX - MinX) / nbCol;
            float taux_y = (MaxY - MinY) / nbLine;

            float[] label_x_values = new float[nbCol + 1];
            for(int i = 0; i < nbCol + 1; i++)
                label_x_values[i] = MinX + i * taux_x;
            float[] label_y_values = new float[nbLine + 1];
            for(int i = 0; i < nbLine + 1; i++)
                label_y_values[i] = MinY + i * taux_y;

            this.label_x_values = label_x_values;
            this.label_y_values = label_y_values;
            LabelValuesX = label_x_values;
            LabelValuesY = label_y_values;
            last_zoom = 1;
        }

        string FormatX(float value) {
            return AppState.State.GetStatCurrDataUpdTimeForValue(value);
        }
        string FormatX_Empty(float value) {
            return AppState.State.GetStatCurrTimeForValue(value);
        }
        /// <summary>
        /// One decimal place: 8 shows as "8.0", 2.46 as "2.5".
        /// </summary>
        string FormatY(float value) {
            return string.Format("{0:0.0}", value);
        }
    }
}
