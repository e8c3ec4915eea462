/*
 * Code-behind for a list cell that passes the tapped layout to its bound view model's row-click
 * command.
 */
using System;

using Xamarin.Forms;

namespace ralrovio
{
    public partial class UserProfileViewCell : ViewCell
    {        
        public UserProfileViewCell()
        {
            InitializeComponent();            
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            var layout = sender as Layout;
            // Taps from a non-Layout sender are ignored, as are taps when the binding context is
            // another type or has no command.
            if (layout == null)
            {
                return;
            }
            
            if (BindingContext is UserProfileSettingVM vm)
            {
                vm.OnRowClickedCommand?.Execute(layout);
            }
        }
    }
}
