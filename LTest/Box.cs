/*
 * Paints a bar LineHeight thick in LineColor along each side listed in BoxSide, over the
 * background the base class clears; a null BoxSide leaves only the background. Sides are painted
 * in list order with one paint, so bars of two adjacent sides overlap at their shared corner, and
 * a side listed twice is painted twice.
 */
using SkiaSharp;
using Xamarin.Forms;

namespace LTest
{
    /// <summary>
    /// A background with lines of LineHeight along the sides that BoxSide names.
    /// </summary>
    public class Box : LCanvasControl
    {
        public static readonly BindableProperty LineColorProperty = BindableProperty.Create(nameof(LineColor), typeof(Color), typeof(Box), Color.Black);
        public Color LineColor
        {
            get { return (Color)GetValue(LineColorProperty); }
            set { SetValue(LineColorProperty, value); }
        }

        public static readonly BindableProperty LineHeightProperty = BindableProperty.Create(nameof(LineHeight), typeof(float), typeof(Box), 1f);
        public float LineHeight
        {
            get { return (float)GetValue(LineHeightProperty); }
            set { SetValue(LineHeightProperty, value); }
        }

        public static readonly BindableProperty BoxSideProperty = BindableProperty.Create(nameof(BoxSide), typeof(BoxSide[]), typeof(Box), null);
        public BoxSide[] BoxSide
        {
            get { return (BoxSide[])GetValue(BoxSideProperty); }
            set { SetValue(BoxSideProperty, value); }
        }

        protected override void Draw(SKCanvas canvas, float w, float h, SKPaint paint)
        {
            if (BoxSide == null)
                return;
            Fill(paint, LineColor);
            float t = LineHeight;
            foreach (var side in BoxSide)
            {
                switch (side)
                {
                    case LTest.BoxSide.Top: canvas.DrawRect(0, 0, w, t, paint); break;
                    // DrawRect here takes x, y, width and height: with w 100, h 40 and t 2, the
                    // bottom bar starts at y 38 and the right bar at x 98, both 2 thick.
                    case LTest.BoxSide.Bottom: canvas.DrawRect(0, h - t, w, t, paint); break;
                    case LTest.BoxSide.Left: canvas.DrawRect(0, 0, t, h, paint); break;
                    case LTest.BoxSide.Right: canvas.DrawRect(w - t, 0, t, h, paint); break;
                }
            }
        }
    }
}
