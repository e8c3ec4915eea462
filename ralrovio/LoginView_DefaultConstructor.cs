/*
 * Builds the login content view by loading its XAML-defined layout.
 */
using Xamarin.Forms;

namespace ralrovio
{
    public partial class LoginView : ContentView
    {
        public LoginView()
        {
            InitializeComponent();
        }
    }
}
