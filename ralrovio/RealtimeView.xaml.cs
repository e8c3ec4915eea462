/*
 * Hosts a realtime display whose binding context is a RealtimeVM, passed in at construction. Gauge
 * touch events are routed by gauge id: gauge 1 starts or stops the view model's consumption
 * long-press timer, and gauges 2 and 3 forward long presses to the shared AppState battery
 * handlers. Switch toggles pass their new value to the view model.
 */
using LTest;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ralrovio
{
    public partial class RealtimeView : ContentView
    {
        public RealtimeVM ViewModel
        {
            // Yields null whenever BindingContext holds something other than a RealtimeVM.
            get { return BindingContext as RealtimeVM; }
            set { BindingContext = value; }
        }

        public RealtimeView(RealtimeVM vm)
        {
            InitializeComponent();
            // A selector picks each list item's template from two templates defined in the XAML.
            LV_values.ItemTemplate = new RealtimeTemplateSelector { ImgLblValTemplate = ValueItemTemplate, MultistatesTemplate = MultistatesItemTemplate };
            ViewModel = vm;
        }

        void Gauge_TouchesHandler(object sender, GaugeEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            switch (e.id)
            {
                case 1:
                    // A press starts the timer, and a release, long press or drag stops it.
                    if (e.evt == GaugeEvent.GAUGE_PRESS)
                    {
                        ViewModel.StartConsumptionLongPressTimer();
                    }
                    else if (e.evt == GaugeEvent.GAUGE_RELEASE
                        || e.evt == GaugeEvent.GAUGE_LONGPRESS
                        || e.evt == GaugeEvent.GAUGE_DRAG)
                    {
                        ViewModel.StopConsumptionLongPressTimer();
                    }
                    break;

                case 2:
                    // Gauge 2 triggers the battery 2 handler, while gauge 3 below triggers the
                    // battery 1 handler.
                    if (e.evt == GaugeEvent.GAUGE_LONGPRESS)
                    {
                        AppState.State.HandleBattery2Clicked();
                    }
                    break;

                case 3:
                    if (e.evt == GaugeEvent.GAUGE_LONGPRESS)
                    {
                        AppState.State.HandleBattery1Clicked();
                    }
                    break;

                default:
                    break;
            }
        }

        void TestMode_Toggled(object sender, ToggledEventArgs e)
        {
            ViewModel.OnTestModeToggled(e.Value);
        }

        void AuxPort_Toggled(object sender, ToggledEventArgs e)
        {
            ViewModel.OnAuxPortToggled(e.Value);
        }
    }
}
