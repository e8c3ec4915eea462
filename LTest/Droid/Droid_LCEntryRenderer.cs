/*
 * Replaces the Android renderer for every Xamarin.Forms Entry with one that gives the native field
 * a transparent background, no padding and no keyboard suggestions.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using LTest.Droid;
using Android.Content;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;

[assembly: ExportRenderer(typeof(Xamarin.Forms.Entry), typeof(Droid_LCEntryRenderer))]
namespace LTest.Droid
{
  public class Droid_LCEntryRenderer : EntryRenderer
  {
    public Droid_LCEntryRenderer(Context context) : base(context)
    {
    }

    protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Entry> e)
    {
      base.OnElementChanged(e);

      // Control stays null until the native view exists, so styling is skipped on calls made
      // before then.
      if (Control != null)
      {
        // set 함수로 바로 transparent를 주면 예외 발생
        GradientDrawable bg = new GradientDrawable();        
        bg.SetColor((int)Android.Graphics.Color.Transparent);
        Control.SetBackground(bg);
        Control.SetPadding(0, 0, 0, 0);

        Control.SetRawInputType(Android.Text.InputTypes.TextFlagNoSuggestions);
      }
    }
  }
}
