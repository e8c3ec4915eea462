/*
 * Paints a rounded rectangle filled with BackColor and outlined in BorderColor, inset by half the
 * border width. CornerMode picks the radius: CornerValue uses CornerRadius on all four corners,
 * and any other mode uses half the inset height. CircleLeft and CircleRight keep that rounding on
 * one side only and square the other two corners.
 */
using SkiaSharp;
using Xamarin.Forms;

namespace LTest
{
    /// <summary>
    /// A filled rectangle with rounded corners and a border, drawn inside the view's bounds.
    /// </summary>
    public class RoundedRect : LCanvasControl
    {
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(RoundedRect), Color.Black);
        public Color BorderColor
        {
            get { return (Color)GetValue(BorderColorProperty); }
            set { SetValue(BorderColorProperty, value); }
        }

        public static readonly BindableProperty BorderWidthProperty = BindableProperty.Create(nameof(BorderWidth), typeof(float), typeof(RoundedRect), 1f);
        public float BorderWidth
        {
            get { return (float)GetValue(BorderWidthProperty); }
            set { SetValue(BorderWidthProperty, value); }
        }

        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(float), typeof(RoundedRect), 10f);
        public float CornerRadius
        {
            get { return (float)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        public static readonly BindableProperty CornerModeProperty = BindableProperty.Create(nameof(CornerMode), typeof(RoundedRectCornerMode), typeof(RoundedRect), RoundedRectCornerMode.CornerValue);
        public RoundedRectCornerMode CornerMode
        {
            get { return (RoundedRectCornerMode)GetValue(CornerModeProperty); }
            set { SetValue(CornerModeProperty, value); }
        }

        /// <summary>
        /// The view's own background is the rectangle's fill, so the corners outside it stay clear.
        /// </summary>
        protected override void Draw(SKCanvas canvas, float w, float h, SKPaint paint)
        {
            canvas.Clear(SKColors.Transparent);
            float half = BorderWidth / 2f;
            // The stroke is centred on the path, so insetting by half its width keeps it inside
            // the view: BorderWidth 4 in a 100 x 40 view gives the rectangle (2, 2, 98, 38).
            var rect = new SKRect(half, half, w - half, h - half);
            // Half the height turns the short sides into semicircles: an inset height of 36 gives
            // radius 18.
            float r = CornerMode == RoundedRectCornerMode.CornerValue ? CornerRadius : rect.Height / 2f;
            var rrect = new SKRoundRect(rect, r);
            if (CornerMode == RoundedRectCornerMode.CircleLeft || CornerMode == RoundedRectCornerMode.CircleRight)
            {
                var round = new SKPoint(r, r);
                // SetRectRadii takes corners in SkiaSharp's order upper-left, upper-right,
                // lower-right, lower-left. So CircleLeft rounds the two left corners and
                // CircleRight the two right ones, while SKPoint.Empty leaves a corner square.
                var corners = CornerMode == RoundedRectCornerMode.CircleLeft
                    ? new[] { round, SKPoint.Empty, SKPoint.Empty, round }
                    : new[] { SKPoint.Empty, round, round, SKPoint.Empty };
                rrect.SetRectRadii(rect, corners);
            }

            Fill(paint, BackColor);
            canvas.DrawRoundRect(rrect, paint);
            // A border width of 0 skips the outline and leaves only the fill.
            if (BorderWidth > 0)
            {
                Stroke(paint, BorderColor, BorderWidth);
                canvas.DrawRoundRect(rrect, paint);
            }
        }
    }
}
