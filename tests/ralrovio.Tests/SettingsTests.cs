/*
 * Opens the settings page through menu item 3 and finds setting view models by title, type or
 * RefId. Each test drives the controls in their list cells and then presses Save or Cancel. It
 * then compares the simulated device's characteristics, pin and logger bytes, and the app's parsed
 * device data, with what was chosen. Saves are awaited until the page is left and the waiting view
 * hides, since the writes happen behind it.
 */
using System.Linq;
using Xamarin.Forms;
using Xunit;

namespace ralrovio.Tests
{
    public class SettingsTests
    {
        static ListView OpenSettings(AppHost app)
        {
            Views.Menu(app.State, 3);
            // The null-conditional on Groups makes a list that is not yet built count as not
            // ready, so the wait continues instead of throwing.
            app.RunUntil(() => app.State.currentView == PageCode.Settings && app.State.settingsVM.Groups?.Count > 0);
            return Views.Find<ListView>(app.State.settingsView);
        }

        /// <summary>
        /// Flattens every group into one sequence of settings and takes the first of type T with
        /// that exact title. First throws when none matches, which fails the test at once.
        /// </summary>
        static T Setting<T>(AppHost app, string title) where T : SettingVM =>
            app.State.settingsVM.Groups.SelectMany(g => g).OfType<T>().First(s => s.Title == title);

        [Fact]
        public void ADropDownChoiceIsSavedToTheDeviceAndReadBack()
        {
            using (var app = new AppHost())
            {
                ConnectTests.Connect(app, "WDualB");
                var device = AppHost.Device("00:80:E1:26:00:01");
                var list = OpenSettings(app);
                var row = Setting<DropDownSettingVM>(app, SettingsFactory.BATTERY1_VNIGHT);
                // The night voltage drop-down starts on the item with Id 1.
                Assert.Equal(1, row.SelItem.Id);
                var requested = Rectangle.Zero;
                // Records the content rectangle the selector asks for, so the panel height can be
                // checked against it.
                app.State.selectorVM.OnShowContent += (s, r) => requested = r;

                Views.TapCell(Views.CellOf(list, row));
                // The panel holds the rows, the title and the paddings, counted once.
                var selector = app.State.selectorView;
                // The panel is the selector's second child; its height is read only once the
                // layout has given it a size.
                app.RunUntil(() => selector.Children.Count == 2 && selector.Children[1].Height > 0);
                var padding = Views.Find<StackLayout>(selector.Children[1]).Padding.VerticalThickness;
                // The expected height adds the requested content height, the title height and the
                // top plus bottom padding of the panel's StackLayout, each counted once. It is
                // compared to three decimal places.
                Assert.Equal(requested.Height + app.State.selectorVM.LBL_title_height + padding, selector.Children[1].Height, 3);
                // Here row index 3 holds the item whose Id is 3, as the next assert shows.
                Views.Choose(app, 3);
                Assert.Equal(3, row.SelItem.Id);

                Views.Press(app.State.mainPage, "Save");
                app.RunUntil(() => app.State.currentView == PageCode.Realtime && !app.State.waitingView.IsVisible, 30);
                // The chosen Id lands in byte 10 of characteristic "0102". The next line checks
                // that the app's own parsed copy holds the same value after the save.
                Assert.Equal(3, device.GetCharacteristic("0102")[10]);
                Assert.Equal(3, ((WDualBData)app.State.ConnectedDevice.Data).Setup_Vnight);
            }
        }
    
        /// <summary>
        /// Waits until the current page is anything other than Settings and the waiting view is
        /// hidden, with a bound of 60.
        /// </summary>
        static void SaveAndWait(AppHost app)
        {
            Views.Press(app.State.mainPage, "Save");
            app.RunUntil(() => app.State.currentView != PageCode.Settings && !app.State.waitingView.IsVisible, 60);
        }

        [Fact]
        public void ANewPinAndResetCountersAreSavedAndTheNewPinLogsInNextTime()
        {
            using (var app = new AppHost())
            {
                ConnectTests.Connect(app, "WDualB-E");
                var device = AppHost.Device("00:80:E1:26:00:02");
                var list = OpenSettings(app);

                var pin = Setting<TextFieldSettingVM>(app, SettingsFactory.OTHERS_PASSWORD);
                var entry = Views.Find<Entry>(((ViewCell)Views.CellOf(list, pin)).View);
                entry.Text = "5678";
                // The text alone is not sent; SendCompleted raises the entry's Completed event as
                // pressing return on a keyboard would.
                entry.SendCompleted();
                var reset = Setting<SwitchSettingVM>(app, SettingsFactory.OTHERS_RESETCNT);
                Views.Find<Switch>(((ViewCell)Views.CellOf(list, reset)).View).IsToggled = true;

                SaveAndWait(app);
                // The app writes the new pin to the device.
                Assert.Equal(5678, device.Pin);
                // Bytes 1 to 8 of "0104" must all be zero after the counter reset. Byte 0 is
                // skipped by the comparison.
                Assert.Equal(new byte[8], device.GetCharacteristic("0104").Skip(1).Take(8).ToArray());

                Views.Menu(app.State, 0);
                Views.Press(app.State.mainPage, "Disconnect");
                app.RunUntil(() => app.State.ConnectedDevice == null);
                // Lets the app settle after the disconnect before a new connection is started.
                app.Run(300);
                ConnectTests.Connect(app, "WDualB-E");
                // On reconnecting, the password message must stay hidden; ConnectTests.Connect
                // succeeds without a pin prompt.
                Assert.False(app.State.discoveryVM.IsPasswordMessageVisible);
            }
        }

        [Fact]
        public void APinOfZeroKeepsThePinAndStillSavesTheOtherSettings()
        {
            using (var app = new AppHost())
            {
                ConnectTests.Connect(app, "WDualB");
                var device = AppHost.Device("00:80:E1:26:00:01");
                var list = OpenSettings(app);
                Views.TapCell(Views.CellOf(list, Setting<DropDownSettingVM>(app, SettingsFactory.BATTERY1_VNIGHT)));
                Views.Choose(app, 3);
                var entry = Views.Find<Entry>(((ViewCell)Views.CellOf(list, Setting<TextFieldSettingVM>(app, SettingsFactory.OTHERS_PASSWORD))).View);
                entry.Text = "0000";
                entry.SendCompleted();

                SaveAndWait(app);
                // "0000" is not taken as a new pin, so the device keeps 1234. The night voltage
                // choice in the same save is still written.
                Assert.Equal(1234, device.Pin);
                Assert.Equal(3, device.GetCharacteristic("0102")[10]);
            }
        }

        [Fact]
        public void CancelLeavesWithoutWriting()
        {
            using (var app = new AppHost())
            {
                ConnectTests.Connect(app, "WDualB");
                var device = AppHost.Device("00:80:E1:26:00:01");
                // Snapshot of "0102" before the change, compared by content at the end.
                var before = device.GetCharacteristic("0102");
                var list = OpenSettings(app);
                Views.TapCell(Views.CellOf(list, Setting<DropDownSettingVM>(app, SettingsFactory.BATTERY1_VNIGHT)));
                Views.Choose(app, 3);

                Views.Press(app.State.mainPage, "Cancel");

                app.RunUntil(() => app.State.currentView == PageCode.Realtime);
                // Extra run time gives any late write the chance to reach the device before the
                // bytes are compared.
                app.Run(500);
                Assert.Equal(before, device.GetCharacteristic("0102"));
            }
        }

        [Fact]
        public void ARejectedPinChangeShowsAnErrorAndWritesNothingElse()
        {
            using (var app = new AppHost())
            {
                ConnectTests.Connect(app, "WDualB");
                var device = AppHost.Device("00:80:E1:26:00:01");
                // The device pin no longer matches the one the app connected with.
                device.Pin = 1111;      // changed from another tablet meanwhile
                var before = device.GetCharacteristic("0102");
                var list = OpenSettings(app);
                Views.TapCell(Views.CellOf(list, Setting<DropDownSettingVM>(app, SettingsFactory.BATTERY1_VNIGHT)));
                Views.Choose(app, 3);
                var pin = Setting<TextFieldSettingVM>(app, SettingsFactory.OTHERS_PASSWORD);
                var entry = Views.Find<Entry>(((ViewCell)Views.CellOf(list, pin)).View);
                entry.Text = "5678";
                entry.SendCompleted();

                Views.Press(app.State.mainPage, "Save");
                // The rejected pin change shows the message view.
                app.RunUntil(() => app.State.messageView.IsVisible, 60);
                Assert.Equal(1111, device.Pin);
                // The pin stays as the device had it. "0102" is unchanged as well, so the night
                // voltage chosen in the same save was not written either.
                Assert.Equal(before, device.GetCharacteristic("0102"));
            }
        }

        [Fact]
        public void SpbLsBatteryTypeLightHoursAndSelfManagementAreSentAsTriplets()
        {
            using (var app = new AppHost())
            {
                ConnectTests.Connect(app, "SPB-LS");
                var device = AppHost.Device("00:80:E1:26:00:04");
                // ToArray makes a separate copy, so later writes to Logger cannot change the
                // snapshot.
                var before = device.Logger.ToArray();
                var list = OpenSettings(app);
                // The charge voltage is bits 4-6 of Setup1 (@4: 0x25).
                var chargeVoltage = app.State.settingsVM.Groups.SelectMany(g => g).OfType<DropDownSettingVM>().First(d => d.RefId == SettingsFactory.ID_BATT1_CHARGEVOLTAGE);
                // Worked: 0x25 is 0010 0101 in binary, and bits 4 to 6 give 010, which is 2.
                Assert.Equal(2, chargeVoltage.SelItem.Id);

                var hours = app.State.settingsVM.Groups.SelectMany(g => g).OfType<LightHoursSettingVM>().First();
                var view = ((ViewCell)Views.CellOf(list, hours)).View;
                // RefId 8 is the ninth hour, since RefIds count from 0.
                var hour9 = Views.Find<LTest.MultistateShape>(view, m => m.RefId == 8);
                hour9.OnGesture(LTest.GestureEvent.UpInside, Point.Zero);
                var selfManagement = Views.Find<LTest.LSwitch>(view);
                selfManagement.OnGesture(LTest.GestureEvent.UpInside, Point.Zero);

                // The battery type: the toggle that is off (lead or lithium) turns the other off.
                var types = app.State.settingsVM.Groups.SelectMany(g => g).OfType<TogglesSettingVM>().First();
                // The switch found is the one not toggled. Tapping it turns it on and the app
                // turns the other one off, so the battery type flips whatever it was.
                var other = Views.Find<LTest.LSwitch>(((ViewCell)Views.CellOf(list, types)).View, w => !w.IsToggled);
                other.OnGesture(LTest.GestureEvent.UpInside, Point.Zero);

                SaveAndWait(app);
                // Hour 9 is in the low bytes of the program (@12) and of the reduced power (@38);
                // self management is bit 7 of Setup1 (@4), the battery type bit 7 of Setup2 (@5).
                Assert.True(before[12] != device.Logger[12] || before[38] != device.Logger[38]);
                Assert.NotEqual(before[4] & 0x80, device.Logger[4] & 0x80);
                Assert.NotEqual(before[5] & 0x80, device.Logger[5] & 0x80);
                var data = (SPBLSData)app.State.ConnectedDevice.Data;
                // The app's parsed SPB-LS data must hold the same two bytes as the device logger
                // after the save.
                Assert.Equal((device.Logger[12], device.Logger[38]), (data.ProgramL.val, data.RidottaL.val));
            }
        }

        [Fact]
        public void Spb20UserProfileHoursAreSavedToTheProfileCharacteristic()
        {
            using (var app = new AppHost())
            {
                ConnectTests.Connect(app, "12345");
                var device = AppHost.Device("00:80:E1:26:00:03");
                var list = OpenSettings(app);

                // Tapping the user profile row opens a separate view, which must be shown and laid
                // out before its sliders are touched.
                Views.TapCell(Views.CellOf(list, app.State.settingsVM.Groups.SelectMany(g => g).OfType<UserProfileSettingVM>().First()));
                app.RunUntil(() => Views.Shown(app.State.userProfileView));
                var h1 = Views.Find<LTest.FullSlider>(app.State.userProfileView, s => s.StyleId == "SLD_h1");
                app.RunUntil(() => h1.Height > 0);
                h1.OnGesture(LTest.GestureEvent.UpInside, new Point(h1.Width / 2, h1.Height * 4 / 7));   // level 3
                Assert.Equal(3f, app.State.settingsVM.H1);

                SaveAndWait(app);
                // Only the low three bits of byte 8 of "0105" hold the hour 1 level.
                Assert.Equal(3, device.GetCharacteristic("0105")[8] & 7);
            }
        }
    }
}
