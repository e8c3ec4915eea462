/*
 * Builds a two-series temperature plot, battery and internal, from statistical samples. Each
 * sample index becomes an X value, and the device-type conversion of its raw reading becomes the Y
 * value. Both series live in ChartData fields that persist across updates, so their visibility
 * flags survive new data, and toggling a series pushes the data list through the Datas setter
 * again. Every data or empty load recomputes the axis ranges and then resets the default axis
 * labels.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using LTest;
using Xamarin.Forms;

namespace ralrovio
{
	public class TemperatureChartVM : ChartVM
	{
		/// <summary>
		/// Stored in the battery series itself, not in a separate field, so the flag travels with
		/// the data handed to Datas.
		/// </summary>
		public bool IsTBatVisible
		{
			get { return tBatDatas.isVisible; }
			set
			{
				SetValue(ref tBatDatas.isVisible, value);
			}
		}

		public ICommand TBatToggledCommand { get; set; }

		public bool IsTIntVisible
		{
			get { return tIntDatas.isVisible; }
			set
			{
				SetValue(ref tIntDatas.isVisible, value);
			}
		}

		public ICommand TIntToggledCommand { get; set; }

		public ICommand ZoomUpdatedCommand { get; set; }

		private ChartData tBatDatas = new ChartData
		{
			strokeColor = Color.FromHex("#D4AA00"),
			strokeWidth = 4f,
			isVisible = true
		};
		private ChartData tIntDatas = new ChartData
		{
			strokeColor = Color.FromHex("#D48000"),
			strokeWidth = 4f,
			isVisible = true
		};

		public TemperatureChartVM()
			: base(ChartListItemId.TEMPERATURE_CHART_ID)
		{
			TBatToggledCommand = new Command(TBatToggled);
			TIntToggledCommand = new Command(TIntToggled);
			ZoomUpdatedCommand = new Command<float>(OnZoomUpdated);
		}

		private void TBatToggled()
		{
			IsTBatVisible = !IsTBatVisible;
			ForceDatasUpdate();
		}

		private void TIntToggled()
		{
			IsTIntVisible = !IsTIntVisible;
			ForceDatasUpdate();
		}

		private void ForceDatasUpdate()
		{
			// sending a setter trigger a full rework of the zoomable chart
			List<ChartData> datas = Datas;
			// Going through null makes the setter see two changes instead of one reassignment of
			// the same list.
			Datas = null;
			Datas = datas;
		}

		/// <summary>
		/// Sets the axes for a plot with no samples. Floor(0/10)*10 gives MinY 0 and
		/// Ceiling(1/10)*10 gives MaxY 10, with X from 0 to 144, labeled through FormatX_Empty
		/// instead of FormatX.
		/// </summary>
		public void LoadEmptyChartVM()
		{
			// parameters of the plot
			Datas = null;
			MinX = 0;
			MinY = ((float)Math.Floor(0f / 10) * 10);
			MaxX = 144f;
			MaxY = (float)Math.Ceiling(1f / 10) * 10;

			XLabelFormatter = FormatX_Empty;
			YLabelFormatter = FormatY;

			// general definition
			UpdateDefaultLabelValues();
		}

		public void UpdateTemperatureChartVM(StatisticalData[] stat_data)
		{
			// A null array changes nothing, leaving the previous points and axes in place.
			if (stat_data == null)
			{
				return;
			}

			// Update datas
			List<ChartData> l_datas = new List<ChartData>();
			tBatDatas.points = new Point[stat_data.Length];
			tIntDatas.points = new Point[stat_data.Length];

			float min = float.MaxValue;
			float max = float.MinValue;

			PELSALIADeviceType type = AppState.State.GetConnectedDeviceType();
			for (int i = 0; i < stat_data.Length; ++i)
			{
				float t_bat = PELSALIADevice.ConvertTBat(type, stat_data[i].TBat);
				float t_int = PELSALIADevice.ConvertTInt(type, stat_data[i].TInt);

				tBatDatas.points[i] = new Point(i, t_bat);
				tIntDatas.points[i] = new Point(i, t_int);

				min = Math.Min(min, Math.Min(t_bat, t_int));
				max = Math.Max(max, Math.Max(t_bat, t_int));
			}

			// A flat series would give zero height, so max is lifted by one: readings all at 23
			// give min 23 and max 24, and Y axes from 20 to 30.
			if (min == max)
			{
				max = min + 1f;
			}
			// With no sample (an empty array) the axes are those of the empty chart, 0..10.
			if (min > max)
			{
				min = 0f;
				max = 1f;
			}

			l_datas.Add(tBatDatas);
			l_datas.Add(tIntDatas);
			Datas = l_datas;

			MinX = 0;
			// Y bounds are widened to multiples of ten: min 18.4 and max 41.2 give 10 and 50.
			MinY = (float)Math.Floor(min / 10) * 10;
			MaxX = stat_data.Length;
			MaxY = (float)Math.Ceiling(max / 10) * 10;

			XLabelFormatter = FormatX;
			YLabelFormatter = FormatY;

			UpdateDefaultLabelValues();
		}

		private void OnZoomUpdated(float zoom)
		{
			UpdateLabelValues(zoom);
		}

		private void UpdateDefaultLabelValues()
		{
			// Seven X intervals and eight Y intervals give 8 and 9 label values. With Y from 10 to
			// 50 the step is 5, giving 10, 15 and so on up to 50. The zoom state is reset to 1 at
			// the same time.
			int x_nb_label = 7;
			int y_nb_label = 8;

			float xstep = (MaxX - MinX) / x_nb_label;
			float ystep = (MaxY - MinY) / y_nb_label;

			float[] x_values = new float[x_nb_label + 1];
			for (int i = 0; i < x_nb_label + 1; ++i)
			{
				x_values[i] = MinX + (i * xstep);
			}
			float[] y_values = new float[y_nb_label + 1];
			for (int i = 0; i < y_nb_label + 1; ++i)
			{
				y_values[i] = MinY + (i * ystep);
			}

			label_x_values = x_values;
			label_y_values = y_values;
			LabelValuesX = x_values;
			LabelValuesY = y_values;
			last_zoom = 1;
		}

		private string FormatX(float value)
		{
			return AppState.State.GetStatCurrDataUpdTimeForValue(value);
		}
		
		private string FormatX_Empty(float value)
		{
			return AppState.State.GetStatCurrTimeForValue(value);
		}

		/// <summary>
		/// Uses one decimal place with the current culture's separator.
		/// </summary>
		private string FormatY(float value)
		{
			return String.Format("{0:0.0}", value);
		}
	}
}
