/*
 * Maps each settings view model to a DataTemplate by checking its runtime type in a fixed order,
 * so an item that passes several checks gets the first matching template. Items of any other type
 * get null.
 */
using Xamarin.Forms;

namespace ralrovio
{
    public class SettingsTemplateSelector : DataTemplateSelector
    {
        public DataTemplate DropDownTemplate { get; set; }

        public DataTemplate TextFieldTemplate { get; set; }
        public DataTemplate SwitchTemplate { get; set; }
        public DataTemplate TogglesTemplate { get; set; }
        public DataTemplate LightHoursTemplate { get; set; }
        public DataTemplate UserProfileTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item is DropDownSettingVM)
                return DropDownTemplate;

            if (item is TextFieldSettingVM)
                return TextFieldTemplate;

            if (item is SwitchSettingVM)
                return SwitchTemplate;

            if (item is TogglesSettingVM)
                return TogglesTemplate;

            if (item is LightHoursSettingVM)
                return LightHoursTemplate;

            if (item is UserProfileSettingVM)
                return UserProfileTemplate;

            // Null also comes back for a matched type whose template property was never set.
            return null;
        }
    }
}
