/*
 * Draws a drop-down field inside the bounds shrunk by LinePadding: a black triangle against the
 * right edge, centered vertically, the text from the left edge, and an underline along the bottom
 * when StrokeWidth is positive. The triangle, text and line share one paint, so the text takes the
 * black fill set for the triangle.
 */
using SkiaSharp;
using Xamarin.Forms;

namespace LTest
{
    /// <summary>
    /// A text with a triangle at its right end and an underline, inset by LinePadding, that marks
    /// a drop-down field.
    /// </summary>
    public class DropDownLabel : LCanvasControl
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(DropDownLabel), null);
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public static readonly BindableProperty StrokeWidthProperty = BindableProperty.Create(nameof(StrokeWidth), typeof(float), typeof(DropDownLabel), 1f);
        public float StrokeWidth
        {
            get { return (float)GetValue(StrokeWidthProperty); }
            set { SetValue(StrokeWidthProperty, value); }
        }

        public static readonly BindableProperty LinePaddingProperty = BindableProperty.Create(nameof(LinePadding), typeof(Thickness), typeof(DropDownLabel), default(Thickness));
        public Thickness LinePadding
        {
            get { return (Thickness)GetValue(LinePaddingProperty); }
            set { SetValue(LinePaddingProperty, value); }
        }

        public static readonly BindableProperty TriangleTypeProperty = BindableProperty.Create(nameof(TriangleType), typeof(TriangleType), typeof(DropDownLabel), TriangleType.Down);
        public TriangleType TriangleType
        {
            get { return (TriangleType)GetValue(TriangleTypeProperty); }
            set { SetValue(TriangleTypeProperty, value); }
        }

        public static readonly BindableProperty TriangleHeightProperty = BindableProperty.Create(nameof(TriangleHeight), typeof(float), typeof(DropDownLabel), 10f);
        public float TriangleHeight
        {
            get { return (float)GetValue(TriangleHeightProperty); }
            set { SetValue(TriangleHeightProperty, value); }
        }

        protected override void Draw(SKCanvas canvas, float w, float h, SKPaint paint)
        {
            // Example: w 200, h 40 and a padding of 5 at top and bottom give an area from y 5 to
            // 35 with MidY 20.
            var area = new SKRect((float)LinePadding.Left, (float)LinePadding.Top, w - (float)LinePadding.Right, h - (float)LinePadding.Bottom);
            float th = TriangleHeight;
            // A lying triangle points down (width twice its height); a standing one points right.
            var tri = new SKPath();
            if (TriangleType == TriangleType.Down)
            {
                // With th 10 and a right edge at 200 the corners are (180, 15), (200, 15) and
                // (190, 25): 20 wide and 10 high.
                tri.MoveTo(area.Right - 2 * th, area.MidY - th / 2f);
                tri.LineTo(area.Right, area.MidY - th / 2f);
                tri.LineTo(area.Right - th, area.MidY + th / 2f);
            }
            else
            {
                // With th 10 and a right edge at 200 the corners are (190, 10), (200, 20) and
                // (190, 30): 10 wide and 20 high.
                tri.MoveTo(area.Right - th, area.MidY - th);
                tri.LineTo(area.Right, area.MidY);
                tri.LineTo(area.Right - th, area.MidY + th);
            }
            tri.Close();
            Fill(paint, Color.Black);
            canvas.DrawPath(tri, paint);

            if (!string.IsNullOrEmpty(Text))
            {
                // Text size is half the area height, 15 for an area 30 high; putting the baseline
                // a third of it below MidY sets the glyphs about centered.
                paint.TextSize = area.Height / 2f;
                canvas.DrawText(Text, area.Left, area.MidY + paint.TextSize / 3f, paint);
            }

            if (StrokeWidth > 0)
            {
                Stroke(paint, Color.Black, StrokeWidth);
                // Lifting the line by half its width puts its lower edge on the area bottom.
                canvas.DrawLine(area.Left, area.Bottom - StrokeWidth / 2f, area.Right, area.Bottom - StrokeWidth / 2f, paint);
            }
        }
    }
}
