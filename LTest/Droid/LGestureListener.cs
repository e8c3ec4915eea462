/*
 * Defines gesture kinds and a listener that receives touch-up motion events.
 */
using Android.Views;
using Xamarin.Forms;

namespace LTest.Droid
{
  enum GestureType
  {
    OnDown = 0,
    OnDoubleTap,
    OnUp,
    OnScroll,
  }

  interface ILGestureListener
  {
    void OnUp(MotionEvent ev);
  }
}
