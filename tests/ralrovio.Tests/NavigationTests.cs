/*
 * Checks navigation through the side menu before and after a login. Also checks the messages a
 * scan gives when Bluetooth or location is off, by switching the simulated Android adapter and
 * location manager.
 */
using Android.Bluetooth;
using Android.Locations;
using Xunit;

namespace ralrovio.Tests
{
    public class NavigationTests
    {
        [Fact]
        public void MenuItemsShowTheirPagesOnceADeviceIsLoggedIn()
        {
            using (var app = new AppHost())
            {
                app.RunUntil(() => app.State.discoveryVM.Devices.Count > 0);
                Views.Tap(Views.MultiState(app.State.mainPage, "menu_open.png"));
                // Before any login the Realtime item is disabled, yet item 4 still opens About.
                Assert.False(Views.Find<MenuView>(app.State.mainPage).ViewModel.IsRealtimeItem_Enabled);
                Views.TapItem(Views.Find<MenuView>(app.State.mainPage), "4");
                Assert.Equal(PageCode.About, app.State.currentView);
                Views.Menu(app.State, 0);

                ConnectTests.Connect(app, "WDualB");
                // Each pair is a menu item and the page it must show. The 300 ms run lets each
                // switch finish before the next item is chosen.
                foreach (var (item, page) in new[] { (2, PageCode.Statistical), (3, PageCode.Settings), (4, PageCode.About), (1, PageCode.Realtime), (0, PageCode.Discovery) })
                {
                    Views.Menu(app.State, item);
                    app.RunUntil(() => app.State.currentView == page);
                    app.Run(300);
                }
            }
        }

        [Fact]
        public void ScanWithBluetoothOffOrLocationOffShowsWhatToTurnOn()
        {
            using (var app = new AppHost())
            {
                var scan = Views.MultiState(app.State.mainPage, "start_scan.png");
                app.RunUntil(() => app.State.discoveryVM.Devices.Count == 4);
                // The scan is stopped and the test waits for the Scan button, so that each later
                // tap on it starts a scan, and that tap is what shows the message.
                Views.Press(app.State.mainPage, "Stop");
                app.RunUntil(() => Views.Shown(scan));

                BluetoothAdapter.DefaultAdapter.Disable();
                app.RunUntil(() => app.State.devBluetoothState == BLE.DeviceBluetoothState.Off);
                Views.Tap(scan);
                app.RunUntil(() => app.State.messageView.IsVisible);
                Assert.Equal(Messages.BluetoothOff, app.State.messageView.MessageText);
                Views.Press(app.State.messageView, app.State.messageView.OkButtonText);

                // Bluetooth is turned back on first, so only the location message is expected
                // next.
                BluetoothAdapter.DefaultAdapter.Enable();
                ((LocationManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.LocationService)).SetGpsEnabled(false);
                app.RunUntil(() => app.State.devLocationState == BLE.DeviceLocationState.Off);
                Views.Tap(scan);
                app.RunUntil(() => app.State.messageView.IsVisible);
                Assert.Equal(Messages.LocationOff, app.State.messageView.MessageText);
            }
        }
    }
}
