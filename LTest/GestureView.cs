using System;
using Xamarin.Forms;

namespace LTest
{
    public class GestureEventArgs : EventArgs
    {
        public GestureEvent evt;
        public Point point;
    }

    public class ScaleGestureEventArgs : EventArgs
    {
        public ScaleGestureEvent evt;
        /// <summary>Scale factor since the previous event of the same gesture.</summary>
        public float scale;
        public Point focus;
    }

    /// <summary>
    /// A content container that receives touches from its platform renderer and raises them as
    /// GestureDetected and ScaleGestureDetected, with points in view units.
    /// </summary>
    public class GestureView : ContentView
    {
        public event EventHandler<GestureEventArgs> GestureDetected;
        public event EventHandler<ScaleGestureEventArgs> ScaleGestureDetected;

        /// <summary>
        /// Entry of the platform renderer for a touch. A disabled view takes no touches.
        /// </summary>
        public void OnGesture(GestureEvent evt, Point point)
        {
            if (IsEnabled)
                GestureDetected?.Invoke(this, new GestureEventArgs { evt = evt, point = point });
        }

        /// <summary>
        /// Entry of the platform renderer for a pinch.
        /// </summary>
        public void OnScaleGesture(ScaleGestureEvent evt, float scale, Point focus)
        {
            if (IsEnabled)
                ScaleGestureDetected?.Invoke(this, new ScaleGestureEventArgs { evt = evt, scale = scale, focus = focus });
        }
    }
}
