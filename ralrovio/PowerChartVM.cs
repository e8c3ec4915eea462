/*
 * Turns StatisticalData samples into the PProd, PCons, PBat1 and PBat2 series of a line chart,
 * each a product of a scaled ICharge or ILoad value with a scaled VBat1 or VBat2 value from the
 * same sample. UpdatePowerChartVM picks the series and factors from the connected device type,
 * tracks the y range over every plotted value and rounds it out to multiples of 10. It then calls
 * UpdateDefaultLabelValues, which reads the bounds just set. The four ChartData fields persist
 * across updates and keep their visibility flags, which the toggle commands flip before
 * re-assigning Datas.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Windows.Input;

using LTest;

using Xamarin.Forms;

#endregion

namespace ralrovio {
    public class PowerChartVM : ChartVM {
        // PProd visibility
        ChartData pProdDatas = new ChartData { strokeColor = Color.FromHex("#42D179"), strokeWidth = 4, isVisible = true };
        public bool IsPProdVisible {
            get { return pProdDatas.isVisible; }
            // Visibility lives on the series object itself; SetValue gets the field by ref plus
            // this property's name, and the other three series follow the same pattern.
            set { SetValue(ref pProdDatas.isVisible, value, "IsPProdVisible"); }
        }
        public ICommand PProdToggledCommand { get; set; }
        // PCons visibility
        ChartData pConsDatas = new ChartData { strokeColor = Color.FromHex("#4267B2"), strokeWidth = 4, isVisible = true };
        public bool IsPConsVisible {
            get { return pConsDatas.isVisible; }
            set { SetValue(ref pConsDatas.isVisible, value, "IsPConsVisible"); }
        }
        public ICommand PConsToggledCommand { get; set; }
        // PBat1 visibility
        ChartData pBat1Datas = new ChartData { strokeColor = Color.FromHex("#D4AA00"), strokeWidth = 4, isVisible = true };
        public bool IsPBat1Visible {
            get { return pBat1Datas.isVisible; }
            set { SetValue(ref pBat1Datas.isVisible, value, "IsPBat1Visible"); }
        }
        public ICommand PBat1ToggledCommand { get; set; }
        // PBat2 visibility
        ChartData pBat2Datas = new ChartData { strokeColor = Color.FromHex("#D48000"), strokeWidth = 4, isVisible = true };
        public bool IsPBat2Visible {
            get { return pBat2Datas.isVisible; }
            set { SetValue(ref pBat2Datas.isVisible, value, "IsPBat2Visible"); }
        }
        public ICommand PBat2ToggledCommand { get; set; }
        // Zoom update
        public ICommand ZoomUpdatedCommand { get; set; }

        /// <summary>
        /// The toggle commands take no parameter; ZoomUpdatedCommand is a Command&lt;float&gt;, so
        /// its parameter arrives as the zoom value handed to UpdateLabelValues.
        /// </summary>
        public PowerChartVM() : base(ChartListItemId.POWER_CHART_ID) {
            PProdToggledCommand = new Command(OnPProdToggled);
            PConsToggledCommand = new Command(OnPConsToggled);
            PBat1ToggledCommand = new Command(OnPBat1Toggled);
            PBat2ToggledCommand = new Command(OnPBat2Toggled);
            ZoomUpdatedCommand  = new Command<float>(OnZoomUpdated);
        }

        void OnPProdToggled() {
            IsPProdVisible = !IsPProdVisible;
            ForceDatasUpdate();
        }
        void OnPConsToggled() {
            IsPConsVisible = !IsPConsVisible;
            ForceDatasUpdate();
        }
        void OnPBat1Toggled() {
            IsPBat1Visible = !IsPBat1Visible;
            ForceDatasUpdate();
        }
        void OnPBat2Toggled() {
            IsPBat2Visible = !IsPBat2Visible;
            ForceDatasUpdate();
        }
        /// <summary>
        /// Null and then the same list are assigned, so Datas passes through a real change even
        /// though its final reference is unchanged; the point arrays are not rebuilt.
        /// </summary>
        void ForceDatasUpdate() {
            List<ChartData> datas_temp = Datas;
            Datas = null;
            Datas = datas_temp;
        }

        /// <summary>
        /// Clears the series and sets x 0..144 and y 0..10, the y range an update also uses when
        /// nothing was plotted; x labels use FormatX_Empty, and default labels land every 144/7 ≈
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
        /// A null array changes nothing; an empty array, or an unhandled device type, yields an
        /// empty series list with a 0..10 y axis.
        /// </summary>
        public void UpdatePowerChartVM(StatisticalData[] stat_data) {
            if(stat_data == null)
                return;

            List<ChartData> datas = new List<ChartData>();

            float min_y = float.MaxValue;
            float max_y = float.MinValue;

            PELSALIADeviceType device_type = AppState.State.GetConnectedDeviceType();
            // WDualB plots four series. With ICharge 1000, ILoad 500, VBat1 600 and VBat2 650:
            // 1000*0.008 = 8, 500*0.004 = 2, 600*0.02 = 12 and 650*0.02 = 13. That gives PProd 96,
            // PCons 24, PBat1 (8 - 2)*12 = 72 and PBat2 6*13 = 78, so the range 24..96 becomes a
            // 20..100 axis.
            if(device_type == PELSALIADeviceType.WDualB) {
                pProdDatas.points = new Point[stat_data.Length];
                pConsDatas.points = new Point[stat_data.Length];
                pBat1Datas.points = new Point[stat_data.Length];
                pBat2Datas.points = new Point[stat_data.Length];

                for(int i = 0; i < stat_data.Length; i++) {
                    float pprod = (float)(stat_data[i].ICharge * 0.008 * stat_data[i].VBat1 * 0.02);
                    float pcons = (float)(stat_data[i].ILoad * 0.004 * stat_data[i].VBat1 * 0.02);

                    // The PBat series use the difference of the scaled ICharge and ILoad values,
                    // so they go negative whenever the load term is larger; ICharge 0, ILoad 1000
                    // and VBat1 600 give (0 - 4)*12 = -48 and a y axis from floor(-4.8)*10 = -50.
                    float pbatt1 = (float)((stat_data[i].ICharge * 0.008 - stat_data[i].ILoad * 0.004) * stat_data[i].VBat1 * 0.02);
                    float pbatt2 = (float)((stat_data[i].ICharge * 0.008 - stat_data[i].ILoad * 0.004) * stat_data[i].VBat2 * 0.02);
                    pProdDatas.points[i] = new Point(i, pprod);
                    pConsDatas.points[i] = new Point(i, pcons);
                    pBat1Datas.points[i] = new Point(i, pbatt1);
                    pBat2Datas.points[i] = new Point(i, pbatt2);

                    min_y = Math.Min(min_y, Math.Min(pprod, Math.Min(pcons, Math.Min(pbatt1, pbatt2))));
                    max_y = Math.Max(max_y, Math.Max(pprod, Math.Max(pcons, Math.Max(pbatt1, pbatt2))));
                }
                // A flat range widens by 1 before rounding, so all values at 10 give 10..11 and a
                // 10..20 axis instead of a zero-height 10..10 one.
                if(min_y == max_y)
                    max_y = min_y + 1;

                datas.Add(pProdDatas);
                datas.Add(pConsDatas);
                datas.Add(pBat1Datas);
                datas.Add(pBat2Datas);
            } else if(device_type == PELSALIADeviceType.WDualB_E) {
                pProdDatas.points = new Point[stat_data.Length];
                pConsDatas.points = null;
                pBat1Datas.points = new Point[stat_data.Length];
                pBat2Datas.points = new Point[stat_data.Length];

                for(int i = 0; i < stat_data.Length; i++) {
                    float pprod = (float)(stat_data[i].ICharge * 0.008 * stat_data[i].VBat1 * 0.02);

                    float pbatt1 = (float)((stat_data[i].ICharge * 0.008 - stat_data[i].ILoad * 0.004) * stat_data[i].VBat1 * 0.02);
                    float pbatt2 = (float)((stat_data[i].ICharge * 0.008 - stat_data[i].ILoad * 0.004) * stat_data[i].VBat2 * 0.02);
                    pProdDatas.points[i] = new Point(i, pprod);
                    pBat1Datas.points[i] = new Point(i, pbatt1);
                    pBat2Datas.points[i] = new Point(i, pbatt2);

                    min_y = Math.Min(min_y, Math.Min(pprod, Math.Min(pbatt1, pbatt2)));
                    max_y = Math.Max(max_y, Math.Max(pprod, Math.Max(pbatt1, pbatt2)));
                }
                if(min_y == max_y)
                    max_y = min_y + 1;

                datas.Add(pProdDatas);
                datas.Add(pBat1Datas);
                datas.Add(pBat2Datas);
            } else if(device_type == PELSALIADeviceType.SPB20) {
                pProdDatas.points = new Point[stat_data.Length];
                pConsDatas.points = new Point[stat_data.Length];
                pBat1Datas.points = new Point[stat_data.Length];

                for(int i = 0; i < stat_data.Length; i++) {
                    float pprod = (float)(stat_data[i].ICharge * 0.01046 * stat_data[i].VBat1 * 0.01);
                    float pcons = (float)(stat_data[i].ILoad * 0.01046 * stat_data[i].VBat1 * 0.01);

                    float pbatt1 = (float)((stat_data[i].ICharge * 0.01046 - stat_data[i].ILoad * 0.01046) * stat_data[i].VBat1 * 0.01);
                    pProdDatas.points[i] = new Point(i, pprod);
                    pConsDatas.points[i] = new Point(i, pcons);
                    pBat1Datas.points[i] = new Point(i, pbatt1);

                    min_y = Math.Min(min_y, Math.Min(pprod, Math.Min(pcons, pbatt1)));
                    max_y = Math.Max(max_y, Math.Max(pprod, Math.Max(pcons, pbatt1)));
                }
                if(min_y == max_y)
                    max_y = min_y + 1;

                datas.Add(pProdDatas);
                datas.Add(pConsDatas);
                datas.Add(pBat1Datas);
            }
            // With no sample (an empty array, or a device type not handled above) the axes are
            // those of the empty chart, 0..10.
            if(min_y > max_y) {
                min_y = 0;
                max_y = 1;
            }

            Datas = datas;

            MinX = 0;
            // Both ends round outward to multiples of 10, so a minimum of -48 gives -50 and a
            // maximum of 125.52 gives 130; x covers one unit per sample.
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
        /// values including both ends; y -50..130 gives steps of 36: -50, -14, 22, 58, 94, 130. The
        /// arrays go into label_x_values/label_y_values and LabelValuesX/LabelValuesY, and
        /// last_zoom is reset to 1.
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

        /// <summary>
        /// Plotted x positions get their text from AppState.GetStatCurrDataUpdTimeForValue, while
        /// the empty chart uses the separate lookup in FormatX_Empty.
        /// </summary>
        string FormatX(float value) {
            return AppState.State.GetStatCurrDataUpdTimeForValue(value);
        }
        string FormatX_Empty(float value) {
            return AppState.State.GetStatCurrTimeForValue(value);
        }
        /// <summary>
        /// One decimal place, so 94 shows as "94.0" and -14 as "-14.0".
        /// </summary>
        string FormatY(float value) {
            return string.Format("{0:0.0}", value);
        }
    }
}
