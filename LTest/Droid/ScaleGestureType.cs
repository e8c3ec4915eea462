/*
 * Lists the begin, changed and end phases of a scale gesture.
 */
using Android.Views;
using Xamarin.Forms;

namespace LTest.Droid
{
  enum ScaleGestureType
  {
    Begin = 0,
    Changed,
    End,
  }
}
