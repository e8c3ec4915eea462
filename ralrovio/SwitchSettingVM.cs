/*
 * Settings row with a bindable boolean value. OnSwitchChangedCommand is a public slot that this
 * class never assigns.
 */
using System.Windows.Input;

namespace ralrovio
{
    public class SwitchSettingVM : SettingVM
    {
        private bool value;
        public bool Value
        {
            get => value;
            set
            {
                SetValue(ref this.value, value);
            }
        }
        public ICommand OnSwitchChangedCommand { get; set; }

        public SwitchSettingVM(string title, int id, bool value) : base(title, id)
        {
            Value = value;
        }
    }
}
