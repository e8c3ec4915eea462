using System.Collections.Generic;
using LTest;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xunit;

namespace ralrovio.Tests
{
    public class LTestControlsTests
    {
        [Fact]
        public void TapOnMultiStateRaisesTouchesHandlerWithRefId()
        {
            var multi = new MultiState { RefId = 7 };
            var events = new List<MultiStateEventArgs>();
            multi.TouchesHandler += (s, e) => events.Add(e);

            multi.OnGesture(GestureEvent.Down, new Point(5, 5));
            multi.OnGesture(GestureEvent.UpInside, new Point(5, 5));

            Assert.Equal(new[] { MultiStateEvent.Down, MultiStateEvent.UpInside }, events.ConvertAll(e => e.evt));
            Assert.All(events, e => Assert.Equal(7, e.id));
        }

        [Fact]
        public void DisabledMultiStateTakesNoTouches()
        {
            var multi = new MultiState { IsEnabled = false };
            int raised = 0;
            multi.TouchesHandler += (s, e) => raised++;

            multi.OnGesture(GestureEvent.UpInside, new Point(5, 5));

            Assert.Equal(0, raised);
        }

        [Fact]
        public void TapOnLSwitchFlipsIsToggledAndExecutesToggled()
        {
            var received = new List<SwitchEventArgs>();
            var sw = new LSwitch { RefId = 3, Toggled = new Command<SwitchEventArgs>(received.Add) };

            // Two taps flip the switch on and back off. Each tap executes Toggled with the state
            // it has just set, so received holds true, then false.
            sw.OnGesture(GestureEvent.UpInside, new Point(1, 1));
            sw.OnGesture(GestureEvent.UpInside, new Point(1, 1));

            Assert.False(sw.IsToggled);
            Assert.Equal(2, received.Count);
            Assert.Equal(3, received[0].id);
            Assert.True(received[0].toggled);
            Assert.False(received[1].toggled);
        }

        [Fact]
        public void RoundedRectShowsBackColorInsideAndBorderColorOnItsEdge()
        {
            var rect = new RoundedRect { BackColor = Color.Red, BorderColor = Color.Blue, BorderWidth = 4, CornerRadius = 10 };
            SKColor inside = default, edge = default, corner = default;
            var canvas = (SKCanvasView)rect.Content;
            canvas.PaintSurface += (s, e) =>
            {
                using (var image = e.Surface.Snapshot())
                using (var bitmap = SKBitmap.FromImage(image))
                {
                    // On a 100 by 50 canvas, (50, 25) is the centre, (50, 1) lies inside the
                    // 4-wide top border, and (0, 0) lies outside the curve of the corner, whose
                    // radius is 10.
                    inside = bitmap.GetPixel(50, 25);
                    edge = bitmap.GetPixel(50, 1);
                    corner = bitmap.GetPixel(0, 0);
                }
            };

            // With no platform that enables it, a view does not lay out its children: the canvas
            // is given the same bounds by hand.
            rect.Layout(new Rectangle(0, 0, 100, 50));
            canvas.Layout(new Rectangle(0, 0, 100, 50));

            Assert.Equal(SKColors.Red, inside);
            Assert.Equal(SKColors.Blue, edge);
            Assert.Equal(0, corner.Alpha);
        }
    }
}
