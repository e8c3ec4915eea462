/*
 * Walks through the PIN panels for devices that the default PIN does not open. A WDualB-E takes a
 * typed PIN after a wrong one and keeps it for the next connect. On an SPB-20, Cancel deselects
 * the device, and a reset whose passphrase fails the check leaves the PIN unchanged.
 */
using System.IO;
using LTest;
using Xunit;

namespace ralrovio.Tests
{
    /// <summary>Devices whose PIN is 4321, not the app's default 1234 (Data/pins.json).</summary>
    public class LoginTests
    {
        [Fact]
        public void WrongPinAskedAgainThenTheTypedPinLogsInAndIsUsedNextTime()
        {
            using (var app = new AppHost("pins.json"))
            {
                var vm = app.State.discoveryVM;
                ConnectTests.TapTile(app, "WDualB-E");
                app.RunUntil(() => vm.IsWDualBEnterPasswordVisible);
                // The 500 ms run after each wait lets the exchange with the device settle before
                // the test checks files or types again.
                app.Run(500);
                // A rejected PIN is not kept as the device's PIN.
                Assert.False(File.Exists(Path.Combine(AppHost.AppFolder, "Data", "devices_data.dat")));

                var entry = Views.Find<LEntry>(app.State.loginView, e => e.StyleId == "ENTRY_pass_wdualb");
                entry.Text = "1111";
                Views.Press(app.State.loginView, "Login");
                // The panel showing again means that 1111 was refused.
                app.RunUntil(() => vm.IsWDualBEnterPasswordVisible);
                app.Run(500);

                entry.Text = "4321";
                Views.Press(app.State.loginView, "Login");
                app.RunUntil(() => app.State.currentView == PageCode.Realtime);
                // The file appears only once a PIN has been accepted.
                Assert.True(File.Exists(Path.Combine(AppHost.AppFolder, "Data", "devices_data.dat")));

                Views.Menu(app.State, 0);
                Views.Press(app.State.mainPage, "Disconnect");
                app.RunUntil(() => app.State.currentView == PageCode.Discovery);
                ConnectTests.Connect(app, "WDualB-E");
                // Connect reaches Realtime with no typing and no password message, so the stored
                // 4321 was used.
                Assert.False(vm.IsPasswordMessageVisible);
            }
        }

        [Fact]
        public void CancelOnTheSpb20PinPanelDeselectsTheDevice()
        {
            using (var app = new AppHost("pins.json"))
            {
                var vm = app.State.discoveryVM;
                ConnectTests.TapTile(app, "12345");
                app.RunUntil(() => vm.IsSPB20EnterPasswordVisible);
                app.Run(500);

                Views.Press(app.State.loginView, "Cancel");

                Assert.False(vm.IsPasswordMessageVisible);
                // Cancel takes effect at once, since no run of the main thread comes before these
                // asserts.
                Assert.Null(vm.SelDevice);
                Assert.Equal(PageCode.Discovery, app.State.currentView);
            }
        }

        [Fact]
        public void Spb20ResetWithAPassphraseThatFailsTheCheckIsRefused()
        {
            using (var app = new AppHost("pins.json"))
            {
                var vm = app.State.discoveryVM;
                ConnectTests.TapTile(app, "12345");
                app.RunUntil(() => vm.IsSPB20EnterPasswordVisible);
                app.Run(500);

                Views.Press(app.State.loginView, "Reset Password");
                // The first press only opens the reset procedure, as the assert right after it
                // shows. The second press, with the passphrase typed in, submits it.
                Assert.True(vm.IsSPB20ResetProcedureVisible);
                Views.Find<LEntry>(app.State.loginView, e => e.StyleId == "ENTRY_passphrase_spb20").Text = "AAAAAAAAAA";
                Views.Press(app.State.loginView, "Reset Password");

                app.RunUntil(() => app.State.messageView.IsVisible);
                // The refused reset leaves the simulated device's PIN at 4321.
                Assert.Equal(4321, AppHost.Device("00:80:E1:26:00:03").Pin);
            }
        }
    }
}
