/*
 * A menu layout bound to the MenuVM it is given; tapping outside it hides the menu by setting the
 * view model's IsVisible to false.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ralrovio
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuView : RelativeLayout
    {
        public MenuVM ViewModel
        {
            // Throws InvalidCastException if BindingContext holds a non-MenuVM object.
            get { return (MenuVM)this.BindingContext; }
            set { this.BindingContext = value; }
        }
        public MenuView(MenuVM vm)
        {
            InitializeComponent();
            ViewModel = vm;
        }
        void Handle_TapOutside(object sender, System.EventArgs e)
        {
            ViewModel.IsVisible = false;
        }
    }
}
