/*
 * Settings row that opens the user profile screen. Tapping it logs the tap, passes the stored
 * SPB20UserProfile to AppState.State.ShowSettingsUserProfileView and shades the row light gray.
 * The shown value is a fixed prompt rather than profile data.
 */
using System.Windows.Input;
using ralrovio.Utils;
using Xamarin.Forms;

namespace ralrovio
{
    public class UserProfileSettingVM : SettingVM
    {
        private const string TAG = "UserProfileSettingVM";

        private SPB20UserProfile UserProfile;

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
        public UserProfileSettingVM(string title, int id, SPB20UserProfile userProfile) : base(title, id)
        {
            UserProfile = userProfile;
            OnRowClickedCommand = new Command<Layout>(OnRowClicked);
            // Fixed prompt text; nothing in this class changes it afterwards.
            Value = "Setup user profile";
        }

        private void OnRowClicked(Layout layout)
        {
            LOGUtils.Log(TAG, "OnRowClicked", AppDef.VerbD);
            AppState.State.ShowSettingsUserProfileView(UserProfile);
            BackgroundColor = Xamarin.Forms.Color.LightGray;
        }
    }
}
