using System.IO;
using System.IO.Compression;
using System.Linq;
using Xamarin.Forms;
using Xunit;

namespace ralrovio.Tests
{
    public class AboutTests
    {
        [Fact]
        public void Spb20VersionsAndTheBootloaderEntryAfterTapsOnTheVersionRow()
        {
            using (var app = new AppHost())
            {
                ConnectTests.Connect(app, "12345");
                // LinkTests pairs this address with 12345; one of its characteristics is read at
                // the end.
                var device = AppHost.Device("00:80:E1:26:00:03");
                Views.Menu(app.State, 4);
                var vm = app.State.aboutVM;
                Assert.True(vm.IsFWVersionVisible && vm.IsHWVersionVisible && vm.IsBLVersionVisible);
                Assert.NotNull(vm.AppVersionValue);

                // The version row is taken to be the first StackLayout that carries a gesture
                // recognizer. The assert after the six taps shows only that six are enough.
                var row = Views.Find<StackLayout>(app.State.aboutView, s => s.GestureRecognizers.Count > 0);
                for (int i = 0; i < 6; i++)
                    ((TapGestureRecognizer)row.GestureRecognizers[0]).SendTapped(row);
                Assert.True(vm.IsEnterBootloaderVisible);

                Views.Press(app.State.aboutView, "Enter Bootlader");
                Views.Press(app.State.messageView, Messages.Proceed);

                // After Proceed, the app drops the device and goes back to Discovery. The first
                // three bytes held by characteristic 0104 are then compared with a fixed sequence.
                app.RunUntil(() => app.State.currentView == PageCode.Discovery && app.State.ConnectedDevice == null, 20);
                Assert.Equal(new byte[] { 0x11, 0x10, 0x0F }, device.GetCharacteristic("0104").Take(3).ToArray());
            }
        }

        [Fact]
        public void SendFeedbackMailsTheZippedLogs()
        {
            using (var app = new AppHost())
            {
                app.RunUntil(() => app.State.discoveryVM.Devices.Count > 0);
                Views.Menu(app.State, 4);

                Views.Press(app.State.aboutView, "Problems? Send us a feedback!");

                // AppHost sets XDG_DATA_HOME to its data folder, and .NET on Unix uses that as the
                // local application data folder, so the outbox sits beside PELSALIA. AppHost
                // empties the outbox at start, so Single finds only this test's archive.
                var outbox = Path.Combine(Path.GetDirectoryName(AppHost.AppFolder), "Outbox");
                app.RunUntil(() => Directory.Exists(outbox) && Directory.GetFiles(outbox, "logs.zip", SearchOption.AllDirectories).Any());
                var zip = Directory.GetFiles(outbox, "logs.zip", SearchOption.AllDirectories).Single();
                using (var archive = ZipFile.OpenRead(zip))
                    Assert.NotEmpty(archive.Entries);
                Assert.Contains("Subject: Device Monitor Feedback", File.ReadAllText(Path.Combine(Path.GetDirectoryName(zip), "message.txt")));
            }
        }
    }
}
