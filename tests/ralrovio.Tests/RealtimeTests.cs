/*
 * Connects the app to a simulated device of each kind and checks the realtime screen against it.
 * Each test edits what the device serves or drives gestures on the realtime view. It then runs the
 * app loop until the view model shows the change, or reads back the bytes the app wrote to
 * characteristic "0104". Every test connects through ConnectTests.Connect before touching
 * AppHost.Device, and disposes its AppHost at the end.
 */
using System;
using System.Linq;
using LTest;
using Xamarin.Forms;
using Xunit;

namespace ralrovio.Tests
{
    public class RealtimeTests
    {
        static byte[] Bytes(string hex) => Convert.FromHexString(hex);

        /// <summary>
        /// The name picks which advertised device ConnectTests.Connect joins, and the address
        /// fetches that same simulated device. The code branches on device.Kind, not on the name.
        /// </summary>
        [Theory]
        [InlineData("WDualB", "00:80:E1:26:00:01")]
        [InlineData("WDualB-E", "00:80:E1:26:00:02")]
        [InlineData("12345", "00:80:E1:26:00:03")]
        [InlineData("SPB-LS", "00:80:E1:26:00:04")]
        public void BatteryVoltageFollowsTheDeviceEveryTwoSeconds(string name, string address)
        {
            using (var app = new AppHost())
            {
                ConnectTests.Connect(app, name);
                var device = AppHost.Device(address);

                // The battery now stands at 13.20 V (WDualB 0.02 V, SPB20 0.01 V, SPB-LS 0.08 V a step).
                if (device.Kind == "SPB-LS")
                    device.Logger[30] = 165;
                else
                {
                    // Record 0 is the newest record. The voltage sits high byte first in bytes 9
                    // and 10 of its first half. Worked numbers: 13.20 V is 660 steps of 0.02 V,
                    // written as 0x02, 0x94. For SPB20 it is 1320 steps of 0.01 V, written as
                    // 0x05, 0x28. For SPB-LS it is Logger byte 30 set to 165, since 165 × 0.08 =
                    // 13.20.
                    var (d0, d1) = device.GetRecord(0);
                    int raw = device.Kind == "SPB20" ? 1320 : 660;
                    d0[9] = (byte)(raw >> 8);
                    d0[10] = (byte)raw;
                    device.SetRecord(0, d0, d1);
                }

                // The condition compares the formatted text exactly, so both the two decimals and
                // the " V" suffix must match. The second argument bounds the wait.
                app.RunUntil(() => app.State.realtimeVM.Battery1VoltageValueTxt == "13.20 V", 5);
                // At 13.20 V the realtime view model must raise no warning text.
                Assert.Null(app.State.realtimeVM.WarningTxt);
            }
        }

        [Fact]
        public void LongPressOnABatteryGaugeChoosesTheBatteryThatCharges()
        {
            using (var app = new AppHost())
            {
                ConnectTests.Connect(app, "WDualB");
                var vm = app.State.realtimeVM;
                var device = AppHost.Device("00:80:E1:26:00:01");
                // The battery 2 gauge must be visible and report OK before the long presses mean
                // anything.
                app.RunUntil(() => vm.IsBattery2Visible && vm.IsBattery2_Ok);

                Assert.True(vm.IsProdToBatt1ProgressVisible);

                // Gauge RefId 2 moves charging to battery 2, and the app sets bit 0 of byte 15 of
                // "0104" to 1. Gauge RefId 3 moves it back, and the bit returns to 0.
                LongPress(app, Views.Find<Gauge>(app.State.realtimeView, g => g.RefId == 2));
                app.RunUntil(() => vm.IsProdToBatt2ProgressVisible && !vm.IsProdToBatt1ProgressVisible, 5);
                Assert.Equal(1, device.GetCharacteristic("0104")[15] & 1);

                LongPress(app, Views.Find<Gauge>(app.State.realtimeView, g => g.RefId == 3));
                app.RunUntil(() => vm.IsProdToBatt1ProgressVisible && !vm.IsProdToBatt2ProgressVisible, 5);
                Assert.Equal(0, device.GetCharacteristic("0104")[15] & 1);
            }
        }

        /// <summary>
        /// Touches down, lets the app run for millis, then releases inside. The hold time decides
        /// whether the press counts as long, and 3500 is passed where a longer hold is needed. A
        /// null gauge passes the Shown check, because the loop has no element to test, and then
        /// fails on OnGesture.
        /// </summary>
        static void LongPress(AppHost app, Gauge gauge, int millis = 1500)
        {
            Assert.True(Views.Shown(gauge));
            gauge.OnGesture(GestureEvent.Down, Point.Zero);
            app.Run(millis);
            gauge.OnGesture(GestureEvent.UpInside, Point.Zero);
        }

        [Fact]
        public void HoldingTheSpb20ConsumptionGaugeOpensTestModeWhichWritesItsCommand()
        {
            using (var app = new AppHost())
            {
                ConnectTests.Connect(app, "12345");
                var vm = app.State.realtimeVM;
                var device = AppHost.Device("00:80:E1:26:00:03");

                // Holding the consumption gauge (RefId 1) for 3500 ms opens the test mode view.
                LongPress(app, Views.Find<Gauge>(app.State.realtimeView, g => g.RefId == 1), 3500);
                app.RunUntil(() => vm.IsTestModeViewVisible);

                // Lamp level 5 of 7, test mode and AUX on.
                var lamp = Views.Find<FullSlider>(app.State.realtimeView);
                app.RunUntil(() => Views.Shown(lamp) && lamp.Width > 0);
                // A release at five sevenths of the slider width selects lamp level 5 of 7.
                lamp.OnGesture(GestureEvent.UpInside, new Point(lamp.Width * 5 / 7, lamp.Height / 2));
                // Each control change is written to the device behind the waiting view, so the
                // test waits for it to hide before the next change.
                app.RunUntil(() => !app.State.waitingView.IsVisible);
                Views.Find<Switch>(app.State.realtimeView, s => s.StyleId == "SW_test_mode").IsToggled = true;
                app.RunUntil(() => !app.State.waitingView.IsVisible);
                Views.Find<Switch>(app.State.realtimeView, s => s.StyleId == "SW_aux_port").IsToggled = true;
                app.RunUntil(() => !app.State.waitingView.IsVisible);

                // Byte 16 packs test mode in bit 1, the lamp level in bits 2 to 4 and AUX in bit
                // 5. Worked: 2 + (5 << 2) + 32 = 2 + 20 + 32 = 54.
                Assert.Equal((1 << 1) | (5 << 2) | (1 << 5), device.GetCharacteristic("0104")[16]);
                app.RunUntil(() => app.State.IsTestModeEnabled() && app.State.GetTestLampLevel() == 5 && app.State.IsAuxPortEnabled(), 5);

                Views.Press(app.State.realtimeView, "Done");
                app.RunUntil(() => !vm.IsTestModeViewVisible && !app.State.waitingView.IsVisible);
                // Done clears only the test mode bit that is checked here; the level and AUX bits
                // are not asserted.
                Assert.Equal(0, device.GetCharacteristic("0104")[16] & (1 << 1));
            }
        }

        [Fact]
        public void OverTemperatureAndLowBatteryShowTheirWarningsAndTheEmoticon()
        {
            using (var app = new AppHost())
            {
                ConnectTests.Connect(app, "12345");
                var vm = app.State.realtimeVM;
                var device = AppHost.Device("00:80:E1:26:00:03");
                // The over temperature warning must start at state 0, so the later change comes
                // from the flags.
                Assert.Equal(0, vm.OverTempWarningVM.CurrState);

                var (d0, d1) = device.GetRecord(0);
                // Bits 3 and 5 OR-ed in give 0x28 in byte 4 of the record's second half.
                d1[4] |= (1 << 3) | (1 << 5);       // Flag0: over temperature, low battery
                device.SetRecord(0, d0, d1);

                app.RunUntil(() => vm.OverTempWarningVM.CurrState == 1, 5);
                Assert.Equal(1, vm.LowBatteryWarningVM.CurrState);
                // With these two flags the emoticon goes to state 3, while the overload warning
                // stays at 0.
                Assert.Equal(3, vm.EmoticonVM.CurrState);
                Assert.Equal(0, vm.OverLoadWarningVM.CurrState);

                // Flag0 bit 2 alone: a 48 V system.
                d1[3] = 0;
                // Both bytes are assigned outright rather than OR-ed, so the over temperature and
                // low battery bits set above are cleared.
                d1[4] = 1 << 2;
                device.SetRecord(0, d0, d1);
                app.RunUntil(() => app.State.GetDeviceSystemType() == SystemType.System48, 5);
            }
        }
}
}
