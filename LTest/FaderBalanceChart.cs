/*
 * A touch control that draws a crosshair and a dot on an SKCanvasView, with the vertical line
 * placed by Fader and the horizontal line placed by Balance. FaderPoints map the horizontal axis
 * and BalancePoints map the vertical axis between integer values and fractions of the canvas.
 * Gestures from the GestureView base are scaled into canvas pixels, clamped, and matched against
 * each point's range, and any new value is reported through FaderUpdatedCommand or
 * BalanceUpdatedCommand. This class never assigns Fader or Balance itself, so the dot can only
 * move to a new step once something outside sets those values. While a pan is in progress the
 * crosshair follows the finger, and when the pan ends or is cancelled it snaps back to the perc of
 * the current values.
 */
using System;
using System.Runtime.CompilerServices;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

using System.Windows.Input;




namespace LTest
{
    public class FaderBalanceChart : GestureView
    {
		

		public int RefId { get; set; } = -1;
		#region Public Properties

		/// <summary>
		/// The 4.0 default is replaced by 5 in SetupDefault, and every change rebuilds the paint
		/// through OnPropertyChanged.
		/// </summary>
		public static readonly BindableProperty LineWidthProperty = BindableProperty.Create("LineWidth", typeof(float), typeof(FaderBalanceChart), 4.0f);

        public float LineWidth
        {
            get { return (float)GetValue(LineWidthProperty); }
            set { SetValue(LineWidthProperty, value); }
        }

        public static readonly BindableProperty LineColorProperty = BindableProperty.Create("LineColor", typeof(Color), typeof(FaderBalanceChart), Color.Black);

        public Color LineColor
        {
            get { return (Color)GetValue(LineColorProperty); }
            set { SetValue(LineColorProperty, value); }
        }

        /// <summary>
        /// The dot radius is in canvas pixels and is read only at paint time, because
        /// OnPropertyChanged does not redraw when it changes.
        /// </summary>
        public static readonly BindableProperty PointRadiusProperty = BindableProperty.Create("PointRadius", typeof(float), typeof(FaderBalanceChart), 10.0f);

        public float PointRadius
        {
            get { return (float)GetValue(PointRadiusProperty); }
            set { SetValue(PointRadiusProperty, value); }
        }

        /// <summary>
        /// For the horizontal axis, perc times the canvas width gives the x where the Fader value
        /// is drawn, and range times the width gives the band of touches that selects val. Painting
        /// stops while this is null.
        /// </summary>
        public static readonly BindableProperty FaderPointsProperty = BindableProperty.Create("FaderPoints", typeof(FBChartPoint[]), typeof(FaderBalanceChart));

        public FBChartPoint[] FaderPoints
        {
            get { return (FBChartPoint[])GetValue(FaderPointsProperty); }
            set { SetValue(FaderPointsProperty, value); }
        }

        /// <summary>
        /// Works like FaderPoints, but on the vertical axis and measured against the canvas height.
        /// </summary>
        public static readonly BindableProperty BalancePointsProperty = BindableProperty.Create("BalancePoints", typeof(FBChartPoint[]), typeof(FaderBalanceChart));

        public FBChartPoint[] BalancePoints
        {
            get { return (FBChartPoint[])GetValue(BalancePointsProperty); }
            set { SetValue(BalancePointsProperty, value); }
        }


        /// <summary>
        /// Matched against FaderPoints[i].val at paint time. If no point carries this value, the x
        /// position stays -1 and nothing is drawn.
        /// </summary>
        public static readonly BindableProperty FaderProperty = BindableProperty.Create("Fader", typeof(int), typeof(FaderBalanceChart), 0);
        public int Fader
        {
            get { return (int)GetValue(FaderProperty); }
            set { SetValue(FaderProperty, value); }
        }

        public static readonly BindableProperty BalanceProperty = BindableProperty.Create("Balance", typeof(int), typeof(FaderBalanceChart), 0);
       
        public int Balance
        {
            get { return (int)GetValue(BalanceProperty); }
            set { SetValue(BalanceProperty, value); }
        }

        /// <summary>
        /// Executed with the new integer val only when a touch lands in a band whose val differs
        /// from the current Balance.
        /// </summary>
        public static readonly BindableProperty BalanceUpdatedCommandProperty = BindableProperty.Create("BalanceUpdatedCommand", typeof(ICommand), typeof(FaderBalanceChart), null);

        public ICommand BalanceUpdatedCommand
        {
            get { return (ICommand)GetValue(BalanceUpdatedCommandProperty); }
            set { SetValue(BalanceUpdatedCommandProperty, value); }
        }


        public static readonly BindableProperty FaderUpdatedCommandProperty = BindableProperty.Create("FaderUpdatedCommand", typeof(ICommand), typeof(FaderBalanceChart), null);

        public ICommand FaderUpdatedCommand
        {
            get { return (ICommand)GetValue(FaderUpdatedCommandProperty); }
            set { SetValue(FaderUpdatedCommandProperty, value); }
        }


        public static readonly BindableProperty OrientationProperty = BindableProperty.Create("Orientation", typeof(FaderBalanceOrientation), typeof(FaderBalanceChart), FaderBalanceOrientation.Horizontal);

        public FaderBalanceOrientation Orientation
        {
            get { return (FaderBalanceOrientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

       

        #endregion

        #region Local Variables

        /// <summary>
        /// CanvasSize is in pixels, which can differ from this view's Width and Height units, so
        /// touches are rescaled before use.
        /// </summary>
        SKCanvasView canvasView;

        SKPaint paint;


        /// <summary>
        /// The last touch in canvas pixels, clamped to the canvas bounds, and drawn directly while
        /// drawLimitedValue is false.
        /// </summary>
        float mLastTouchX;
        float mLastTouchY;


        /// <summary>
        /// When true, the crosshair is positioned from Fader and Balance through perc. When false,
        /// it uses the raw touch position.
        /// </summary>
        bool drawLimitedValue;

        #endregion

        #region Contructors

        public FaderBalanceChart()
        {
            Grid g = new Grid();
            g.BackgroundColor = Color.Transparent;

            canvasView = new SKCanvasView();
            canvasView.PaintSurface += CanvasView_PaintSurface;

            g.Children.Add(canvasView, 0, 0);

            this.Content = g;


            // Runs after canvasView exists, so the property changes it makes reach UpdatePaint and
            // InvalidateCanvas through OnPropertyChanged.
            SetupDefault();

            GestureDetected += FaderBalanceChart_GestureDetected;

            // The control starts in snapped mode, showing the stored values rather than a touch
            // position.
            drawLimitedValue = true;
            
        }
        #endregion

        #region Local Methods

        void InvalidateCanvas()
        {
            // This guard lets OnPropertyChanged call the method at any time, even before
            // canvasView has been assigned.
            if (canvasView == null)
                return;

            canvasView.InvalidateSurface();
        }

        /// <summary>
        /// Each axis gets seven steps, -3 to 3, drawn at 0.2 to 0.8 of the canvas. Their bands are
        /// contiguous over 0 to 1, and the outer bands are wider. For example, a touch at 40% of
        /// the width falls in 0.35–0.45, which gives val -1, drawn at 0.4.
        /// </summary>
        void SetupDefault()
        {
            LineWidth = 5.0f;
            LineColor = Color.Black;

            FaderPoints = new FBChartPoint[]
            {
             new FBChartPoint(0.2f,-3, new float[]{0, 0.25f}),
             new FBChartPoint(0.3f,-2, new float[]{0.25f, 0.35f}),
             new FBChartPoint(0.4f,-1, new float[]{0.35f, 0.45f}),
             new FBChartPoint(0.5f,0, new float[]{0.45f, 0.55f}),
             new FBChartPoint(0.6f,1, new float[]{0.55f, 0.65f}),
             new FBChartPoint(0.7f,2, new float[]{0.65f, 0.75f}),
             new FBChartPoint(0.8f,3, new float[]{0.75f, 1f})
            };

            BalancePoints = new FBChartPoint[]
            {
             new FBChartPoint(0.2f,-3, new float[]{0, 0.25f}),
             new FBChartPoint(0.3f,-2, new float[]{0.25f, 0.35f}),
             new FBChartPoint(0.4f,-1, new float[]{0.35f, 0.45f}),
             new FBChartPoint(0.5f,0, new float[]{0.45f, 0.55f}),
             new FBChartPoint(0.6f,1, new float[]{0.55f, 0.65f}),
             new FBChartPoint(0.7f,2, new float[]{0.65f, 0.75f}),
             new FBChartPoint(0.8f,3, new float[]{0.75f, 1f})
            };
           
        }

        /// <summary>
        /// Creates the paint only once, then reapplies the width and color on every call. The style
        /// is not set here, because the paint handler switches it for each shape.
        /// </summary>
        void UpdatePaint()
        {
            if (paint == null)
            {
                paint = new SKPaint();
                paint.IsAntialias = true;
            }
            paint.StrokeWidth = LineWidth;
            paint.Color = LineColor.ToSKColor();
        }

        void CanvasView_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            var info = e.Info;
            var surface = e.Surface;
            var canvas = surface.Canvas;

            canvas.Clear(SKColors.Transparent);

            // Ensures paint exists even if no line property change has run UpdatePaint yet.
            if (paint == null)
                UpdatePaint();

            if (FaderPoints == null)
                return;

            if (BalancePoints == null)
                return;

            canvas.Save();

            // -1 marks "no position found", and the bounds check below then skips drawing.
            float lw = -1;
            float lh = -1;

            if (drawLimitedValue)
            {

                // The first point whose val equals Fader wins. For example, with Fader 2 and a
                // width of 400, x is 0.7 × 400 = 280.
                for (int i = 0; i < FaderPoints.Length; i++)
                {
                    if (FaderPoints[i].val == Fader)
                    {
                        lw = FaderPoints[i].perc * info.Width;
                        break;
                    }
                }

                for (int i = 0; i < BalancePoints.Length; i++)
                {
                    if (BalancePoints[i].val == Balance)
                    {
                        lh = BalancePoints[i].perc * info.Height;
                        break;
                    }
                }

            }
            else
            {
                // These are raw touch coordinates, already clamped to 0..CanvasSize by
                // LimitTouchPoint.
                lw = mLastTouchX;
                lh = mLastTouchY;
            }

            // x may equal the width, but y must be strictly below the height, so a touch clamped
            // to the bottom edge draws nothing while panning.
            if (lw >= 0 && lh >= 0 && lw <= info.Width && lh < info.Height)
            {
                // Style is switched on the shared paint, so the lines must be stroked before the
                // style changes to fill for the dot.
                paint.Style = SKPaintStyle.Stroke;

                //Draw horizontal line
                canvas.DrawLine(0, lh, info.Width, lh, paint);

                //Draw vertical line
                canvas.DrawLine(lw, 0, lw, info.Height, paint);

                //Draw point
                paint.Style = SKPaintStyle.Fill;
                canvas.DrawCircle(lw, lh, PointRadius, paint);
            }
            
            canvas.Restore();

        }


        /// <summary>
        /// Converts the gesture point from view units into canvas pixels. For example, with a
        /// canvas 800 px wide and a view 400 units wide, the scale is 2 and a touch at x=100
        /// becomes 200.
        /// </summary>
        void FaderBalanceChart_GestureDetected(object sender, GestureEventArgs e)
        {

			if (canvasView == null)
				return;

			// Before layout the size is zero, and dividing by it would give an infinite scale.
			if (this.Width == 0 || this.Height == 0)
				return;

            var scaleW = (float)(canvasView.CanvasSize.Width / this.Width);
            var scaleH = (float)(canvasView.CanvasSize.Height / this.Height);

            var scalePointX = (float)(e.point.X * scaleW);
            var scalePointY = (float)(e.point.Y * scaleH);

            mLastTouchX =  scalePointX;
            mLastTouchY = scalePointY;

            // Pan began and pan updated make the crosshair follow the finger, while pan ended and
            // cancelled make it snap back. Any other event leaves the mode unchanged but still
            // updates the values below.
            if (e.evt == GestureEvent.PanBegan)
            {
                drawLimitedValue = false;
            }
            else if (e.evt == GestureEvent.PanUpdated)
            {
                drawLimitedValue = false;
            }
            else if (e.evt == GestureEvent.PanEnded)
            {
                drawLimitedValue = true;
            }
			else if (e.evt == GestureEvent.Cancelled)
			{
				drawLimitedValue = true;
			}

            // Clamping comes first so the band checks see in-canvas coordinates, the commands run
            // next, and the redraw comes last.
            LimitTouchPoint();

            UpdateBalanceValue();

            UpdateFaderValue();

            InvalidateCanvas();

        }

        /// <summary>
        /// Keeps both coordinates within 0 and the canvas size in pixels.
        /// </summary>
        void LimitTouchPoint()
        {
			if (canvasView == null)
				return;

			if (mLastTouchX < 0)
                mLastTouchX = 0;

            if (mLastTouchX > canvasView.CanvasSize.Width)
                mLastTouchX = canvasView.CanvasSize.Width;

            if (mLastTouchY < 0)
                mLastTouchY = 0;

            if (mLastTouchY > canvasView.CanvasSize.Height)
                mLastTouchY = canvasView.CanvasSize.Height;
        }


        /// <summary>
        /// Band bounds are strict, so a touch exactly on a boundary matches no band and sends no
        /// command. This includes a touch clamped to y=0, since 0 &gt; 0 is false for the 0–0.25
        /// band. Points whose range is null or does not have two entries are skipped, and the first
        /// matching band ends the search.
        /// </summary>
        void UpdateBalanceValue()
        {

			if (canvasView == null)
				return;

			if (BalancePoints == null)
                return;

            float h = canvasView.CanvasSize.Height;

            for (int i = 0; i < BalancePoints.Length; i++)
            {

                if (BalancePoints[i].range == null || BalancePoints[i].range.Length != 2)
                    continue;

                var v1 = BalancePoints[i].range[0] * h;
                var v2 = BalancePoints[i].range[1] * h;

                if (mLastTouchY > v1 && mLastTouchY < v2)
                {
                    if (Balance != BalancePoints[i].val)
                        BalanceUpdatedCommand?.Execute(BalancePoints[i].val);

                    break;
                }


            }
        }

        /// <summary>
        /// Mirrors UpdateBalanceValue on the x axis, using the canvas width and
        /// FaderUpdatedCommand.
        /// </summary>
        void UpdateFaderValue()
        {
			if (canvasView == null)
				return;

			if (FaderPoints == null)
                return;


            float w = canvasView.CanvasSize.Width;

            for (int i = 0; i < FaderPoints.Length; i++)
            {

                if (FaderPoints[i].range == null || FaderPoints[i].range.Length != 2)
                    continue;

                var v1 = FaderPoints[i].range[0] * w;
                var v2 = FaderPoints[i].range[1] * w;

                if (mLastTouchX > v1 && mLastTouchX < v2)
                {
                    if (Fader != FaderPoints[i].val)
                        FaderUpdatedCommand?.Execute(FaderPoints[i].val);

                    break;
                }


            }

        }

        /// <summary>
        /// Changes to points or values only need a redraw, while line width and color must first be
        /// copied into the paint, since the paint is not rebuilt at paint time.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
         
            if (propertyName.CompareTo(FaderPointsProperty.PropertyName) == 0 ||
                propertyName.CompareTo(BalancePointsProperty.PropertyName) == 0)
            {
                InvalidateCanvas();
            }
            else if (propertyName.CompareTo(FaderProperty.PropertyName) == 0 ||
                     propertyName.CompareTo(BalanceProperty.PropertyName) == 0)
            {
                InvalidateCanvas();
            }
            else if (propertyName.CompareTo(LineWidthProperty.PropertyName) == 0 ||
                     propertyName.CompareTo(LineColorProperty.PropertyName) == 0)
            {
             
                UpdatePaint();
                InvalidateCanvas();

            }
        }


        #endregion
    }
}
