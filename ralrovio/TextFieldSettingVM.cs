/*
 * Settings row with an editable text value. Tapping the row or focusing the entry shades it light
 * gray. Completing or unfocusing the entry restores white and runs OnTextFieldEditDone with the
 * current Value when that command is assigned.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace ralrovio
{
    public class TextFieldSettingVM : SettingVM
    {
        private string value;
        public string Value
        {
            get => value;
            set
            {
                SetValue(ref this.value, value);
            }
        }

        public ICommand OnRowClickedCommand { get; set; }
        public ICommand OnEntryCompletedCommand { get; set; }
        public ICommand OnEntryFocusedCommand { get; set; }
        public ICommand OnEntryUnfocusedCommand { get; set; }

        public ICommand OnTextFieldEditDone { get; set; }

        public TextFieldSettingVM(string title, int id, string value) : base(title, id)
        {
            Value = value;
            OnRowClickedCommand = new Command<Layout>(OnRowClicked);
            OnEntryCompletedCommand = new Command(OnEntryCompleted);
            OnEntryFocusedCommand = new Command(OnEntryFocused);
            OnEntryUnfocusedCommand = new Command(OnEntryUnfocused);
        }

        private void OnRowClicked(Layout layout)
        {
            BackgroundColor = Xamarin.Forms.Color.LightGray;
        }
        private void OnEntryCompleted()
        {
            BackgroundColor = Xamarin.Forms.Color.White;
            OnTextFieldEditDone?.Execute(Value);
        }

        private void OnEntryFocused()
        {
            BackgroundColor = Xamarin.Forms.Color.LightGray;
        }

        /// <summary>
        /// Completion and unfocus each call OnTextFieldEditDone, so its handler can receive the
        /// same value more than once.
        /// </summary>
        private void OnEntryUnfocused()
        {
            BackgroundColor = Xamarin.Forms.Color.White;
            OnTextFieldEditDone?.Execute(Value);
        }
    }
}
