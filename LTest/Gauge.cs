/*
 * Draws a ring with an arc for Value and turns GestureView touches into GaugeEvents for
 * TouchesHandler. An int counter is raised on every touch down, pan step and touch end. A
 * long-press timer started at down keeps the count it saw and fires only if nothing has changed it
 * since, so any pan or release before LongPressTime ms cancels the long press.
 */
using System;
using SkiaSharp;
using Xamarin.Forms;

namespace LTest
{
    /// <summary>
    /// A round gauge whose arc shows Value in percent. Touches raise TouchesHandler with RefId:
    /// GAUGE_PRESS on touch down, GAUGE_LONGPRESS when the touch is held LongPressTime ms (0: never),
    /// GAUGE_DRAG when it moves and GAUGE_RELEASE when it ends.
    /// </summary>
    public class Gauge : LCanvasControl
    {
        /// <summary>
        /// In percent; Draw clamps it to 0..100.
        /// </summary>
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(float), typeof(Gauge), 0f);
        public float Value
        {
            get { return (float)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public static readonly BindableProperty GaugeColorProperty = BindableProperty.Create(nameof(GaugeColor), typeof(Color), typeof(Gauge), Color.Black);
        public Color GaugeColor
        {
            get { return (Color)GetValue(GaugeColorProperty); }
            set { SetValue(GaugeColorProperty, value); }
        }

        public static readonly BindableProperty LineWidthProperty = BindableProperty.Create(nameof(LineWidth), typeof(float), typeof(Gauge), 10f);
        public float LineWidth
        {
            get { return (float)GetValue(LineWidthProperty); }
            set { SetValue(LineWidthProperty, value); }
        }

        public static readonly BindableProperty GaugeTypeProperty = BindableProperty.Create(nameof(GaugeType), typeof(GaugeType), typeof(Gauge), GaugeType.EmptyExternalLine);
        public GaugeType GaugeType
        {
            get { return (GaugeType)GetValue(GaugeTypeProperty); }
            set { SetValue(GaugeTypeProperty, value); }
        }

        public int RefId { get; set; }

        /// <summary>
        /// Milliseconds; zero or less starts no timer.
        /// </summary>
        public int LongPressTime { get; set; } = 1000;

        public event EventHandler<GaugeEventArgs> TouchesHandler;

        int touch;

        public Gauge()
        {
            GestureDetected += Gauge_GestureDetected;
        }

        void Gauge_GestureDetected(object sender, GestureEventArgs e)
        {
            switch (e.evt)
            {
                case GestureEvent.Down:
                    // Example: a down makes touch 5; a release at 300 ms makes it 6, so the timer
                    // at 1000 ms sees 6, not 5, and stays silent.
                    int current = ++touch;
                    Raise(GaugeEvent.GAUGE_PRESS);
                    if (LongPressTime > 0)
                        Device.StartTimer(TimeSpan.FromMilliseconds(LongPressTime), () =>
                        {
                            if (touch == current)
                                Raise(GaugeEvent.GAUGE_LONGPRESS);
                            // False stops the timer after this one run.
                            return false;
                        });
                    break;
                case GestureEvent.PanBegan:
                case GestureEvent.PanUpdated:
                    touch++;
                    Raise(GaugeEvent.GAUGE_DRAG);
                    break;
                case GestureEvent.UpInside:
                case GestureEvent.UpOutside:
                case GestureEvent.PanEnded:
                case GestureEvent.Cancelled:
                    touch++;
                    Raise(GaugeEvent.GAUGE_RELEASE);
                    break;
            }
        }

        void Raise(GaugeEvent evt)
        {
            TouchesHandler?.Invoke(this, new GaugeEventArgs { id = RefId, evt = evt });
        }

        protected override void Draw(SKCanvas canvas, float w, float h, SKPaint paint)
        {
            float lw = LineWidth;
            // The radius keeps the stroke inside the shorter side: w 100, h 80 and lw 10 give r
            // 35, so the arc's outer edge lies at 40.
            float r = Math.Min(w, h) / 2f - lw / 2f;
            var arc = new SKRect(w / 2f - r, h / 2f - r, w / 2f + r, h / 2f + r);
            // The empty line runs along the outer edge of the arc or through its middle.
            float er = GaugeType == GaugeType.EmptyExternalLine ? r + lw / 2f - 1f : r;
            // With EmptyExternalLine, r 35 and lw 10, er is 39, so the 2-wide gray line ends at
            // the arc's outer edge, 40.
            Stroke(paint, Color.LightGray, 2f);
            canvas.DrawOval(new SKRect(w / 2f - er, h / 2f - er, w / 2f + er, h / 2f + er), paint);

            // Value 25 gives 90 degrees; 150 is clamped to a full circle.
            float sweep = 360f * Math.Max(0, Math.Min(100, Value)) / 100f;
            Stroke(paint, GaugeColor, lw);
            paint.StrokeCap = SKStrokeCap.Round;
            // A start of -90 puts the arc's start at the top; a positive sweep runs clockwise, as
            // Y grows downward.
            canvas.DrawArc(arc, -90f, sweep, false, paint);
        }
    }
}
