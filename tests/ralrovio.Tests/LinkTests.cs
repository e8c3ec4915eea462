/*
 * Covers the two ways a link ends. When the user disconnects from the top bar, the app goes back
 * to Discovery with no message. When the simulated device drops the link, the app shows the
 * DeviceDisconnected message.
 */
using Xunit;

namespace ralrovio.Tests
{
    public class LinkTests
    {
        [Fact]
        public void DisconnectFromTheTopBarReturnsToDiscoveryWithNoMessage()
        {
            using (var app = new AppHost())
            {
                ConnectTests.Connect(app, "WDualB-E");

                // NavigationTests shows that item 0 opens Discovery; Disconnect is then pressed on
                // the main page.
                Views.Menu(app.State, 0);
                Views.Press(app.State.mainPage, "Disconnect");

                app.RunUntil(() => app.State.ConnectedDevice == null);
                // The extra 300 ms gives any late message time to show before the test asserts
                // that none did.
                app.Run(300);
                Assert.Equal(PageCode.Discovery, app.State.currentView);
                Assert.False(app.State.messageView.IsVisible);
                Assert.False(app.State.menuVM.IsRealtimeItem_Enabled);

                // The Scan button shows again and lists every nearby controller anew.
                var scan = Views.MultiState(app.State.mainPage, "start_scan.png");
                // No wait is needed here, because the button is already shown once the disconnect
                // is done.
                Assert.True(Views.Shown(scan));
                Views.Tap(scan);
                Assert.Equal(BLEState.Scanning, app.State.bleState);
                app.RunUntil(() => app.State.discoveryVM.Devices.Count == 4);
            }
        }

        [Theory]
        [InlineData("12345", "00:80:E1:26:00:03")]
        [InlineData("SPB-LS", "00:80:E1:26:00:04")]
        public void ALinkTheDeviceDropsShowsDeviceDisconnected(string name, string address)
        {
            using (var app = new AppHost())
            {
                ConnectTests.Connect(app, name);

                AppHost.Device(address).DropLink();

                app.RunUntil(() => app.State.messageView.IsVisible);
                Assert.Equal(Messages.DeviceDisconnected, app.State.messageView.MessageText);
                Assert.Equal(PageCode.Discovery, app.State.currentView);
            }
        }
    }
}
