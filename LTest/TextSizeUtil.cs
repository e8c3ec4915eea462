using SkiaSharp;
using Xamarin.Forms;

namespace LTest
{
    public static class TextSizeUtil
    {
        /// <summary>
        /// Bounds of a single line of text at the given font size, measured with SkiaSharp's
        /// default typeface.
        /// </summary>
        public static Rect GetTextBounds(string text, float fontSize)
        {
            using (var paint = new SKPaint { TextSize = fontSize, IsAntialias = true })
            {
                var bounds = new SKRect();
                float width = paint.MeasureText(text ?? "", ref bounds);
                return new Rect(bounds.Left, bounds.Top, width, paint.FontSpacing);
            }
        }
    }
}
