/*
 * Code-behind for a list cell whose layout comes from compiled XAML; the constructor only loads
 * that layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LTest;

namespace ralrovio {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LightHoursViewCell : ViewCell {
        public LightHoursViewCell () {
            InitializeComponent ();
        }
    }
}
