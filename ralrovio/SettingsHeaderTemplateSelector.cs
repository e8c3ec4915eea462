/*
 * Picks the settings header template from the connected device type, ignoring both the item and
 * the container: SPB20 and SPB_LS devices get SPB20HeaderTemplate, and every other type gets
 * WDualBHeaderTemplate.
 */
using Xamarin.Forms;

namespace ralrovio
{
    public class SettingsHeaderTemplateSelector : DataTemplateSelector
    {
        public DataTemplate WDualBHeaderTemplate { get; set; }
        public DataTemplate SPB20HeaderTemplate { get; set; }


        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (AppState.State.GetConnectedDeviceType() == PELSALIADeviceType.SPB20
                || AppState.State.GetConnectedDeviceType() == PELSALIADeviceType.SPB_LS)
                return SPB20HeaderTemplate;

            return WDualBHeaderTemplate;
        }
    }
}
