/*
 * Bindable state for one chart: title, data series, axis ranges, label positions, fonts, colors,
 * label formatters and visibility, each notifying through SetValue. The three device-type flags
 * read AppState.State on every get and never notify on their own, so UpdateGUI must be called
 * after the connected device changes. UpdateLabelValues rebuilds LabelValuesX and LabelValuesY
 * when the rounded zoom changes. Mode 0 interpolates from the base arrays label_x_values and
 * label_y_values. Mode 1 doubles or halves the current label arrays once per zoom step. last_zoom
 * records the zoom that the current labels were built for.
 */
using LTest;
using System;
using System.Collections.Generic;
using ralrovio.Utils;
using Xamarin.Forms;

namespace ralrovio
{
    public class ChartVM : BaseViewModel
    {
        public ChartListItemId Id { get; private set; }

        private String title;
        public String Title
        {
            get => title;
            set
            {
                SetValue(ref title, value);
            }
        }

        private List<ChartData> datas;
        public List<ChartData> Datas
        {
            get => datas;
            set
            {
                SetValue(ref datas, value);
            }
        }

        private float minX;
        public float MinX
        {
            get => minX;
            set
            {
                SetValue(ref minX, value);
            }
        }

        private float maxX;
        public float MaxX
        {
            get => maxX;
            set
            {
                SetValue(ref maxX, value);
            }
        }

        private float minY;
        public float MinY
        {
            get => minY;
            set
            {
                SetValue(ref minY, value);
            }
        }

        private float maxY;
        public float MaxY
        {
            get => maxY;
            set
            {
                SetValue(ref maxY, value);
            }
        }

        private float[] labelValuesX;
        public float[] LabelValuesX
        {
            get => labelValuesX;
            set
            {
                SetValue(ref labelValuesX, value);
            }
        }

        private float[] labelValuesY;
        public float[] LabelValuesY
        {
            get => labelValuesY;
            set
            {
                SetValue(ref labelValuesY, value);
            }
        }

        private float labelsFontSize;
        public float LabelsFontSize
        {
            get => labelsFontSize;
            set
            {
                SetValue(ref labelsFontSize, value);
            }
        }

        private Xamarin.Forms.Color labelsColor;
        public Xamarin.Forms.Color LabelsColor
        {
            get => labelsColor;
            set
            {
                SetValue(ref labelsColor, value);
            }
        }

        private float axisWidth;
        public float AxisWidth
        {
            get => axisWidth;
            set
            {
                SetValue(ref axisWidth, value);
            }
        }

        private Xamarin.Forms.Color axisColor;
        public Xamarin.Forms.Color AxisColor
        {
            get => axisColor;
            set
            {
                SetValue(ref axisColor, value);
            }
        }

        private float gridLineWidth;
        public float GridLineWidth
        {
            get => gridLineWidth;
            set
            {
                SetValue(ref gridLineWidth, value);
            }
        }

        private Xamarin.Forms.Color gridLineColor;
        public Xamarin.Forms.Color GridLineColor
        {
            get => gridLineColor;
            set
            {
                SetValue(ref gridLineColor, value);
            }
        }

        private bool isVisible;
        public bool IsVisible
        {
            get => isVisible;
            set
            {
                SetValue(ref isVisible, value);
            }
        }

        private Func<float, string> xLabelFormatter;
        public Func<float, string> XLabelFormatter
        {
            get => xLabelFormatter;
            set
            {
                SetValue(ref xLabelFormatter, value);
            }
        }

        private Func<float, string> yLabelFormatter;
        public Func<float, string> YLabelFormatter
        {
            get => yLabelFormatter;
            set
            {
                SetValue(ref yLabelFormatter, value);
            }
        }

        /// <summary>
        /// Evaluated live from the connected device type; bindings refresh only when UpdateGUI
        /// raises its name.
        /// </summary>
        public bool IsWDualBStatVisible
        {
            get
            {
                return AppState.State.GetConnectedDeviceType() == PELSALIADeviceType.WDualB;
            }
        }

        public bool IsWDualBEStatVisible
        {
            get
            {
                return AppState.State.GetConnectedDeviceType() == PELSALIADeviceType.WDualB_E;
            }
        }

        public bool IsSPB20StatVisible
        {
            get
            {
                return AppState.State.GetConnectedDeviceType() == PELSALIADeviceType.SPB20;
            }
        }

        /// <summary>
        /// Starts at 0, the int default. Mode 1 treats it as the zoom level of the arrays currently
        /// in LabelValuesX and LabelValuesY.
        /// </summary>
        public int last_zoom;
        /// <summary>
        /// Base label arrays used by mode 0. UpdateLabelValues does nothing unless both of them
        /// hold at least two values.
        /// </summary>
        public float[] label_x_values;
        public float[] label_y_values;
        public int label_update_mode = 1; // 0 : Interpolation, 1 : Linear changes between values

        public ChartVM(ChartListItemId id)
        {
            Id = id;
            // The title comes from the ChartListItem lookup for this id.
            Title = ChartListItem.GetChartTitle(id);
        }

        protected void UpdateLabelValues(float zoom)
        {
            // Zoom is rounded to a whole level, so 2.4 gives 2 and 2.6 gives 3. Math.Round rounds
            // halves to even, so 2.5 gives 2.
            int i_zoom = (int)Math.Round(zoom);
            if (label_x_values == null || label_x_values.Length <= 1)
            {
                return;
            }
            if (label_y_values == null || label_y_values.Length <= 1)
            {
                return;
            }
            // An unchanged rounded zoom returns before any logging or array work.
            if (i_zoom == last_zoom)
            {
                return;
            }
            LOGUtils.Log("ChartVM", "UpdateLabelValues - zoom " + i_zoom + " lastZoom " + last_zoom, AppDef.VerbD);
            if (label_update_mode == 0)
            {
                // Mode 0 splits each base interval into i_zoom equal steps, giving 1 +
                // (n-1)*i_zoom values. For base {0,10,20} at zoom 2, the length is 5 and the
                // result is {0,5,10,15,20}.
                float[] x_labels = new float[1 + (label_x_values.Length - 1) * i_zoom];
                x_labels[0] = label_x_values[0];
                for (int i = 1; i < label_x_values.Length; i++)
                {
                    float stepx = (label_x_values[i] - label_x_values[i - 1]) / i_zoom;
                    for (int z = 0; z < i_zoom; z++)
                    {
                        // Slot i_zoom*(i-1)+z+1 is the z-th point after base value i-1. With zoom
                        // 2 and i=2, slots 3 and 4 get 15 and 20.
                        x_labels[i_zoom * (i - 1) + (z + 1)] = label_x_values[i - 1] + (z + 1) * stepx;
                    }
                }
                float[] y_labels = new float[1 + (label_y_values.Length - 1) * i_zoom];
                y_labels[0] = label_y_values[0];

                for (int i = 1; i < label_y_values.Length; i++)
                {
                    float stepy = (label_y_values[i] - label_y_values[i - 1]) / i_zoom;
                    for (int z = 0; z < i_zoom; z++)
                    {
                        y_labels[i_zoom * (i - 1) + (z + 1)] = label_y_values[i - 1] + (z + 1) * stepy;
                    }
                }
                LabelValuesX = x_labels;
                LabelValuesY = y_labels;
            }
            else if(label_update_mode == 1)
            {
                float[] x_labels = null;
                float[] y_labels = null;
                // Mode 1 zooming in inserts a midpoint between each neighbouring pair once per
                // level gained, so L values become 2L-1. {0,10,20} going from zoom 1 to 3 becomes
                // {0,5,10,15,20}, then nine values spaced 2.5 apart. The step starts from the
                // current LabelValuesX and LabelValuesY, so those must already be set.
                if(i_zoom > last_zoom)
                {
                    int n = i_zoom - last_zoom;
                    float[] prevLabelX = LabelValuesX;
                    float[] prevLabelY = LabelValuesY;
                    for (int j=0;j<n;j++)
                    {
                        int nn1 = prevLabelX.Length * 2 - 1;
                        x_labels = new float[nn1];
                        int nn2 = prevLabelY.Length * 2 - 1;
                        y_labels = new float[nn2];
                        for (int i = 0; i < prevLabelX.Length-1; i++)
                        {
                            x_labels[i*2] = prevLabelX[i];
                            x_labels[i*2+1] = prevLabelX[i] + (prevLabelX[i+1] - prevLabelX[i])/2.0f;
                        }
                        // The pair loop stops one short, so the final original value is copied
                        // here.
                        x_labels[nn1-1] = prevLabelX[prevLabelX.Length-1];

                        for(int i=0;i< prevLabelY.Length-1;i++)
                        {
                            y_labels[i * 2] = prevLabelY[i];
                            y_labels[i * 2 + 1] = prevLabelY[i] + (prevLabelY[i + 1] - prevLabelY[i]) / 2.0f;
                        }
                        y_labels[nn2-1] = prevLabelY[prevLabelY.Length - 1];
                        prevLabelX = x_labels;
                        prevLabelY = y_labels;
                    }
                }
                else if(i_zoom < last_zoom)
                {
                    // Zooming out keeps the even-indexed values once per level lost, giving L/2+1
                    // values. For {0,5,10,15,20} this gives {0,10,20}, which undoes one midpoint
                    // pass on an odd-length array.
                    int n = last_zoom - i_zoom;
                    float[] prevLabelX = LabelValuesX;
                    float[] prevLabelY = LabelValuesY;
                    for (int z = 0; z < n; z++)
                    {
                        x_labels = new float[prevLabelX.Length / 2 + 1];
                        y_labels = new float[prevLabelY.Length / 2 + 1];
                        for(int i=0;i< prevLabelX.Length;i++)
                        {
                            if(i%2==0)
                            {
                                x_labels[i / 2] = prevLabelX[i];
                            }
                        }
                        for (int i = 0; i < prevLabelY.Length; i++)
                        {
                            if (i % 2 == 0)
                            {
                                y_labels[i / 2] = prevLabelY[i];
                            }
                        }
                        prevLabelX = x_labels;
                        prevLabelY = y_labels;
                    }
                }
                // The early return on an equal zoom means one branch above has run at least once,
                // so both arrays are assigned here.
                LabelValuesX = x_labels;
                LabelValuesY = y_labels;
            }
            // last_zoom is updated even when label_update_mode is neither 0 nor 1.
            last_zoom = i_zoom;
        }

        /// <summary>
        /// Re-announces the three device-dependent flags so bindings read the current device type
        /// again.
        /// </summary>
        public void UpdateGUI()
        {
            OnPropertyChanged("IsWDualBStatVisible");
            OnPropertyChanged("IsWDualBEStatVisible");
            OnPropertyChanged("IsSPB20StatVisible");
        }
    }
}
