/*
 * Draws a toggle and flips it on taps. Only a release inside the bounds toggles, and IsToggled is
 * set before Toggled runs, so the command's SwitchEventArgs carry the new state. The size request
 * is fixed, 60 by 30 for a switch and 30 by 30 for a check box, whatever the constraints. Draw
 * strokes a frame inset by half the stroke width, then places the knob or check mark in an inner
 * rectangle a further half stroke plus SwitchEmptySpace in; a disabled switch is drawn gray.
 */
using System.Windows.Input;
using SkiaSharp;
using Xamarin.Forms;

namespace LTest
{
    /// <summary>
    /// A toggle drawn as a switch (a track with a round knob) or a check box; a tap flips
    /// IsToggled and executes Toggled with SwitchEventArgs {RefId, IsToggled}.
    /// </summary>
    public class LSwitch : LCanvasControl
    {
        /// <summary>
        /// Two-way, so taps write the new state back to the bound source.
        /// </summary>
        public static readonly BindableProperty IsToggledProperty = BindableProperty.Create(nameof(IsToggled), typeof(bool), typeof(LSwitch), false, BindingMode.TwoWay);
        public bool IsToggled
        {
            get { return (bool)GetValue(IsToggledProperty); }
            set { SetValue(IsToggledProperty, value); }
        }

        public static readonly BindableProperty ToggledProperty = BindableProperty.Create(nameof(Toggled), typeof(ICommand), typeof(LSwitch), null);
        public ICommand Toggled
        {
            get { return (ICommand)GetValue(ToggledProperty); }
            set { SetValue(ToggledProperty, value); }
        }

        public static readonly BindableProperty SwitchColorProperty = BindableProperty.Create(nameof(SwitchColor), typeof(Color), typeof(LSwitch), Color.Black);
        public Color SwitchColor
        {
            get { return (Color)GetValue(SwitchColorProperty); }
            set { SetValue(SwitchColorProperty, value); }
        }

        public static readonly BindableProperty SwitchStrokeWidthProperty = BindableProperty.Create(nameof(SwitchStrokeWidth), typeof(float), typeof(LSwitch), 2f);
        public float SwitchStrokeWidth
        {
            get { return (float)GetValue(SwitchStrokeWidthProperty); }
            set { SetValue(SwitchStrokeWidthProperty, value); }
        }

        public static readonly BindableProperty SwitchEmptySpaceProperty = BindableProperty.Create(nameof(SwitchEmptySpace), typeof(float), typeof(LSwitch), 2f);
        public float SwitchEmptySpace
        {
            get { return (float)GetValue(SwitchEmptySpaceProperty); }
            set { SetValue(SwitchEmptySpaceProperty, value); }
        }

        public static readonly BindableProperty SwitchTypeProperty = BindableProperty.Create(nameof(SwitchType), typeof(LSwitchType), typeof(LSwitch), LSwitchType.Switch);
        public LSwitchType SwitchType
        {
            get { return (LSwitchType)GetValue(SwitchTypeProperty); }
            set { SetValue(SwitchTypeProperty, value); }
        }

        public static readonly BindableProperty CheckTypeProperty = BindableProperty.Create(nameof(CheckType), typeof(LCheckType), typeof(LSwitch), LCheckType.Fill);
        public LCheckType CheckType
        {
            get { return (LCheckType)GetValue(CheckTypeProperty); }
            set { SetValue(CheckTypeProperty, value); }
        }

        public int RefId { get; set; }

        public LSwitch()
        {
            GestureDetected += (s, e) =>
            {
                // Pans, releases outside and cancels leave the state alone.
                if (e.evt != GestureEvent.UpInside)
                    return;
                IsToggled = !IsToggled;
                Toggled?.Execute(new SwitchEventArgs { id = RefId, toggled = IsToggled });
            };
        }

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            return new SizeRequest(SwitchType == LSwitchType.Switch ? new Size(60, 30) : new Size(30, 30));
        }

        protected override void Draw(SKCanvas canvas, float w, float h, SKPaint paint)
        {
            float sw = SwitchStrokeWidth, gap = SwitchEmptySpace;
            var color = IsEnabled ? SwitchColor : Color.Gray;
            var frame = new SKRect(sw / 2f, sw / 2f, w - sw / 2f, h - sw / 2f);
            // Example: w 60, h 30, stroke 2 and gap 2 give a frame from 1 to 59 by 1 to 29 and an
            // inner rectangle from 4 to 56 by 4 to 26.
            var inner = new SKRect(frame.Left + sw / 2f + gap, frame.Top + sw / 2f + gap, frame.Right - sw / 2f - gap, frame.Bottom - sw / 2f - gap);
            Stroke(paint, color, sw);
            if (SwitchType == LSwitchType.Switch)
            {
                // A corner radius of half the height rounds the ends into half circles.
                canvas.DrawRoundRect(frame, frame.Height / 2f, frame.Height / 2f, paint);
                float r = inner.Height / 2f;
                // In the example r is 11, so the knob's center is at x 45 when on and 15 when off.
                float cx = IsToggled ? inner.Right - r : inner.Left + r;
                // When off, the knob is light gray whatever the switch color.
                Fill(paint, IsToggled ? color : Color.LightGray);
                canvas.DrawCircle(cx, inner.MidY, r, paint);
                return;
            }

            canvas.DrawRect(frame, paint);
            // An unchecked box is only its frame.
            if (!IsToggled)
                return;
            if (CheckType == LCheckType.Check)
            {
                Stroke(paint, color, sw);
                // The mark runs from the middle of the left edge down to the bottom center, then
                // up to the top right corner.
                canvas.DrawLine(inner.Left, inner.MidY, inner.MidX, inner.Bottom, paint);
                canvas.DrawLine(inner.MidX, inner.Bottom, inner.Right, inner.Top, paint);
            }
            else
            {
                Fill(paint, color);
                // Circle draws a disc as wide as the inner rectangle's shorter side; any other
                // value fills the inner rectangle.
                if (CheckType == LCheckType.Circle)
                    canvas.DrawCircle(inner.MidX, inner.MidY, System.Math.Min(inner.Width, inner.Height) / 2f, paint);
                else
                    canvas.DrawRect(inner, paint);
            }
        }
    }
}
