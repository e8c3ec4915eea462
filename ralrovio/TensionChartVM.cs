/*
 * Turns StatisticalData samples into line-chart series for the VPan, VBat1 and VBat2 fields,
 * scaled by factors picked from the connected device type. UpdateTensionChartVM tracks the y range
 * over every plotted value and rounds it out to multiples of 10. It then calls
 * UpdateDefaultLabelValues, which reads the bounds just set. The three ChartData fields persist
 * across updates and keep their visibility flags; toggle commands flip a flag and re-assign Datas,
 * and LoadEmptyChartVM shows fixed empty axes.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Windows.Input;

using LTest;

using Xamarin.Forms;

#endregion

namespace ralrovio {
    public class TensionChartVM : ChartVM {
        // VProd visibility
        ChartData vPanDatas = new ChartData { strokeColor = Color.FromHex("#42D179"), strokeWidth = 4, isVisible = true };
        /// <summary>
        /// Backed by vPanDatas despite the VProd name; the flag is stored on that series object,
        /// and the name given to SetValue is IsVProdVisible.
        /// </summary>
        public bool IsVProdVisible {
            get { return vPanDatas.isVisible; }
            set { SetValue(ref vPanDatas.isVisible, value, "IsVProdVisible"); }
        }
        public ICommand VProdToggledCommand { get; set; }
        // VBat1 visibility
        ChartData vBat1Datas = new ChartData { strokeColor = Color.FromHex("#D4AA00"), strokeWidth = 4, isVisible = true };
        public bool IsVBat1Visible {
            get { return vBat1Datas.isVisible; }
            set { SetValue(ref vBat1Datas.isVisible, value, "IsVBat1Visible"); }
        }
        public ICommand VBat1ToggledCommand { get; set; }
        // VBat2 visibility
        ChartData vBat2Datas = new ChartData { strokeColor = Color.FromHex("#D48000"), strokeWidth = 4, isVisible = true };
        public bool IsVBat2Visible {
            get { return vBat2Datas.isVisible; }
            set { SetValue(ref vBat2Datas.isVisible, value, "IsVBat2Visible"); }
        }
        public ICommand VBat2ToggledCommand { get; set; }
        // Zoom update
        public ICommand ZoomUpdatedCommand { get; set; }

        public TensionChartVM() : base(ChartListItemId.TENSION_CHART_ID) {
            VProdToggledCommand = new Command(OnVProdToggled);
            VBat1ToggledCommand = new Command(OnVBat1Toggled);
            VBat2ToggledCommand = new Command(OnVBat2Toggled);
            ZoomUpdatedCommand = new Command<float>(OnZoomUpdated);
        }

        void OnVProdToggled() {
            IsVProdVisible = !IsVProdVisible;
            ForceDatasUpdate();
        }
        void OnVBat1Toggled() {
            IsVBat1Visible = !IsVBat1Visible;
            ForceDatasUpdate();
        }
        void OnVBat2Toggled() {
            IsVBat2Visible = !IsVBat2Visible;
            ForceDatasUpdate();
        }
        /// <summary>
        /// Null and then the same list are assigned so Datas passes through a real change even
        /// though its final reference is unchanged; no points are rebuilt.
        /// </summary>
        void ForceDatasUpdate() {
            List<ChartData> datas_temp = Datas;
            Datas = null;
            Datas = datas_temp;
        }

        /// <summary>
        /// Clears the series and sets x 0..144 and y 0..10, the y range an update also uses when
        /// nothing was plotted; x labels use FormatX_Empty, and default labels fall every 144/7 ≈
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
        /// A null array changes nothing; an empty array or an unhandled device type gives an empty
        /// series list and a 0..10 y axis.
        /// </summary>
        public void UpdateTensionChartVM(StatisticalData[] stat_data) {
            if(stat_data == null)
                return;

            PELSALIADeviceType device_type = AppState.State.GetConnectedDeviceType();

            List<ChartData> datas = new List<ChartData>();

            float min_y = float.MaxValue;
            float max_y = float.MinValue;

            // Both WDualB variants share one path with three series. With VPan 500, VBat1 600 and
            // VBat2 650 the values are 500*0.04 = 20, 600*0.02 = 12 and 650*0.02 = 13, so the
            // range 12..20 rounds to a 10..20 axis.
            if(device_type == PELSALIADeviceType.WDualB || device_type == PELSALIADeviceType.WDualB_E) {
                vPanDatas.points  = new Point[stat_data.Length];
                vBat1Datas.points = new Point[stat_data.Length];
                vBat2Datas.points = new Point[stat_data.Length];

                for(int i = 0; i < stat_data.Length; i++) {
                    float v_pan  = (float)(stat_data[i].VPan * 0.04);
                    vPanDatas.points[i] = new Point(i, v_pan);

                    float v_bat1 = (float)(stat_data[i].VBat1 * 0.02);
                    vBat1Datas.points[i] = new Point(i, v_bat1);

                    float v_bat2 = (float)(stat_data[i].VBat2 * 0.02);
                    vBat2Datas.points[i] = new Point(i, v_bat2);

                    min_y = Math.Min(min_y, Math.Min(v_pan, Math.Min(v_bat1, v_bat2)));
                    max_y = Math.Max(max_y, Math.Max(v_pan, Math.Max(v_bat1, v_bat2)));
                }
                // A flat range widens by 1 before rounding, so all values at 12 give 12..13 and a
                // 10..20 axis.
                if(min_y == max_y)
                    max_y = min_y + 1;

                datas.Add(vPanDatas);
                datas.Add(vBat1Datas);
                datas.Add(vBat2Datas);
            } else if(device_type == PELSALIADeviceType.SPB20) {
                vPanDatas.points  = new Point[stat_data.Length];
                vBat1Datas.points = new Point[stat_data.Length];
                vBat2Datas.points = null;

                for(int i = 0; i < stat_data.Length; i++) {
                    float v_pan  = (float)(stat_data[i].VPan * 0.03);
                    vPanDatas.points[i] = new Point(i, v_pan);

                    float v_bat1 = (float)(stat_data[i].VBat1 * 0.01);
                    vBat1Datas.points[i] = new Point(i, v_bat1);

                    min_y = Math.Min(min_y, Math.Min(v_pan, v_bat1));
                    max_y = Math.Max(max_y, Math.Max(v_pan, v_bat1));
                }
                if(min_y == max_y)
                    max_y = min_y + 1;

                datas.Add(vPanDatas);
                datas.Add(vBat1Datas);
            }

            // With no sample (an empty array, or a device type not handled above) the axes are
            // those of the empty chart, 0..10.
            if(min_y > max_y) {
                min_y = 0;
                max_y = 1;
            }
            Datas = datas;

            MinX = 0;
            // Raw fields are unsigned and every factor is positive, so MinY is never below 0; both
            // ends round outward to multiples of 10.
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
        /// values including both ends; y 10..20 gives steps of 2. The arrays go into
        /// label_x_values/label_y_values and LabelValuesX/LabelValuesY, and last_zoom is reset to
        /// 1.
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
        /// One decimal place: 12 shows as "12.0" and 12.34 as "12.3".
        /// </summary>
        string FormatY(float value) {
            return string.Format("{0:0.0}", value);
        }
    }
}
