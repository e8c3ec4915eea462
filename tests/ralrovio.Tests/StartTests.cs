/*
 * Checks that a fresh AppHost, with no device connected, starts a BLE scan, shows the discovery
 * page and sets its main page as the application's.
 */
using Xunit;

namespace ralrovio.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartShowsTheDiscoveryPageAndScans()
        {
            using (var app = new AppHost())
            {
                app.RunUntil(() => app.State.bleState == BLEState.Scanning);

                Assert.Equal(PageCode.Discovery, app.State.currentView);
                Assert.True(app.State.discoveryView.IsVisible);
                Assert.Same(app.State.mainPage, Xamarin.Forms.Application.Current.MainPage);
            }
        }
    }
}
