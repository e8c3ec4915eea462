/*
 * A list cell that passes each new switch state to the bound settings item's command.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ralrovio
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SwitchViewCell : ViewCell
    {
        public SwitchViewCell()
        {
            InitializeComponent();
        }

        private void Switch_Toggled(object sender, ToggledEventArgs e)
        {
            var item = (BindingContext as SwitchSettingVM);

            // Nothing runs when the binding context is not a SwitchSettingVM or it has no command.
            item?.OnSwitchChangedCommand?.Execute(e.Value);

        }
    }
}
