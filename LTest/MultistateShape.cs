/*
 * Draws a MultiState as a round level gauge: an EmptyColor disc, then a FillColor band rising from
 * its bottom in proportion to CurrState out of States. The base class's strip frame goes on top,
 * and last a SelectedColor ring when IsSelected. It always asks for a square of at most 40 units.
 */
using System;
using SkiaSharp;
using Xamarin.Forms;

namespace LTest
{
    /// <summary>
    /// A MultiState drawn as a circle filled from the bottom to CurrState of States levels, with
    /// the frame of ImageKey on top and a border in SelectedColor when IsSelected.
    /// </summary>
    public class MultistateShape : MultiState
    {
        public static readonly BindableProperty IsSelectedProperty = BindableProperty.Create(nameof(IsSelected), typeof(bool), typeof(MultistateShape), false);
        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        public static readonly BindableProperty EmptyColorProperty = BindableProperty.Create(nameof(EmptyColor), typeof(Color), typeof(MultistateShape), Color.LightGray);
        public Color EmptyColor
        {
            get { return (Color)GetValue(EmptyColorProperty); }
            set { SetValue(EmptyColorProperty, value); }
        }

        public static readonly BindableProperty FillColorProperty = BindableProperty.Create(nameof(FillColor), typeof(Color), typeof(MultistateShape), Color.Black);
        public Color FillColor
        {
            get { return (Color)GetValue(FillColorProperty); }
            set { SetValue(FillColorProperty, value); }
        }

        public static readonly BindableProperty SelectedColorProperty = BindableProperty.Create(nameof(SelectedColor), typeof(Color), typeof(MultistateShape), Color.Red);
        public Color SelectedColor
        {
            get { return (Color)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            // The side is the smallest of 40 and both constraints, so constraints of 100 x 30 give
            // 30 x 30; HeightRequest and the image are not read here.
            double d = Math.Min(40, Math.Min(widthConstraint, heightConstraint));
            return new SizeRequest(new Size(d, d));
        }

        protected override void Draw(SKCanvas canvas, float w, float h, SKPaint paint)
        {
            float border = 2f;
            // The radius leaves the 2-unit border free, so the ring's centred stroke stays inside
            // the view: a 40 x 40 view gives r 18.
            float r = Math.Min(w, h) / 2f - border;
            var center = new SKPoint(w / 2f, h / 2f);
            var circle = new SKPath();
            circle.AddCircle(center.X, center.Y, r);

            Fill(paint, EmptyColor);
            canvas.DrawPath(circle, paint);

            // The level is clamped to 0..1: CurrState 1 of States 4 gives 0.25, CurrState equal to
            // States a full disc, and States 0 an empty one.
            float level = States > 0 ? Math.Max(0, Math.Min(1f, CurrState / (float)States)) : 0;
            // Restore undoes the clip, so the frame and ring drawn next are not cut to the circle.
            canvas.Save();
            canvas.ClipPath(circle, SKClipOperation.Intersect, true);
            Fill(paint, FillColor);
            // The band's top is the circle's bottom less 2r times level. With r 18, centre 20 and
            // level 0.25, it spans y 29 to 38 across the full width, and the clip trims it to the
            // disc.
            canvas.DrawRect(0, center.Y + r - 2 * r * level, w, 2 * r * level, paint);
            canvas.Restore();

            // The base Draw draws nothing without a bitmap, so the gauge still shows when ImageKey
            // is unset.
            base.Draw(canvas, w, h, paint);

            if (IsSelected)
            {
                Stroke(paint, SelectedColor, border);
                canvas.DrawPath(circle, paint);
            }
        }
    }
}
