using System;
using ralrovio.Interfaces;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ralrovio
{
    public partial class LoginView : ContentView {
        /// <summary>
        /// Typed access to BindingContext; the getter yields null when the context is not a
        /// DiscoveryVM, so the handlers below, which call through it directly, expect a DiscoveryVM
        /// to be bound.
        /// </summary>
        public DiscoveryVM ViewModel {
            get => BindingContext as DiscoveryVM;
            set => BindingContext = value;
        }

        /// <summary>
        /// InitializeComponent runs first so the XAML-named entries exist before the view model is
        /// set as BindingContext.
        /// </summary>
        public LoginView(DiscoveryVM vm) {
            InitializeComponent();
            ViewModel = vm;
        }

        /// <summary>
        /// Whenever the view is attached to or detached from a parent, all three password entries
        /// lose focus and the keyboard is dismissed through the IKeyboardHelper service resolved
        /// from DependencyService.
        /// </summary>
        protected override void OnParentSet() {
            base.OnParentSet();

            ENTRY_pass_wdualb.Unfocus();
            ENTRY_pass_spb20.Unfocus();
            ENTRY_passphrase_spb20.Unfocus();
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
        }

        /// <summary>
        /// Passes both the previous and the new text, so the view model sees each edit as a
        /// before-and-after pair rather than only the current value.
        /// </summary>
        private void Password_TextChanged(object sender, TextChangedEventArgs e) {
            ViewModel.OnPasswordTextChanged(e.OldTextValue, e.NewTextValue);
        }

        /// <summary>
        /// Taps are ignored while IsLoginEnabled is false; only after the view model handles the
        /// click is the password entry unfocused and the keyboard hidden.
        /// </summary>
        private void Login_Clicked(object sender, EventArgs e) {
            if (!ViewModel.IsLoginEnabled)
                return;

            ViewModel.OnLoginClicked();
            ENTRY_pass_wdualb.Unfocus();
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
        }

        private void Cancel_Clicked(object sender, EventArgs e) {
            ViewModel.OnCancelClicked();
            ENTRY_pass_wdualb.Unfocus();
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
        }

        private void SPB20Passphrase_TextChanged(object sender, TextChangedEventArgs e) {
            ViewModel.OnSPB20PassphraseTextChanged(e.OldTextValue, e.NewTextValue);
        }

        private void SPB20EnterResetPassword_Clicked(object sender, EventArgs e) {
            ViewModel.OnSPB20ResetPasswordClicked();
            ENTRY_passphrase_spb20.Unfocus();
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
        }

        /// <summary>
        /// Same guard as login, here on IsResetPasswordEnabled, before the reset request and the
        /// keyboard dismissal.
        /// </summary>
        private void SPB20ResetPassword_Clicked(object sender, EventArgs e) {
            if (!ViewModel.IsResetPasswordEnabled)
                return;

            ViewModel.OnSPB20ResetPasswordClicked();
            ENTRY_passphrase_spb20.Unfocus();
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
        }

        private void Entry_Focused(object sender, FocusEventArgs e) {
        }

        private void Entry_Unfocused(object sender, FocusEventArgs e) {
        }

        /// <summary>
        /// Pressing return in an entry only closes its keyboard; no login or reset request is
        /// started from these handlers.
        /// </summary>
        private void ENTRY_wdualbpassword_Completed(object sender, EventArgs e) {
            ENTRY_pass_wdualb.Unfocus();
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
        }

        private void ENTRY_spb20password_Completed(object sender, EventArgs e) {
            ENTRY_pass_spb20.Unfocus();
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
        }

        private void ENTRY_spb20passphrase_Completed(object sender, EventArgs e) {
            ENTRY_passphrase_spb20.Unfocus();
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
        }
    }
}
