/*
 * Code-behind for a XAML view cell; its constructor loads the compiled markup through
 * InitializeComponent.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ralrovio
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsSelectorViewCell : ViewCell
    {
        public SettingsSelectorViewCell()
        {
            InitializeComponent();
        }
    }
}
