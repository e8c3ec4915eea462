/*
 * Connects the app to a nearby controller by selecting its tile on the Discovery page and waiting
 * for the Realtime page. The other test classes reuse these helpers. The tests check what a login
 * enables for each kind of device.
 */
using System.Linq;
using Xamarin.Forms;
using Xunit;

namespace ralrovio.Tests
{
    public class ConnectTests
    {
        /// <summary>Waits for the scan to find the device, then taps its tile.</summary>
        internal static PELSALIADevice TapTile(AppHost app, string name)
        {
            var vm = app.State.discoveryVM;
            // Names are matched by their end because tiles carry longer names such as SPB-20
            // 12345. WDualB does not match WDualB-E, because that name ends in -E.
            app.RunUntil(() => vm.Devices.Any(d => d.Name.EndsWith(name)));
            var device = vm.Devices.First(d => d.Name.EndsWith(name));
            var tiles = Views.Find<CollectionView>(app.State.discoveryView);
            Assert.True(Views.Shown(tiles));
            // Setting SelectedItem stands in for a tap on the tile.
            tiles.SelectedItem = device;
            return device;
        }

        internal static void Connect(AppHost app, string name)
        {
            TapTile(app, name);
            app.RunUntil(() => app.State.currentView == PageCode.Realtime, 20);
        }

        [Theory]
        [InlineData("WDualB")]
        [InlineData("WDualB-E")]
        [InlineData("12345")]
        public void TileTapLogsInWithTheDefaultPinAndShowsRealtime(string name)
        {
            using (var app = new AppHost())
            {
                Connect(app, name);

                Assert.Equal(BLEState.Connected, app.State.bleState);
                Assert.True(app.State.realtimeView.IsVisible);
                Assert.True(app.State.menuVM.IsRealtimeItem_Enabled);
                Assert.True(app.State.menuVM.IsSettingsItem_Enabled);
                Assert.True(app.State.menuVM.IsStatisticalItem_Enabled);
            }
        }
    
        [Fact]
        public void SpbLsTileBondsReadsTheLoggerAndShowsRealtime()
        {
            using (var app = new AppHost())
            {
                Connect(app, "SPB-LS");

                Assert.Equal(Android.Bluetooth.Bond.Bonded, AppHost.Device("00:80:E1:26:00:04").BondState);
                Assert.True(app.State.menuVM.IsRealtimeItem_Enabled);
                // The bonded SPB-LS gets the Realtime item but, unlike the theory's devices, no
                // Statistical item.
                Assert.False(app.State.menuVM.IsStatisticalItem_Enabled);
            }
        }
    }
}
