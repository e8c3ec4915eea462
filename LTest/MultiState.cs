/*
 * Draws one frame of a horizontal image strip on the canvas that LCanvasControl passes to Draw,
 * and turns the base control's gestures into TouchesHandler events tagged with RefId. Bitmap loads
 * the strip through DependencyService's IImageUtils and keeps it until ImageKey changes. FrameSize
 * divides the strip's width by States, and both OnMeasure and Draw start from it, falling back to
 * the base measure or drawing nothing while there is no bitmap. Draw then cuts the chosen frame
 * out of the strip and places it with FitRect by StretchMode.
 */
using System;
using SkiaSharp;
using Xamarin.Forms;

namespace LTest
{
    /// <summary>
    /// Shows frame CurrState of the image strip ImageKey, whose States frames stand side by side,
    /// and raises TouchesHandler with RefId for the touches it receives.
    /// </summary>
    public class MultiState : LCanvasControl
    {
        public static readonly BindableProperty ImageKeyProperty = BindableProperty.Create(nameof(ImageKey), typeof(string), typeof(MultiState), null);
        public string ImageKey
        {
            get { return (string)GetValue(ImageKeyProperty); }
            set { SetValue(ImageKeyProperty, value); }
        }

        /// <summary>
        /// Values below 1 act as 1 in FrameSize, and Draw then shows frame 0, so the whole bitmap
        /// is a single frame.
        /// </summary>
        public static readonly BindableProperty StatesProperty = BindableProperty.Create(nameof(States), typeof(int), typeof(MultiState), 1);
        public int States
        {
            get { return (int)GetValue(StatesProperty); }
            set { SetValue(StatesProperty, value); }
        }

        public static readonly BindableProperty CurrStateProperty = BindableProperty.Create(nameof(CurrState), typeof(int), typeof(MultiState), 0);
        public int CurrState
        {
            get { return (int)GetValue(CurrStateProperty); }
            set { SetValue(CurrStateProperty, value); }
        }

        public static readonly BindableProperty RefIdProperty = BindableProperty.Create(nameof(RefId), typeof(int), typeof(MultiState), 0);
        public int RefId
        {
            get { return (int)GetValue(RefIdProperty); }
            set { SetValue(RefIdProperty, value); }
        }

        public static readonly BindableProperty StretchModeProperty = BindableProperty.Create(nameof(StretchMode), typeof(StretchMode), typeof(MultiState), StretchMode.AspectFit);
        public StretchMode StretchMode
        {
            get { return (StretchMode)GetValue(StretchModeProperty); }
            set { SetValue(StretchModeProperty, value); }
        }

        public event EventHandler<MultiStateEventArgs> TouchesHandler;

        SKBitmap bitmap;
        string bitmapKey;

        public MultiState()
        {
            GestureDetected += MultiState_GestureDetected;
        }

        void MultiState_GestureDetected(object sender, GestureEventArgs e)
        {
            MultiStateEvent evt;
            switch (e.evt)
            {
                case GestureEvent.Down: evt = MultiStateEvent.Down; break;
                case GestureEvent.UpInside: evt = MultiStateEvent.UpInside; break;
                case GestureEvent.UpOutside: evt = MultiStateEvent.UpOutside; break;
                case GestureEvent.PanEnded:
                    // Down, UpInside and UpOutside pass straight through, and any other gesture
                    // raises nothing. A pan's end is tested against bounds that start at (0,0), so
                    // e.point is taken as view-local: in a 100 x 50 view, an end at (120, 10)
                    // gives UpOutside.
                    evt = new Rect(0, 0, Width, Height).Contains(e.point) ? MultiStateEvent.UpInside : MultiStateEvent.UpOutside;
                    break;
                default: return;
            }
            TouchesHandler?.Invoke(this, new MultiStateEventArgs { evt = evt, id = RefId });
        }

        /// <summary>The strip of ImageKey from the platform's images, or null.</summary>
        protected SKBitmap Bitmap
        {
            get
            {
                // Both fields start null, so nothing loads until ImageKey is set. A null result,
                // for example when no IImageUtils is registered, is kept and is not retried until
                // the key changes.
                if (bitmapKey != ImageKey)
                {
                    bitmapKey = ImageKey;
                    bitmap = ImageKey == null ? null : DependencyService.Get<IImageUtils>()?.GetSKBitmapFromResources(ImageKey);
                }
                return bitmap;
            }
        }

        /// <summary>
        /// This uses float division, so frames need not be whole pixels: a 300 x 100 strip with
        /// States 3 gives 100 x 100 frames.
        /// </summary>
        SKSize FrameSize => Bitmap == null ? SKSize.Empty : new SKSize(Bitmap.Width / (float)Math.Max(1, States), Bitmap.Height);

        /// <summary>
        /// Without a size of its own from the layout, the view asks for its frame's size, scaled to
        /// HeightRequest when that is set.
        /// </summary>
        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            var frame = FrameSize;
            if (frame.Width <= 0 || frame.Height <= 0)
                return base.OnMeasure(widthConstraint, heightConstraint);
            // The height is HeightRequest if set, else the frame's height capped by the
            // constraint. The width follows the aspect ratio, and if it is too wide both shrink
            // together: a 100 x 50 frame in 80 x 200 gives h 50 and w 100, then 80 x 40.
            double h = HeightRequest > 0 ? HeightRequest : Math.Min(frame.Height, heightConstraint);
            double w = h * frame.Width / frame.Height;
            if (w > widthConstraint)
            {
                h *= widthConstraint / w;
                w = widthConstraint;
            }
            return new SizeRequest(new Size(w, h));
        }

        protected override void Draw(SKCanvas canvas, float w, float h, SKPaint paint)
        {
            var frame = FrameSize;
            if (frame.Width <= 0 || frame.Height <= 0)
                return;
            // An out-of-range CurrState is clamped: with States 3, a value of 5 shows frame 2 and
            // -1 shows frame 0. Frame n starts n frame widths from the left.
            int state = Math.Max(0, Math.Min(CurrState, States - 1));
            var src = SKRect.Create(state * frame.Width, 0, frame.Width, frame.Height);
            canvas.DrawBitmap(Bitmap, src, FitRect(frame, w, h, StretchMode), paint);
        }

        /// <summary>
        /// Fill stretches the frame to the whole view. None keeps the frame's size, centred, with
        /// offsets going negative when it is larger than the view. All other modes scale evenly:
        /// AspectFill by the larger ratio, so the view is covered and the overhang cut, and the
        /// rest, AspectFit included, by the smaller. A 100 x 50 frame in 200 x 200 fits as 200 x
        /// 100 at (0, 50) and fills as 400 x 200 at (-100, 0).
        /// </summary>
        internal static SKRect FitRect(SKSize frame, float w, float h, StretchMode mode)
        {
            switch (mode)
            {
                case StretchMode.Fill:
                    return SKRect.Create(0, 0, w, h);
                case StretchMode.None:
                    return SKRect.Create((w - frame.Width) / 2f, (h - frame.Height) / 2f, frame.Width, frame.Height);
                default:
                    float scale = mode == StretchMode.AspectFill
                        ? Math.Max(w / frame.Width, h / frame.Height)
                        : Math.Min(w / frame.Width, h / frame.Height);
                    float fw = frame.Width * scale, fh = frame.Height * scale;
                    return SKRect.Create((w - fw) / 2f, (h - fh) / 2f, fw, fh);
            }
        }
    }
}
