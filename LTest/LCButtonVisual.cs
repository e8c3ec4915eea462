using Xamarin.Forms;

// The app's XAML names this visual LowerCaseBtnVisual.
[assembly: Visual("LowerCaseBtnVisual", typeof(LTest.LCButtonVisual))]

namespace LTest
{
    /// <summary>
    /// This visual has no members. It only gives a distinct IVisual type to select by.
    /// </summary>
    public class LCButtonVisual : IVisual
    {
        public LCButtonVisual() { }
    }
}
