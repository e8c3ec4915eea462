/*
 * Opens the statistics page through menu item 2. The page loads the day's records from the
 * simulated device behind a waiting view, then the tests read the "ChartVoltage" line chart. They
 * check the values loaded, the cache file written to the Stats folder and that Cancel leaves no
 * file. They also cover series toggles, zoom and its reset, and SPB20 browsing of earlier days by
 * arrow and by period selector.
 */
using System;
using System.IO;
using System.Linq;
using LTest;
using Xamarin.Forms;
using Xunit;

namespace ralrovio.Tests
{
    public class StatisticsTests
    {
        static void OpenStatistics(AppHost app)
        {
            Views.Menu(app.State, 2);
            // Waiting first for the waiting view to appear keeps the next wait from passing before
            // loading has even begun. The load itself is bounded by 60.
            app.RunUntil(() => app.State.statisticalVM.WVIsVisible);
            app.RunUntil(() => !app.State.statisticalVM.WVIsVisible, 60);
        }

        [Fact]
        public void StatisticsLoadTheDaysRecordsIntoTheChartsAndCacheThem()
        {
            using (var app = new AppHost())
            {
                ConnectTests.Connect(app, "WDualB");
                var device = AppHost.Device("00:80:E1:26:00:01");
                OpenStatistics(app);

                // The chart of tensions holds the 144 records, oldest first: point 143 is record 0.
                var chart = Views.Find<LineChart>(app.State.statisticalView, c => c.StyleId == "ChartVoltage");
                var vpan = chart.Datas[0].points;
                Assert.Equal(144, vpan.Length);
                var (live, _) = device.GetRecord(0);
                // Point 143 is the newest record, record 0. Its VPan is bytes 3 and 4 of the first
                // half, high byte first, times 0.04, compared to three decimal places.
                Assert.Equal(((live[3] << 8) | live[4]) * 0.04, vpan[143].Y, 3);
                // A full load writes exactly one file to the Stats folder.
                Assert.Single(Directory.GetFiles(Path.Combine(AppHost.AppFolder, "Stats")));

                // Within 5 minutes the charts come from the cache, not from the device.
                device.SetRecord(0, new byte[17], new byte[17]);
                Views.Menu(app.State, 1);
                OpenStatistics(app);
                // The old value still shows, so the second opening used the cache.
                Assert.Equal(((live[3] << 8) | live[4]) * 0.04, chart.Datas[0].points[143].Y, 3);
            }
        }

        [Fact]
        public void CancelStopsTheLoadingAndCachesNothing()
        {
            using (var app = new AppHost())
            {
                ConnectTests.Connect(app, "WDualB");
                Views.Menu(app.State, 2);
                app.RunUntil(() => app.State.statisticalVM.WVIsVisible);
                // Cancel is pressed while loading is under way.
                app.Run(300);

                Views.Press(app.State.statisticalView, "Cancel");

                app.RunUntil(() => !app.State.statisticalVM.WVIsVisible);
                app.Run(500);
                // A cancelled load shows no error message and leaves the Stats folder empty.
                Assert.False(app.State.messageView.IsVisible);
                Assert.Empty(Directory.GetFiles(Path.Combine(AppHost.AppFolder, "Stats")));
            }
        }

        [Fact]
        public void SeriesTogglesZoomAndResetZoomActOnTheChart()
        {
            using (var app = new AppHost())
            {
                ConnectTests.Connect(app, "WDualB");
                OpenStatistics(app);
                var vm = app.State.statisticalVM.TensionChartVM;
                var chart = Views.Find<LineChart>(app.State.statisticalView, c => c.StyleId == "ChartVoltage");

                Views.Press(app.State.statisticalView, "VProd");
                // The VProd button hides series 0 of the chart but keeps its points.
                Assert.False(chart.Datas[0].isVisible);

                chart.OnScaleGesture(ScaleGestureEvent.ScaleBegin, 2f, new Point(chart.Width / 2, chart.Height / 2));
                Assert.Equal(2f, chart.Zoom);
                // A zoom of 2 puts one label between each pair, so n labels become 2n − 1, for
                // example 5 become 9.
                Assert.Equal(2 * vm.label_x_values.Length - 1, chart.LabelValuesX.Length);

                Views.Tap(Views.Find<MultiState>(app.State.statisticalView, m => m.StyleId == "MLT_reset_zoom"));
                Assert.Equal(1f, chart.Zoom);
                Assert.Equal(vm.label_x_values.Length, chart.LabelValuesX.Length);
            }
        }

        [Fact]
        public void Spb20BrowsesItsDaysWithTheArrowsAndThePeriodSelector()
        {
            using (var app = new AppHost())
            {
                ConnectTests.Connect(app, "12345");
                var device = AppHost.Device("00:80:E1:26:00:03");
                var vm = app.State.statisticalVM;
                OpenStatistics(app);
                // The SPB20 period selector offers 30 periods.
                Assert.Equal(30, vm.Periods.Count);

                // Yesterday's newest record is record 144.
                var (d0, d1) = device.GetRecord(144);
                // High byte 0x02 and low byte 0x58 make 600.
                d0[3] = 0x02; d0[4] = 0x58;         // VPan 600: 18 V
                device.SetRecord(144, d0, d1);
                Views.Tap(Views.Find<MultiState>(app.State.statisticalView, m => m.StyleId == "MLT_interval_left"));
                // The left arrow moves to period 1 and reloads; the wait ends once that load is
                // over.
                app.RunUntil(() => app.State.GetStatCurrPeriod() == 1 && !vm.WVIsVisible, 60);
                var chart = Views.Find<LineChart>(app.State.statisticalView, c => c.StyleId == "ChartVoltage");
                // Point 143 of that day's chart is record 144, so it shows the edited value.
                Assert.Equal(18, chart.Datas[0].points[143].Y, 3);

                var period = Views.Find<StackLayout>(app.State.statisticalView, s => s.StyleId == "STK_period");
                // The period label has no button; its tap recognizer is fired directly to open the
                // selector.
                period.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(period);
                Assert.Equal(0, app.State.selectorVM.ItemList.First().Id);
                Views.Choose(app, 0);
                // Choosing the first item, Id 0, reloads period 0, today.
                app.RunUntil(() => app.State.GetStatCurrPeriod() == 0 && !vm.WVIsVisible, 60);
            }
        }
    }
}
