/*
 * A list cell for editing text that forwards user actions on its entry to commands of a
 * TextFieldSettingVM binding context. Tapping a layout focuses the entry and runs the row command
 * with that layout, while completing, focusing or leaving the entry runs the matching command with
 * the cell itself. If the binding context is another type, or a command is null, the event does
 * nothing.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace ralrovio
{    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TextEditViewCell : ViewCell
    {
        public TextEditViewCell()
        {
            InitializeComponent();
        }
       
        void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            var view = sender as Layout;

            // This check fails only when the sender is null or not a Layout, so taps from any
            // other sender are ignored.
            if (view is Layout)
            {
                var internalBindingContext = BindingContext as TextFieldSettingVM;

                if (internalBindingContext != null)
                {
                    entry.Focus();
                    internalBindingContext.OnRowClickedCommand?.Execute(view);
                }
            }
        }
        private void Entry_Completed(object sender, EventArgs e)
        {
            var internalBindingContext = BindingContext as TextFieldSettingVM;
            if (internalBindingContext != null)
            {
                internalBindingContext.OnEntryCompletedCommand?.Execute(this);
            }
        }

        private void Entry_Unfocused(object sender, FocusEventArgs e)
        {
            var internalBindingContext = BindingContext as TextFieldSettingVM;
            if (internalBindingContext != null)
            {
                internalBindingContext.OnEntryUnfocusedCommand?.Execute(this);
            }
        }

        private void Entry_Focused(object sender, FocusEventArgs e)
        {
            var internalBindingContext = BindingContext as TextFieldSettingVM;
            if (internalBindingContext != null)
            {
                internalBindingContext.OnEntryFocusedCommand?.Execute(this);
            }
        }
    }
}
