/*
 * View model for a device discovery screen that shows the shared device list kept in
 * AppState.State, passes device taps to that state, and runs a wrong-password panel.
 * ShowWrongPINMessage opens the panel by clearing both text fields and setting the SPB20 phase to
 * 0. The three panel visibility properties are computed from the message flag, that phase and the
 * connected device type. Because they have no backing fields, UpdateGUI_PasswordEdit must be
 * called after either input changes. The Login, Cancel and Reset handlers hide the panel before
 * calling back into AppState.State.
 */
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace ralrovio
{
    public class DiscoveryVM : BaseViewModel
    {
        public ObservableCollection<PELSALIADevice> Devices
        {
            get
            {
                return AppState.State.devices;
            }
        }

        PELSALIADevice selDevice;
        public PELSALIADevice SelDevice
        {
            get { return selDevice; }
            set
            {
                // Once a non-null device is stored, the setter assigns null to itself. That nested
                // call stores null and stops, because its value is null, so the selection is
                // always cleared right after a tap.
                SetValue(ref selDevice, value);

                if (value != null)
                {
                    SelDevice = null;
                }
            }
        }

        bool isPasswordMessageVisible;
        public bool IsPasswordMessageVisible
        {
            get { return isPasswordMessageVisible; }
            private set { SetValue(ref isPasswordMessageVisible, value); }
        }

        string passwordText;
        public string PasswordText
        {
            get { return passwordText; }
            set
            {
                SetValue(ref passwordText, value);
                
            }
        }
        
        string passphraseText;
        public string PassphraseText
        {
            get { return passphraseText; }
            set
            {
                SetValue(ref passphraseText, value);
            }
        }

        /// <summary>
        /// Computed on each read. Bindings learn of changes only through OnPasswordTextChanged, not
        /// through the PasswordText setter.
        /// </summary>
        public bool IsLoginEnabled
        {
            get
            {
                return IsPasswordValid();
            }
        }


        public bool IsResetPasswordEnabled
        {
            get
            {
                return IsPassphraseValid();
            }
        }

        public DiscoveryVM()
        {
            PasswordText = "";
            PassphraseText = "";
        }

        /// <summary>
        /// Both overloads hand the tap to the shared state and then re-notify Devices so the list
        /// redraws.
        /// </summary>
        public void OnDeviceTapped(int pos)
        {
            AppState.State.HandleDiscoveryDeviceTapped(pos);
            UpdateGUI();
        }
        
        public void OnDeviceTapped(PELSALIADevice device)
        {
            AppState.State.HandleDiscoveryDeviceTapped(device);
            UpdateGUI();
        }

        public void ShowWrongPINMessage()
        {
            PasswordText = "";
            PassphraseText = "";
            IsPasswordMessageVisible = true;
            spb20_password_phase = 0;
            UpdateGUI_PasswordEdit();
        }
        public void HideWrongPINMessage()
        {
            IsPasswordMessageVisible = false;
            UpdateGUI_PasswordEdit();
        }

        public bool IsWDualBEnterPasswordVisible
        {
            get
            {
                // An Unknown device type also shows this prompt, and the SPB20 phase is not
                // checked here.
                return IsPasswordMessageVisible && (AppState.State.GetConnectedDeviceType() == PELSALIADeviceType.Unknown || (AppState.State.GetConnectedDeviceType() == PELSALIADeviceType.WDualB_E));
            }
        }

        public bool IsSPB20EnterPasswordVisible
        {
            get
            {
                return IsPasswordMessageVisible && spb20_password_phase == 0 && AppState.State.GetConnectedDeviceType() == PELSALIADeviceType.SPB20;
            }
        }


        public bool IsSPB20ResetProcedureVisible
        {
            get
            {
                // The device type is not checked, because phase 1 is only reached from phase 0
                // through OnSPB20ResetPasswordClicked.
                return IsPasswordMessageVisible && spb20_password_phase == 1;
            }
        }

        public void OnPasswordTextChanged(String old_val, String new_val)
        {
            OnPropertyChanged("IsLoginEnabled");
        }

        public void OnLoginClicked()
        {
            HideWrongPINMessage();
            AppState.State.OnWrongPassword_LoginClicked();
        }
        public void OnCancelClicked()
        {
            HideWrongPINMessage();
            spb20_password_phase = -1;
            AppState.State.OnWrongPassword_CancelClicked();
        }
        
        /// <summary>
        /// -1 means no panel (initial state, and after cancel or reset), 0 means the password
        /// prompt set by ShowWrongPINMessage, and 1 means the reset procedure.
        /// </summary>
        int spb20_password_phase = -1;
        public void OnSPB20PassphraseTextChanged(String old_val, String new_val)
        {
            OnPropertyChanged("IsResetPasswordEnabled");
        }
        /// <summary>
        /// Needs two clicks: the first moves phase 0 to 1 and shows the reset procedure, and the
        /// second hides the panel and requests the reset. At -1 it does nothing.
        /// </summary>
        public void OnSPB20ResetPasswordClicked()
        {
            if (spb20_password_phase == 0)
            {
                spb20_password_phase = 1;
                UpdateGUI_PasswordEdit();
            }
            else if(spb20_password_phase == 1)
            {
                HideWrongPINMessage();
                AppState.State.OnWrongPassword_ResetClicked();
                spb20_password_phase = -1;
            }
        }

        public void UpdateGUI()
        {
            OnPropertyChanged("Devices");
        }

        void UpdateGUI_PasswordEdit()
        {
            OnPropertyChanged("IsWDualBEnterPasswordVisible");
            OnPropertyChanged("IsSPB20EnterPasswordVisible");
            OnPropertyChanged("IsSPB20ResetProcedureVisible");
        }

        public bool IsPasswordValid()
        {
            if (PasswordText == null) { return false; }
            // Needs exactly four characters that parse to a nonzero ushort: "0123" gives 123 and
            // passes, "0000" gives 0 and fails, and "12a4" fails to parse.
            if (PasswordText.Length < 4 || PasswordText.Length > 4) { return false; }
            ushort ret = 0;
            if (!ushort.TryParse(PasswordText,out ret)) { return false; }
            if (ret <= 0) { return false; }
            return true;
        }

        public bool IsPassphraseValid()
        {
            if (PassphraseText == null) { return false; }
            // Only the length is checked, so any 10 characters pass.
            if (PassphraseText.Length != 10) { return false; }
            return true;
        }
    }
}
