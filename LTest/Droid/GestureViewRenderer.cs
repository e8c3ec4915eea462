/*
 * Turns Android touch events into GestureView calls, with pixel coordinates divided by the screen
 * scaling factor. Every event goes first to a ScaleGestureDetector, whose nested listener reports
 * pinch begin, change and end through OnScale. The event then goes through a switch on its action
 * that tracks one touch: down stores the start point and clears the pan flag, and moves farther
 * than TouchSlop on either axis start a pan. Up ends the pan or reports a release inside or
 * outside, and cancel reports Cancelled.
 */
using System;
using Android.Content;
using Android.Views;
using LTest;
using LTest.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(GestureView), typeof(GestureViewRenderer))]
namespace LTest.Droid
{
  /// <summary>
  /// Hands a GestureView its touches, in view units: down, then a release inside or outside, or a
  /// pan (begun once the finger moves past the touch slop) and its end; pinches as scale gestures.
  /// </summary>
  public class GestureViewRenderer : VisualElementRenderer<GestureView>, ILGestureListener
  {
    /// <summary>
    /// In view units, as it is compared with converted points.
    /// </summary>
    const float TouchSlop = 8f;

    readonly ScaleGestureDetector scaleDetector;
    Xamarin.Forms.Point down;
    bool panning;

    public GestureViewRenderer(Context context) : base(context)
    {
      scaleDetector = new ScaleGestureDetector(context, new ScaleListener(this));
    }

    Xamarin.Forms.Point ToView(MotionEvent e)
    {
      double density = Device.Info.ScalingFactor;
      return new Xamarin.Forms.Point(e.GetX() / density, e.GetY() / density);
    }

    public override bool OnTouchEvent(MotionEvent e)
    {
      if (Element == null)
        return false;
      // A pinch also passes through the switch below, so moving fingers can raise pan events
      // alongside scale events.
      scaleDetector.OnTouchEvent(e);
      var p = ToView(e);
      switch (e.ActionMasked)
      {
        case MotionEventActions.Down:
          down = p;
          panning = false;
          Element.OnGesture(GestureEvent.Down, p);
          break;
        case MotionEventActions.Move:
          // Example: after a down at (10, 10), a move to (15, 19) is 9 off in Y, more than 8, so
          // PanBegan is raised; that move gets no PanUpdated.
          if (!panning && (Math.Abs(p.X - down.X) > TouchSlop || Math.Abs(p.Y - down.Y) > TouchSlop))
          {
            panning = true;
            Element.OnGesture(GestureEvent.PanBegan, p);
          }
          else if (panning)
            Element.OnGesture(GestureEvent.PanUpdated, p);
          break;
        case MotionEventActions.Up:
          OnUp(e);
          break;
        case MotionEventActions.Cancel:
          Element.OnGesture(GestureEvent.Cancelled, p);
          break;
      }
      return true;
    }

    public void OnUp(MotionEvent ev)
    {
      var p = ToView(ev);
      // A panned touch ends with PanEnded wherever it lifts; only an unpanned one is tested
      // against the element's bounds.
      if (panning)
        Element.OnGesture(GestureEvent.PanEnded, p);
      else
        Element.OnGesture(new Rectangle(0, 0, Element.Width, Element.Height).Contains(p) ? GestureEvent.UpInside : GestureEvent.UpOutside, p);
      panning = false;
    }

    internal void OnScale(ScaleGestureType type, ScaleGestureDetector detector)
    {
      var evt = type == ScaleGestureType.Begin ? ScaleGestureEvent.ScaleBegin
        : type == ScaleGestureType.Changed ? ScaleGestureEvent.ScaleChange : ScaleGestureEvent.ScaleEnd;
      double density = Device.Info.ScalingFactor;
      Element?.OnScaleGesture(evt, detector.ScaleFactor, new Xamarin.Forms.Point(detector.FocusX / density, detector.FocusY / density));
    }

    class ScaleListener : ScaleGestureDetector.SimpleOnScaleGestureListener
    {
      readonly GestureViewRenderer renderer;

      public ScaleListener(GestureViewRenderer renderer)
      {
        this.renderer = renderer;
      }

      /// <summary>
      /// Returning true from the begin and scale callbacks lets the detector go on with the gesture
      /// and take each change as handled, so ScaleFactor is relative to the previous event.
      /// </summary>
      public override bool OnScaleBegin(ScaleGestureDetector detector)
      {
        renderer.OnScale(ScaleGestureType.Begin, detector);
        return true;
      }

      public override bool OnScale(ScaleGestureDetector detector)
      {
        renderer.OnScale(ScaleGestureType.Changed, detector);
        return true;
      }

      public override void OnScaleEnd(ScaleGestureDetector detector)
      {
        renderer.OnScale(ScaleGestureType.End, detector);
      }
    }
  }
}
