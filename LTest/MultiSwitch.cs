/*
 * Draws a horizontal row of NStates selectable shapes on a SkiaSharp canvas and lets a tap or pan
 * pick one of them. The constructor makes the canvas the view's only content and wires two
 * handlers: the gesture handler maps the touch X position to a slot index, stores it in State and
 * runs the StateChanged command, and the paint handler redraws every slot, styling the slot whose
 * index equals State with the Selected* colours, stroke and padding and all others with the
 * Unselected* ones. OnPropertyChanged joins the two paths by repainting when State or BackColor
 * changes, so a tap both updates the binding and triggers a redraw.
 */
using System;
using System.Windows.Input;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using SkiaSharp;
using SkiaSharp.Views.Forms;


namespace LTest
{
    public class MultiSwitch : GestureView
    {
        
        /// <summary>
        /// The only child of the view; its PaintSurface event does all drawing and its Width is
        /// used to hit-test gestures.
        /// </summary>
        SKCanvasView canvasView;
        public static readonly BindableProperty BackColorProperty = BindableProperty.Create(propertyName: nameof(BackColor), returnType: typeof(Xamarin.Forms.Color), declaringType: typeof(MultiSwitch), defaultValue: Xamarin.Forms.Color.Transparent);
        public Xamarin.Forms.Color BackColor
        {
            get { return (Xamarin.Forms.Color)GetValue(BackColorProperty); }
            set { SetValue(BackColorProperty, value); }
        }

        /// <summary>
        /// Number of slots; with the default 0 no slot is drawn and no gesture changes State.
        /// </summary>
        public static readonly BindableProperty NStatesProperty = BindableProperty.Create(propertyName: nameof(NStates), returnType: typeof(int), declaringType: typeof(MultiSwitch), defaultValue: 0);
        public int NStates
        {
            get { return (int)GetValue(NStatesProperty); }
            set { SetValue(NStatesProperty, value); }
        }

        /// <summary>
        /// Zero-based index of the highlighted slot; a value outside 0..NStates-1 leaves every slot
        /// drawn unselected.
        /// </summary>
        public static readonly BindableProperty StateProperty = BindableProperty.Create(propertyName: nameof(State), returnType: typeof(int), declaringType: typeof(MultiSwitch), defaultValue: 0);
        public int State
        {
            get { return (int)GetValue(StateProperty); }
            set { SetValue(StateProperty, value); }
        }

        /// <summary>
        /// Run with the new State as its parameter after a gesture selects a slot; left null,
        /// nothing is run.
        /// </summary>
        public static readonly BindableProperty StateChangedProperty = BindableProperty.Create(propertyName: nameof(StateChanged), returnType: typeof(ICommand), declaringType: typeof(MultiSwitch), defaultValue: null);
        public ICommand StateChanged
        {
            get { return (ICommand)GetValue(StateChangedProperty); }
            set { SetValue(StateChangedProperty, value); }
        }

        public static readonly BindableProperty UnselectedColorProperty = BindableProperty.Create(propertyName: nameof(UnselectedColor), returnType: typeof(Xamarin.Forms.Color), declaringType: typeof(MultiSwitch), defaultValue: Xamarin.Forms.Color.White);
        public Xamarin.Forms.Color UnselectedColor
        {
            get { return (Xamarin.Forms.Color)GetValue(UnselectedColorProperty); }
            set { SetValue(UnselectedColorProperty, value); }
        }

        public static readonly BindableProperty SelectedColorProperty = BindableProperty.Create(propertyName: nameof(SelectedColor), returnType: typeof(Xamarin.Forms.Color), declaringType: typeof(MultiSwitch), defaultValue: Xamarin.Forms.Color.Black);
        public Xamarin.Forms.Color SelectedColor
        {
            get { return (Xamarin.Forms.Color)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        public static readonly BindableProperty UnselectedBorderColorProperty = BindableProperty.Create(propertyName: nameof(UnselectedBorderColor), returnType: typeof(Xamarin.Forms.Color), declaringType: typeof(MultiSwitch), defaultValue: Xamarin.Forms.Color.Black);
        public Xamarin.Forms.Color UnselectedBorderColor
        {
            get { return (Xamarin.Forms.Color)GetValue(UnselectedBorderColorProperty); }
            set { SetValue(UnselectedBorderColorProperty, value); }
        }

        public static readonly BindableProperty SelectedBorderColorProperty = BindableProperty.Create(propertyName: nameof(SelectedBorderColor), returnType: typeof(Xamarin.Forms.Color), declaringType: typeof(MultiSwitch), defaultValue: Xamarin.Forms.Color.Black);
        public Xamarin.Forms.Color SelectedBorderColor
        {
            get { return (Xamarin.Forms.Color)GetValue(SelectedBorderColorProperty); }
            set { SetValue(SelectedBorderColorProperty, value); }
        }

        public static readonly BindableProperty UnselectedBorderStrokeProperty = BindableProperty.Create(propertyName: nameof(UnselectedBorderStroke), returnType: typeof(float), declaringType: typeof(MultiSwitch), defaultValue: 2f);
        public float UnselectedBorderStroke
        {
            get { return (float)GetValue(UnselectedBorderStrokeProperty); }
            set { SetValue(UnselectedBorderStrokeProperty, value); }
        }

        public static readonly BindableProperty SelectedBorderStrokeProperty = BindableProperty.Create(propertyName: nameof(SelectedBorderStroke), returnType: typeof(float), declaringType: typeof(MultiSwitch), defaultValue: 5f);
        public float SelectedBorderStroke
        {
            get { return (float)GetValue(SelectedBorderStrokeProperty); }
            set { SetValue(SelectedBorderStrokeProperty, value); }
        }

        public static readonly BindableProperty UnselectedPaddingProperty = BindableProperty.Create(propertyName: nameof(UnselectedPadding), returnType: typeof(float), declaringType: typeof(MultiSwitch), defaultValue: 8f);
        public float UnselectedPadding
        {
            get { return (float)GetValue(UnselectedPaddingProperty); }
            set { SetValue(UnselectedPaddingProperty, value); }
        }
        public static readonly BindableProperty SelectedPaddingProperty = BindableProperty.Create(propertyName: nameof(SelectedPadding), returnType: typeof(float), declaringType: typeof(MultiSwitch), defaultValue: 2f);
        public float SelectedPadding
        {
            get { return (float)GetValue(SelectedPaddingProperty); }
            set { SetValue(SelectedPaddingProperty, value); }
        }

        /// <summary>
        /// Shape name, compared case-insensitively against circle, rect, roundedrect, square and
        /// roundedsquare; any other non-null text draws only the background, and null skips slot
        /// drawing.
        /// </summary>
        public string SwitchType { set; get; }

        /// <summary>
        /// Corner radius used only by the roundedrect and roundedsquare shapes.
        /// </summary>
        public float RectCornerRadius { set; get; } = 0f;

        public MultiSwitch() :base()
        {
            canvasView = new SKCanvasView();
            canvasView.PaintSurface += OnCanvasViewPaintSurface;


            Content = canvasView;

            this.GestureDetected += MultiSwitch_GestureDetected;

            SwitchType = "circle";
        }

        void MultiSwitch_GestureDetected(object sender, GestureEventArgs e)
        {
            // Only a release inside the view or the end of a pan picks a slot, so moving the
            // finger does not change State until it lifts.
            if (e.evt == GestureEvent.UpInside || e.evt == GestureEvent.PanEnded)
            {
                // Each slot covers an equal share of the width; with width 300 and NStates 3,
                // slots span 0-100, 100-200 and 200-300, and X 150 selects index 1.
                var width = (canvasView.Width / NStates);

                for (var i = 0; i < this.NStates; i++)
                {
                    // A point exactly on a shared edge, such as X 100, matches the lower index
                    // first and the break stops the search there; a point outside the view matches
                    // no slot and State is kept.
                    if (e.point.X >= i * width && e.point.X <= (i + 1) * width)
                    {
                        this.State = i;

                        // State is set before the command runs, so the command receives the value
                        // just stored.
                        if (null != this.StateChanged)
                        {
                            this.StateChanged.Execute(this.State);
                        }

                        break;
                    }
                }


            }
        }
        
        void OnCanvasViewPaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            
            SKImageInfo info = e.Info;
            SKSurface surface = e.Surface;
            SKCanvas canvas = surface.Canvas;

            // The whole surface is cleared to BackColor on every paint, so slots from an earlier
            // paint never remain.
            canvas.Clear(this.BackColor.ToSKColor());

            // One paint object is reused for every slot and shape; each branch sets Color and
            // Style before each draw, and StrokeWidth before the outline.
            using (SKPaint paint = new SKPaint())
            {
                

                paint.IsAntialias = true;

                

                canvas.Save();

                if (null != this.SwitchType)
                {
                    // Slot width in surface pixels, taken from the paint info rather than the view
                    // width, so slot i spans the same fraction of the width as in the gesture
                    // handler.
                    var width = (float)info.Width / NStates;

                    for (var i = 0; i < NStates; i++)
                    {
                        var color = (i == this.State) ? this.SelectedColor.ToSKColor() : this.UnselectedColor.ToSKColor();
                        var stroke_color = (i == this.State) ? this.SelectedBorderColor.ToSKColor() : this.UnselectedBorderColor.ToSKColor();
                        var stroke = (i == this.State) ? this.SelectedBorderStroke : this.UnselectedBorderStroke;
                        // Padding insets the slot on all four sides; with slot width 100, height
                        // 60 and padding 8 the box runs 84 wide and 44 high.
                        var padding = (i == this.State) ? this.SelectedPadding : this.UnselectedPadding;

                        // Box for slot i: its horizontal share shrunk by padding on the left and
                        // right, and the full surface height shrunk by padding on the top and
                        // bottom.
                        SKRect rect = new SKRect(i * width + padding, padding, (i + 1) * width - padding, info.Height - padding);

                        if (this.SwitchType.ToLower().CompareTo("circle") == 0)
                        {
                            paint.Color = color;
                            paint.Style = SKPaintStyle.Fill;
                            // Filled disc centred in the box with radius half its shorter side;
                            // for the 84 by 44 box that is 22.
                            canvas.DrawCircle(rect.MidX, rect.MidY, Math.Min(rect.Width, rect.Height) / 2f, paint);

                            paint.Color = stroke_color;
                            paint.StrokeWidth = stroke;
                            paint.Style = SKPaintStyle.Stroke;
                            // The outline is drawn centred on its path, so shrinking the radius by
                            // half the stroke keeps the outer edge of the ring on the disc edge;
                            // with stroke 2 the ring radius is 21.
                            canvas.DrawCircle(rect.MidX, rect.MidY, Math.Min(rect.Width, rect.Height) / 2f - stroke / 2f, paint);
                        }
                        else if (this.SwitchType.ToLower().CompareTo("rect") == 0)
                        {
                            paint.Color = color;
                            paint.Style = SKPaintStyle.Fill;
                            // The box is inset by half the stroke so that the centred outline ends
                            // on the padded box edge; the fill uses the same inset box so it sits
                            // under the outline.
                            var rect_stroked = new SKRect(rect.Left + stroke/2f, rect.Top + stroke / 2f, rect.Right - stroke / 2f, rect.Bottom - stroke / 2f);
                            canvas.DrawRect(rect_stroked, paint);

                            paint.Color = stroke_color;
                            paint.StrokeWidth = stroke;
                            paint.Style = SKPaintStyle.Stroke;
                            canvas.DrawRect(rect_stroked, paint);
                        }else if (this.SwitchType.ToLower().CompareTo("roundedrect") == 0)
                        {
                            paint.Color = color;
                            paint.Style = SKPaintStyle.Fill;
                            var rect_stroked = new SKRect(rect.Left + stroke / 2f, rect.Top + stroke / 2f, rect.Right - stroke / 2f, rect.Bottom - stroke / 2f);
                            canvas.DrawRoundRect(rect_stroked, RectCornerRadius, RectCornerRadius, paint);

                            paint.Color = stroke_color;
                            paint.StrokeWidth = stroke;
                            paint.Style = SKPaintStyle.Stroke;
                            canvas.DrawRoundRect(rect_stroked, RectCornerRadius, RectCornerRadius, paint);
                        }
                else
                if (this.SwitchType.ToLower().CompareTo("square") == 0)
                        {
                            paint.Color = color;
                            paint.Style = SKPaintStyle.Fill;

                            // The square side is the smaller of the full slot width and the
                            // surface height, ignoring padding, so the square is centred in the
                            // slot but is not shrunk by padding; with width 100 and height 60 the
                            // side is 60 before the stroke inset.
                            var size = Math.Min(width, info.Height);
                            var rect_stroked = new SKRect(rect.MidX - size / 2f + stroke/ 2f, rect.MidY - size / 2f + stroke / 2f, rect.MidX + size / 2f - stroke / 2f, rect.MidY + size / 2f - stroke / 2f);
                            canvas.DrawRect(rect_stroked, paint);

                            paint.Color = stroke_color;
                            paint.StrokeWidth = stroke;
                            paint.Style = SKPaintStyle.Stroke;
                            canvas.DrawRect(rect_stroked, paint);
                        }
                        else
                            if (this.SwitchType.ToLower().CompareTo("roundedsquare") == 0)
                        {
                            paint.Color = color;
                            paint.Style = SKPaintStyle.Fill;

                            // Same centred square as the square shape, drawn with RectCornerRadius
                            // corners.
                            var size = Math.Min(width, info.Height);
                            var rect_stroked = new SKRect(rect.MidX - size / 2f + stroke / 2f, rect.MidY - size / 2f + stroke / 2f, rect.MidX + size / 2f - stroke / 2f, rect.MidY + size / 2f - stroke / 2f);
                            canvas.DrawRoundRect(rect_stroked, RectCornerRadius, RectCornerRadius, paint);

                            paint.Color = stroke_color;
                            paint.StrokeWidth = stroke;
                            paint.Style = SKPaintStyle.Stroke;
                            canvas.DrawRoundRect(rect_stroked, RectCornerRadius, RectCornerRadius, paint);
                        }
                    }

                    
                }
               
                // Restores the canvas state saved before the slot loop.
                canvas.Restore();
            }
        }

        /// <summary>
        /// Asks the canvas to repaint; the null check covers calls that arrive before the
        /// constructor has created the canvas.
        /// </summary>
        void InvalidateSurface()
        {
            if (null != canvasView)
                canvasView.InvalidateSurface();
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // Only BackColor and State schedule a repaint here; changing NStates, the colours,
            // strokes, paddings, SwitchType or RectCornerRadius does not redraw by itself.
            if (propertyName.CompareTo(BackColorProperty.PropertyName) == 0)
            {
                InvalidateSurface();
            }else if (propertyName.CompareTo(StateProperty.PropertyName) == 0)
            {
                InvalidateSurface();
            }
            
        }


    }
}
