/*
 * Settings row that exposes a list of ToggleVM items as a bindable ItemsSource. The list is set
 * once from the constructor.
 */
using Xamarin.Forms;
using System.Collections.Generic;

namespace ralrovio
{
    public class TogglesSettingVM : SettingVM
    {
        private List<ToggleVM> toggles_vm;
        public List<ToggleVM> ItemsSource
        {
            get
            {
                return toggles_vm;
            }
            set
            {
                SetValue(ref toggles_vm, value);
            }
        }

        public TogglesSettingVM(string title, int id, List<ToggleVM> toggles_vm) : base(title, id)
        {
            ItemsSource = toggles_vm;
        }
    }
}
