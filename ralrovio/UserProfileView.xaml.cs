/*
 * Content view that shows settings, with its SettingsVM kept as the BindingContext.
 */
using Xamarin.Forms;

namespace ralrovio {
    public partial class UserProfileView : ContentView {
        public SettingsVM ViewModel {
            // Returns null when the BindingContext is unset or is not a SettingsVM.
            get { return BindingContext as SettingsVM; }
            set { BindingContext = value; }
        }

        public UserProfileView(SettingsVM vm) {
            InitializeComponent();
            ViewModel = vm;
        }
    }
}
