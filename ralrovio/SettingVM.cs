/*
 * Base for settings rows: a numeric reference id, a bindable title and a background color that
 * starts white. The drop-down and text-field rows switch that color to light gray while they are
 * being edited.
 */
using Xamarin.Forms;

namespace ralrovio
{
    public class SettingVM : BaseViewModel
    {
        public int RefId { get; set; }

        private string title;
        public string Title
        {
            get => title;
            set
            {
                SetValue(ref title, value);
            }
        }

        private Xamarin.Forms.Color backgroundColor;
        public Xamarin.Forms.Color BackgroundColor
        {
            get => backgroundColor;
            set
            {
                SetValue(ref backgroundColor, value);
            }
        }

        public SettingVM(string title, int id)
        {
            Title = title;
            RefId = id;
            BackgroundColor = Xamarin.Forms.Color.White;
        }
    }
}
