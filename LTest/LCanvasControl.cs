using System.Runtime.CompilerServices;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace LTest
{
    /// <summary>
    /// Base of the LTest controls drawn on a SkiaSharp canvas, in the way of MultiSwitch: the
    /// canvas is the content, and any property change redraws it.
    /// </summary>
    public abstract class LCanvasControl : GestureView
    {
        protected readonly SKCanvasView canvasView;

        public static readonly BindableProperty BackColorProperty = BindableProperty.Create(nameof(BackColor), typeof(Color), typeof(LCanvasControl), Color.Transparent);
        public Color BackColor
        {
            get { return (Color)GetValue(BackColorProperty); }
            set { SetValue(BackColorProperty, value); }
        }

        protected LCanvasControl()
        {
            canvasView = new SKCanvasView();
            canvasView.PaintSurface += (s, e) =>
            {
                e.Surface.Canvas.Clear(BackColor.ToSKColor());
                // Drawing is in view units: the canvas is scaled when it has more pixels.
                float scale = Width > 0 ? (float)(e.Info.Width / Width) : 1f;
                e.Surface.Canvas.Save();
                e.Surface.Canvas.Scale(scale);
                using (var paint = new SKPaint { IsAntialias = true })
                    Draw(e.Surface.Canvas, (float)(e.Info.Width / scale), (float)(e.Info.Height / scale), paint);
                e.Surface.Canvas.Restore();
            };
            Content = canvasView;
        }

        /// <summary>Draws the control on a canvas of w x h view units.</summary>
        protected abstract void Draw(SKCanvas canvas, float w, float h, SKPaint paint);

        protected void InvalidateSurface()
        {
            canvasView?.InvalidateSurface();
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            InvalidateSurface();
        }

        protected static void Fill(SKPaint paint, Color color)
        {
            paint.Style = SKPaintStyle.Fill;
            paint.Color = color.ToSKColor();
        }

        protected static void Stroke(SKPaint paint, Color color, float width)
        {
            paint.Style = SKPaintStyle.Stroke;
            paint.Color = color.ToSKColor();
            paint.StrokeWidth = width;
        }
    }
}
