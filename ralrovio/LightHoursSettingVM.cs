/*
 * Settings row holding a list of LightHourVM items and a self-management flag, both notifying
 * through SetValue. The title and id are passed to SettingVM. OnSelfManagementChanged is a public
 * slot that this class never assigns.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;

namespace ralrovio
{
    public class LightHoursSettingVM : SettingVM
    {

        private List<LightHourVM> light_hours;

        public List<LightHourVM> ItemsSource
        {
            get
            {
                return light_hours;
            }
            set
            {
                SetValue(ref light_hours, value);
            }
        }

        private bool selfManagementEnabled;

        public bool SelfManagementEnabled
        {
            get => selfManagementEnabled;
            set
            {
                SetValue(ref selfManagementEnabled, value);
            }
        }

        public ICommand OnSelfManagementChanged { get; set; }

        public LightHoursSettingVM(string title, int id, List<LightHourVM> light_hours, bool self_man_en) : base(title, id)
        {
            ItemsSource = light_hours;
            SelfManagementEnabled = self_man_en;
        }
    }
}
