/*
 * Turns touches into a Value and draws it as a filled bar. The gesture handler sets Value from the
 * touch point on a tap inside, on each pan step and at the pan's end, rounded to a whole number
 * and clamped to Minimum..Maximum; Down, UpOutside and Cancelled change nothing. Draw reads Value
 * back, so each change by touch redraws the bar through the base class.
 */
using System;
using System.Windows.Input;
using SkiaSharp;
using Xamarin.Forms;

namespace LTest
{
    /// <summary>
    /// A bar filled from its start to Value between Minimum and Maximum. A tap or a drag sets Value
    /// to the whole step under the touch; a tap then executes TouchUpInsideCommand, the end of a
    /// drag DragCompletedCommand.
    /// </summary>
    public class FullSlider : LCanvasControl
    {
        /// <summary>
        /// Two-way, so values set by touches flow back to the bound source.
        /// </summary>
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(float), typeof(FullSlider), 0f, BindingMode.TwoWay);
        public float Value
        {
            get { return (float)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// With the defaults 0 and 1, rounding leaves only 0 or 1 as values a touch can set.
        /// </summary>
        public static readonly BindableProperty MinimumProperty = BindableProperty.Create(nameof(Minimum), typeof(float), typeof(FullSlider), 0f);
        public float Minimum
        {
            get { return (float)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public static readonly BindableProperty MaximumProperty = BindableProperty.Create(nameof(Maximum), typeof(float), typeof(FullSlider), 1f);
        public float Maximum
        {
            get { return (float)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(LSliderOrientation), typeof(FullSlider), LSliderOrientation.Vertical);
        public LSliderOrientation Orientation
        {
            get { return (LSliderOrientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        public static readonly BindableProperty SliderFullColorProperty = BindableProperty.Create(nameof(SliderFullColor), typeof(Color), typeof(FullSlider), Color.Black);
        public Color SliderFullColor
        {
            get { return (Color)GetValue(SliderFullColorProperty); }
            set { SetValue(SliderFullColorProperty, value); }
        }

        public static readonly BindableProperty SliderBorderColorProperty = BindableProperty.Create(nameof(SliderBorderColor), typeof(Color), typeof(FullSlider), Color.Black);
        public Color SliderBorderColor
        {
            get { return (Color)GetValue(SliderBorderColorProperty); }
            set { SetValue(SliderBorderColorProperty, value); }
        }

        public static readonly BindableProperty SliderBorderWidthProperty = BindableProperty.Create(nameof(SliderBorderWidth), typeof(float), typeof(FullSlider), 1f);
        public float SliderBorderWidth
        {
            get { return (float)GetValue(SliderBorderWidthProperty); }
            set { SetValue(SliderBorderWidthProperty, value); }
        }

        public static readonly BindableProperty TouchUpInsideCommandProperty = BindableProperty.Create(nameof(TouchUpInsideCommand), typeof(ICommand), typeof(FullSlider), null);
        public ICommand TouchUpInsideCommand
        {
            get { return (ICommand)GetValue(TouchUpInsideCommandProperty); }
            set { SetValue(TouchUpInsideCommandProperty, value); }
        }

        public static readonly BindableProperty DragCompletedCommandProperty = BindableProperty.Create(nameof(DragCompletedCommand), typeof(ICommand), typeof(FullSlider), null);
        public ICommand DragCompletedCommand
        {
            get { return (ICommand)GetValue(DragCompletedCommandProperty); }
            set { SetValue(DragCompletedCommandProperty, value); }
        }

        public FullSlider()
        {
            GestureDetected += (s, e) =>
            {
                // Before layout Width or Height is 0, which ValueAt would divide by.
                if (Width <= 0 || Height <= 0)
                    return;
                switch (e.evt)
                {
                    case GestureEvent.UpInside:
                        // Value is assigned before the command runs, so the command gets the new
                        // value as its parameter.
                        Value = ValueAt(e.point);
                        TouchUpInsideCommand?.Execute(Value);
                        break;
                    case GestureEvent.PanBegan:
                    case GestureEvent.PanUpdated:
                        Value = ValueAt(e.point);
                        break;
                    case GestureEvent.PanEnded:
                        // The lift point sets the final value before DragCompletedCommand receives
                        // it.
                        Value = ValueAt(e.point);
                        DragCompletedCommand?.Execute(Value);
                        break;
                }
            };
        }

        /// <summary>
        /// A vertical slider grows upwards, a horizontal one to the right. Example: Minimum 0,
        /// Maximum 7, a vertical slider 140 high touched at Y 40 gives 5.
        /// </summary>
        float ValueAt(Point p)
        {
            // Vertical is measured from the bottom, since Y grows downward.
            double frac = Orientation == LSliderOrientation.Vertical ? 1 - p.Y / Height : p.X / Width;
            // Clamping makes a drag past either end give Minimum or Maximum.
            frac = Math.Max(0, Math.Min(1, frac));
            // Math.Round rounds halves to even: Minimum 0, Maximum 10 and a horizontal slider 200
            // wide touched at X 50 give 2.5, which becomes 2.
            return (float)Math.Round(Minimum + frac * (Maximum - Minimum));
        }

        protected override void Draw(SKCanvas canvas, float w, float h, SKPaint paint)
        {
            float b = SliderBorderWidth;
            // Insetting by half the border width keeps the whole stroke inside the bounds.
            var frame = new SKRect(b / 2f, b / 2f, w - b / 2f, h - b / 2f);
            float range = Maximum - Minimum;
            // A range of zero or less draws no fill; a Value outside the range fills none or all.
            // Example: Minimum 0, Maximum 10, Value 3 and a vertical frame 100 high give a fill
            // reaching 30 above the bottom.
            float frac = range > 0 ? Math.Max(0, Math.Min(1, (Value - Minimum) / range)) : 0;
            var full = Orientation == LSliderOrientation.Vertical
                ? new SKRect(frame.Left, frame.Bottom - frame.Height * frac, frame.Right, frame.Bottom)
                : new SKRect(frame.Left, frame.Top, frame.Left + frame.Width * frac, frame.Bottom);
            Fill(paint, SliderFullColor);
            canvas.DrawRect(full, paint);
            // The border is stroked after the fill so it covers the fill's edges; width 0 draws no
            // border.
            if (b > 0)
            {
                Stroke(paint, SliderBorderColor, b);
                canvas.DrawRect(frame, paint);
            }
        }
    }
}
