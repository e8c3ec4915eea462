using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ralrovio
{
    public partial class LoginView : ContentView
    {
        public LoginView()
        {
            InitializeComponent();
        }

        void Login_Clicked(object sender, EventArgs e)
        {
            if (ENTRY_pass_wdualb.Text == null || ENTRY_pass_wdualb.Text.Length != 4)
                UserDialogs.Instance.ShowM("PASSWORD Must be a 4 digit Number.", Color.Red);
            else if (ENTRY_pass_wdualb.Text == "<maintenance-pin>") //Maintenance Password --> Should not be displayed in Message
            {
                UserDialogs.Instance.ShowM("Login Succeed.", Color.Green);
                Preferences.Set("dual", true);
                Navigation.PushAsync(new MainPage());
                UserDialogs.Instance.isMaintenance = true;
                UserDialogs.Instance.passwordDual = true;

                if( BLE.BLEDevice.Address.Address == BLE.BluetoothManager.instance.blockBoxAddr.Address )
                    Preferences.Set("deviceLogin", true);

                UITimer.addToCheck("TIMER_BOXPOPULATION", UserDialogs.Instance.repeatTimer(checkTimer, null, 5));
            }
            else if (ENTRY_pass_wdualb.Text != Preferences.Get("passwordW", "0000"))
                UserDialogs.Instance.ShowM("Login Failed.", Color.Red);
            else
            {
                UserDialogs.Instance.ShowM("Login Succeed.", Color.Green);
                Preferences.Set("dual", true);
                Preferences.Set("isUsingRoot", true);
                Navigation.PushAsync(new MainPage());
                UserDialogs.Instance.isMaintenance = true;
                UserDialogs.Instance.passwordDual = true;
                if (!MCU.GET_HASH("25"))
                    MCU.REQ("25");
                if (!MCU.GET_CH_SETTING("00|00"))
                    MCU.REQ("00|00");
                if (BLE.BLEDevice.Address.Address == BLE.BluetoothManager.instance.blockBoxAddr.Address)
                    Preferences.Set("deviceLogin", true);

                UITimer.addToCheck("TIMER_BOXPOPULATION", UserDialogs.Instance.repeatTimer(checkTimer, null, 5));
            }
        }

        private void Password_TextChanged(object sender, TextChangedEventArgs e)
        {

            if (ENTRY_pass_wdualb.Text != null)
            {
                if (ENTRY_pass_wdualb.Text.Length == 4)
                {
                    ENTRY_pass_wdualb.Unfocus();
                }
            }
        }

        private void ENTRY_wdualbpassword_Completed(object sender, EventArgs e)
        {
            ENTRY_pass_wdualb.Unfocus();
        }
        private void Cancel_Clicked(object sender, EventArgs e)
        {
            hideStack();
        }
        private void Entry_Focused(object sender, FocusEventArgs e)
        {
            scroll.ScrollToAsync(new Point(0, ((Entry)sender).Y - ((Entry)sender).Width / 3), ScrollToPosition.Center, false);
            BLE.ForegroundService.forceAlertTimerStop();
        }
        private void Entry_Unfocused(object sender, FocusEventArgs e)
        {
            BLE.ForegroundService.restartAlertTimer();
        }

        void SPB20EnterResetPassword_Clicked(object sender, EventArgs e)
        {
            showStack();
        }
        void checkTimer(object state)
        {
            if (BLE.BluetoothManager.instance.checkBlockBoxInUse())
            {
                UserDialogs.Instance.clearLevelWaterSignal();

                UserDialogs.Instance.ShowM("There is an issue with ongoing communication with block box. Please try again later.", Color.Red);

                MainThread.BeginInvokeOnMainThread(() => {
                    Navigation.PopAsync();
                });
            }
        }
        void SPB20Passphrase_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        void ENTRY_spb20passphrase_Completed(object sender, EventArgs e)
        {
            ENTRY_passphrase_spb20.Text = ENTRY_passphrase_spb20.Text?.ToUpper();
            ENTRY_passphrase_spb20.Unfocus();
        }
        private void ENTRY_spb20password_Completed(object sender, EventArgs e)
        {
            ENTRY_pass_spb20.Unfocus();
        }

        void SPB20ResetPassword_Clicked(object sender, EventArgs e)
        {
            if (ENTRY_passphrase_spb20.Text == null)
                return;

            if (ENTRY_passphrase_spb20.Text.Length != 10)
            {
                UserDialogs.Instance.ShowM("Passphrase must be 10 char alphanumeric.", Color.Red);
            }            
             else
            {
                //Reset
                MCU.RESET();
                hideStack();
                Navigation.PopToRootAsync(false);
                ResetView window = Settings.getResetWindow();
                Navigation.PushAsync(window, true);
                window.PassphraseEntry.Text = ENTRY_passphrase_spb20.Text;
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        await window.PassphraseEntry.TranslateTo(Settings.WIDTH / 2 - 140, 0, 100);
                        await window.PassphraseEntry.TranslateTo(Settings.WIDTH / 2, 0, 100);
                        await window.PassphraseEntry.TranslateTo(Settings.WIDTH / 2 + 140, 0, 100);
                        await window.PassphraseEntry.TranslateTo(Settings.WIDTH / 2, 0, 100);
                        await window.PassphraseEntry.TranslateTo(Settings.WIDTH / 2 - 140, 0, 100);
                        await window.PassphraseEntry.TranslateTo(Settings.WIDTH / 2, 0, 100);
                        await window.PassphraseEntry.TranslateTo(Settings.WIDTH / 2 + 140, 0, 100);
                        await window.PassphraseEntry.TranslateTo(Settings.WIDTH / 2, 0, 100);
                        await window.PassphraseEntry.TranslateTo(Settings.WIDTH / 2 - 140, 0, 100);
                        await window.PassphraseEntry.TranslateTo(Settings.WIDTH / 2, 0, 100);
                        await window.PassphraseEntry.TranslateTo(Settings.WIDTH / 2 + 140, 0, 100);
                        await window.PassphraseEntry.TranslateTo(Settings.WIDTH / 2, 0, 100);
                    }
                    catch (Exception ex)
                    {
                        stackLayout.IsVisible = false;
                    }
                });
            }
        }

        public void showStack()
        {
            stackLayout.IsVisible = true;
            grid.TranslateTo(-Settings.WIDTH, 0, 250);
            ENTRY_pass_spb20.Text = "";
        }
        public void hideStack()
        {
            grid.TranslateTo(0, 0, 250);
            Task.Delay(1000).ContinueWith(o =>
            {
                stackLayout.IsVisible = false;
            });
        }
    }
}
