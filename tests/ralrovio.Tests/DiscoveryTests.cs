/*
 * Checks that a scan lists the four controllers of devices.json, and that the Scan button starts
 * another scan once it is back.
 */
using System.Linq;
using Xunit;

namespace ralrovio.Tests
{
    public class DiscoveryTests
    {
        [Fact]
        public void ScanListsEveryNearbyControllerAndTheScanButtonScansAgain()
        {
            using (var app = new AppHost())
            {
                var vm = app.State.discoveryVM;
                app.RunUntil(() => vm.Devices.Count == 4);
                // Names are sorted before they are compared, so the order in which the scan finds
                // the devices does not matter.
                Assert.Equal(new[] { "SPB-20 12345", "WDualB", "WDualB-E", "WESTERN SPB-LS" }, vm.Devices.Select(d => d.Name).OrderBy(n => n));

                // The 10 s scan ends; the Scan button shows again and scans anew.
                var scan = Views.MultiState(app.State.mainPage, "start_scan.png");
                app.RunUntil(() => Views.Shown(scan), 20);
                Views.Tap(scan);
                // The state is checked right after the tap, with no run of the main thread in
                // between.
                Assert.Equal(BLEState.Scanning, app.State.bleState);
                app.RunUntil(() => vm.Devices.Count == 4);
            }
        }
    }
}
