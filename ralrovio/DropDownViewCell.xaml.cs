/*
 * Exposes the bounds of its DDM element and forwards taps on a layout to the row-click command of
 * its DropDownSettingVM binding context.
 */
using LTest;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ralrovio
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DropDownViewCell : ViewCell
	{
		public DropDownViewCell()
		{
			InitializeComponent();
        }

        public Rect GetDDMRect()
        {
            return (Rect)DDM.Bounds;
        }

        // -- Events -- //

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            Layout layout = sender as Layout;
            // Taps whose sender is not a Layout are ignored.
            if (layout == null)
                return;

            var vm = this.BindingContext as DropDownSettingVM;
            if (vm == null)
                return;

            // The tapped layout is the command parameter; if no command is set, nothing happens.
            vm.OnRowClickedCommand?.Execute(layout);
        }
    }
}
