/*
 * Draws line series in a window of the chart range and moves that window by touch. Zoom divides
 * each axis range into SpanX and SpanY, and offsetX and offsetY give the window's start from MinX
 * and MinY. Pinches change Zoom and the offsets, drags change the offsets, and ClampOffsets keeps
 * the window inside the range. Draw computes plot, the rectangle inside the label margins, and
 * maps chart units to it; the gesture handlers read that stored plot, so they do nothing before a
 * draw with a positive plot size. Grid lines and labels come first, then the series clipped to
 * plot, then the axes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using SkiaSharp;
using Xamarin.Forms;

namespace LTest
{
    /// <summary>
    /// A line chart of the visible series of Datas between MinX..MaxX and MinY..MaxY, with grid
    /// lines and labels at LabelValuesX/Y. A pinch zooms both axes (1x to 8x) about its focus and
    /// executes ZoomUpdatedCommand with the zoom; a drag pans the zoomed view; ResetZoom goes back
    /// to the whole range.
    /// </summary>
    public class LineChart : LCanvasControl
    {
        /// <summary>
        /// At most the spans shrink to an eighth of the range.
        /// </summary>
        public const float MaxZoom = 8f;

        public static readonly BindableProperty DatasProperty = BindableProperty.Create(nameof(Datas), typeof(List<ChartData>), typeof(LineChart), null);
        public List<ChartData> Datas
        {
            get { return (List<ChartData>)GetValue(DatasProperty); }
            set { SetValue(DatasProperty, value); }
        }

        /// <summary>
        /// Draw draws nothing unless MaxX exceeds MinX and MaxY exceeds MinY.
        /// </summary>
        public static readonly BindableProperty MinXProperty = BindableProperty.Create(nameof(MinX), typeof(float), typeof(LineChart), 0f);
        public float MinX
        {
            get { return (float)GetValue(MinXProperty); }
            set { SetValue(MinXProperty, value); }
        }

        public static readonly BindableProperty MaxXProperty = BindableProperty.Create(nameof(MaxX), typeof(float), typeof(LineChart), 1f);
        public float MaxX
        {
            get { return (float)GetValue(MaxXProperty); }
            set { SetValue(MaxXProperty, value); }
        }

        public static readonly BindableProperty MinYProperty = BindableProperty.Create(nameof(MinY), typeof(float), typeof(LineChart), 0f);
        public float MinY
        {
            get { return (float)GetValue(MinYProperty); }
            set { SetValue(MinYProperty, value); }
        }

        public static readonly BindableProperty MaxYProperty = BindableProperty.Create(nameof(MaxY), typeof(float), typeof(LineChart), 1f);
        public float MaxY
        {
            get { return (float)GetValue(MaxYProperty); }
            set { SetValue(MaxYProperty, value); }
        }

        /// <summary>
        /// Chart values for grid lines and labels; values outside the visible window are skipped.
        /// </summary>
        public static readonly BindableProperty LabelValuesXProperty = BindableProperty.Create(nameof(LabelValuesX), typeof(float[]), typeof(LineChart), null);
        public float[] LabelValuesX
        {
            get { return (float[])GetValue(LabelValuesXProperty); }
            set { SetValue(LabelValuesXProperty, value); }
        }

        public static readonly BindableProperty LabelValuesYProperty = BindableProperty.Create(nameof(LabelValuesY), typeof(float[]), typeof(LineChart), null);
        public float[] LabelValuesY
        {
            get { return (float[])GetValue(LabelValuesYProperty); }
            set { SetValue(LabelValuesYProperty, value); }
        }

        /// <summary>
        /// When null, labels use the format "0.##": 3 gives "3", 1.2345 gives "1.23".
        /// </summary>
        public static readonly BindableProperty XLabelFormatterProperty = BindableProperty.Create(nameof(XLabelFormatter), typeof(Func<float, string>), typeof(LineChart), null);
        public Func<float, string> XLabelFormatter
        {
            get { return (Func<float, string>)GetValue(XLabelFormatterProperty); }
            set { SetValue(XLabelFormatterProperty, value); }
        }

        public static readonly BindableProperty YLabelFormatterProperty = BindableProperty.Create(nameof(YLabelFormatter), typeof(Func<float, string>), typeof(LineChart), null);
        public Func<float, string> YLabelFormatter
        {
            get { return (Func<float, string>)GetValue(YLabelFormatterProperty); }
            set { SetValue(YLabelFormatterProperty, value); }
        }

        public static readonly BindableProperty LabelsFontSizeProperty = BindableProperty.Create(nameof(LabelsFontSize), typeof(float), typeof(LineChart), 12f);
        public float LabelsFontSize
        {
            get { return (float)GetValue(LabelsFontSizeProperty); }
            set { SetValue(LabelsFontSizeProperty, value); }
        }

        public static readonly BindableProperty LabelsColorProperty = BindableProperty.Create(nameof(LabelsColor), typeof(Color), typeof(LineChart), Color.Black);
        public Color LabelsColor
        {
            get { return (Color)GetValue(LabelsColorProperty); }
            set { SetValue(LabelsColorProperty, value); }
        }

        public static readonly BindableProperty AxisWidthProperty = BindableProperty.Create(nameof(AxisWidth), typeof(float), typeof(LineChart), 2f);
        public float AxisWidth
        {
            get { return (float)GetValue(AxisWidthProperty); }
            set { SetValue(AxisWidthProperty, value); }
        }

        public static readonly BindableProperty AxisColorProperty = BindableProperty.Create(nameof(AxisColor), typeof(Color), typeof(LineChart), Color.Black);
        public Color AxisColor
        {
            get { return (Color)GetValue(AxisColorProperty); }
            set { SetValue(AxisColorProperty, value); }
        }

        public static readonly BindableProperty GridLineWidthProperty = BindableProperty.Create(nameof(GridLineWidth), typeof(float), typeof(LineChart), 1f);
        public float GridLineWidth
        {
            get { return (float)GetValue(GridLineWidthProperty); }
            set { SetValue(GridLineWidthProperty, value); }
        }

        public static readonly BindableProperty GridLineColorProperty = BindableProperty.Create(nameof(GridLineColor), typeof(Color), typeof(LineChart), Color.LightGray);
        public Color GridLineColor
        {
            get { return (Color)GetValue(GridLineColorProperty); }
            set { SetValue(GridLineColorProperty, value); }
        }

        public static readonly BindableProperty ZoomUpdatedCommandProperty = BindableProperty.Create(nameof(ZoomUpdatedCommand), typeof(ICommand), typeof(LineChart), null);
        public ICommand ZoomUpdatedCommand
        {
            get { return (ICommand)GetValue(ZoomUpdatedCommandProperty); }
            set { SetValue(ZoomUpdatedCommandProperty, value); }
        }

        /// <summary>
        /// 1 shows the whole range; as an auto-property it raises no property change, so its
        /// changes are reported through ZoomUpdatedCommand and redrawn explicitly.
        /// </summary>
        public float Zoom { get; private set; } = 1f;

        // The visible window starts this far (chart units) from MinX and MinY.
        float offsetX, offsetY;
        Point lastPan;
        /// <summary>
        /// The plot rectangle of the last Draw, in view units; empty until then.
        /// </summary>
        SKRect plot;

        public LineChart()
        {
            GestureDetected += LineChart_GestureDetected;
            ScaleGestureDetected += LineChart_ScaleGestureDetected;
        }

        public void ResetZoom()
        {
            Zoom = 1f;
            offsetX = offsetY = 0;
            ZoomUpdatedCommand?.Execute(Zoom);
            InvalidateSurface();
        }

        /// <summary>
        /// Example: MinX 0, MaxX 100 and Zoom 4 give a span of 25.
        /// </summary>
        float SpanX => (MaxX - MinX) / Zoom;
        float SpanY => (MaxY - MinY) / Zoom;

        void LineChart_ScaleGestureDetected(object sender, ScaleGestureEventArgs e)
        {
            // Without a plot there is nothing to map the focus to.
            if (e.evt == ScaleGestureEvent.ScaleEnd || e.evt == ScaleGestureEvent.Cancelled || plot.Width <= 0)
                return;
            // The chart point under the focus stays where it is.
            float fx = (float)Math.Max(0, Math.Min(1, (e.focus.X - plot.Left) / plot.Width));
            // Measured from the bottom, as chart Y grows upward.
            float fy = (float)Math.Max(0, Math.Min(1, (plot.Bottom - e.focus.Y) / plot.Height));
            float cx = offsetX + fx * SpanX, cy = offsetY + fy * SpanY;
            // Zoom stays within 1..MaxZoom, so pinching further at either limit changes nothing.
            Zoom = Math.Max(1f, Math.Min(MaxZoom, Zoom * e.scale));
            // Example: range 0..100, Zoom 1, offset 0 and focus mid-plot give cx 50; a scale of 2
            // makes Zoom 2, span 50 and offset 25, so the window 25..75 keeps 50 in the middle.
            offsetX = cx - fx * SpanX;
            offsetY = cy - fy * SpanY;
            // Near an edge the kept point may need an offset outside the range; clamping shifts
            // the window back in.
            ClampOffsets();
            ZoomUpdatedCommand?.Execute(Zoom);
            InvalidateSurface();
        }

        void LineChart_GestureDetected(object sender, GestureEventArgs e)
        {
            // PanBegan restarts from the point where the slop was passed, so the first update
            // moves only by the distance since then.
            if (e.evt == GestureEvent.PanBegan || e.evt == GestureEvent.Down)
                lastPan = e.point;
            else if (e.evt == GestureEvent.PanUpdated && plot.Width > 0)
            {
                // A drag to the right lowers offsetX so the lines follow the finger: with a plot
                // 200 wide and a span of 25, a 40-unit drag moves the window 5 chart units left.
                offsetX -= (float)(e.point.X - lastPan.X) / plot.Width * SpanX;
                // Screen Y grows downward, so a drag down raises offsetY and the lines again
                // follow the finger.
                offsetY += (float)(e.point.Y - lastPan.Y) / plot.Height * SpanY;
                lastPan = e.point;
                // At Zoom 1 the clamp pins both offsets to 0, so drags do nothing.
                ClampOffsets();
                InvalidateSurface();
            }
        }

        void ClampOffsets()
        {
            // The upper bound is range minus span: a range of 100 at Zoom 4 lets offsets run
            // 0..75.
            offsetX = Math.Max(0, Math.Min(MaxX - MinX - SpanX, offsetX));
            offsetY = Math.Max(0, Math.Min(MaxY - MinY - SpanY, offsetY));
        }

        protected override void Draw(SKCanvas canvas, float w, float h, SKPaint paint)
        {
            if (MaxX <= MinX || MaxY <= MinY)
                return;
            paint.TextSize = LabelsFontSize;
            // Margins are in font sizes: 4 left for Y labels, 1 top, 2 right, 2 bottom for X
            // labels; with 12 the plot runs from x 48 to w-24 and y 12 to h-24.
            plot = new SKRect(LabelsFontSize * 4, LabelsFontSize, w - LabelsFontSize * 2, h - LabelsFontSize * 2);
            if (plot.Width <= 0 || plot.Height <= 0)
                return;
            float x0 = MinX + offsetX, y0 = MinY + offsetY, sx = SpanX, sy = SpanY;
            // Example: x0 25, span 50, plot left 48 and width 200 map x 50 to 148.
            Func<double, float> px = x => plot.Left + (float)((x - x0) / sx) * plot.Width;
            Func<double, float> py = y => plot.Bottom - (float)((y - y0) / sy) * plot.Height;

            foreach (var x in LabelValuesX ?? new float[0])
            {
                if (x < x0 || x > x0 + sx)
                    continue;
                Stroke(paint, GridLineColor, GridLineWidth);
                canvas.DrawLine(px(x), plot.Top, px(x), plot.Bottom, paint);
                Fill(paint, LabelsColor);
                string text = XLabelFormatter?.Invoke(x) ?? x.ToString("0.##");
                // Centered on its grid line, with the baseline 1.5 font sizes below the plot.
                canvas.DrawText(text, px(x) - paint.MeasureText(text) / 2f, plot.Bottom + LabelsFontSize * 1.5f, paint);
            }
            foreach (var y in LabelValuesY ?? new float[0])
            {
                if (y < y0 || y > y0 + sy)
                    continue;
                Stroke(paint, GridLineColor, GridLineWidth);
                canvas.DrawLine(plot.Left, py(y), plot.Right, py(y), paint);
                Fill(paint, LabelsColor);
                string text = YLabelFormatter?.Invoke(y) ?? y.ToString("0.##");
                // Right-aligned half a font size left of the plot; a third of the font size lowers
                // it to about centered on the line.
                canvas.DrawText(text, plot.Left - paint.MeasureText(text) - LabelsFontSize / 2f, py(y) + LabelsFontSize / 3f, paint);
            }

            canvas.Save();
            // Clipping keeps zoomed lines out of the label margins; the saved state restores an
            // unclipped canvas for the axes.
            canvas.ClipRect(plot);
            foreach (var data in Datas ?? new List<ChartData>())
            {
                // Null, hidden and empty series are skipped; a single point gives a path with no
                // segment.
                if (data == null || !data.isVisible || data.points == null || data.points.Length == 0)
                    continue;
                var path = new SKPath();
                path.MoveTo(px(data.points[0].X), py(data.points[0].Y));
                for (int i = 1; i < data.points.Length; i++)
                    path.LineTo(px(data.points[i].X), py(data.points[i].Y));
                Stroke(paint, data.strokeColor, data.strokeWidth);
                canvas.DrawPath(path, paint);
            }
            canvas.Restore();

            // Axes come last, over the grid and series.
            Stroke(paint, AxisColor, AxisWidth);
            canvas.DrawLine(plot.Left, plot.Top, plot.Left, plot.Bottom, paint);
            canvas.DrawLine(plot.Left, plot.Bottom, plot.Right, plot.Bottom, paint);
        }
    }
}
