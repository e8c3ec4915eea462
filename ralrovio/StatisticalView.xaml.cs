using LTest;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ralrovio
{
    /// <summary>
    /// Trend chart page.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StatisticalView : ContentView
    {
        /// <summary>
        /// Initialize.
        /// </summary>
        /// <param name="vm">view Model</param>
        public StatisticalView(StatisticalVM vm)
        {
            InitializeComponent();
            // Set after InitializeComponent so the bindings declared in XAML resolve against this
            // view model.
            ViewModel = vm;
        }

        /// <summary>
        /// View model.
        /// </summary>
        public StatisticalVM ViewModel
        {
            // The view model lives in BindingContext, so XAML bindings and this property always
            // see the same object.
            set { BindingContext = value; }
            // Returns null if BindingContext holds something other than a StatisticalVM, and the
            // handlers below would then throw when they call it.
            get { return BindingContext as StatisticalVM; }
        }

        /// <summary>
        /// Trend chart pagination switching event.
        /// </summary>
        /// <param name="sender">event source</param>
        /// <param name="e">event arguments</param>
        private void MLT_IntervalLeft_EventsHandler(object sender, MultiStateEventArgs e)
        {
            if (sender == null)
            {
                return;
            }

            if (e == null)
            {
                return;
            }

            // Only the release of a press inside the control pages the chart; down, move or
            // release-outside events are ignored.
            if (e.evt != MultiStateEvent.UpInside)
            {
                return;
            }

            ViewModel.OnIntervalLeftUpInside();
        }

        /// <summary>
        /// Trend chart pagination switching event.
        /// </summary>
        /// <param name="sender">event source</param>
        /// <param name="e">event arguments</param>
        private void MLT_IntervalRight_EventsHandler(object sender, MultiStateEventArgs e)
        {
            if (sender == null)
            {
                return;
            }

            if (e == null)
            {
                return;
            }

            if (e.evt != MultiStateEvent.UpInside)
            {
                return;
            }

            ViewModel.OnIntervalRightUpInside();
        }

        /// <summary>
        /// Trend Chart Time Range.
        /// </summary>
        /// <param name="sender">event source</param>
        /// <param name="e">event arguments</param>
        private void PeriodTapped(object sender, EventArgs e)
        {
            // Only taps raised by a Layout are forwarded; the layout itself is passed as the
            // command parameter so the view model can tell which range was chosen.
            Layout period = sender as Layout;
            if (period != null)
            {
                // A null command makes the tap a no-op.
                ViewModel.PeriodTappedCommand?.Execute(period);
            }
        }

        /// <summary>
        /// Reset zoom.
        /// </summary>
        /// <param name="sender">event source</param>
        /// <param name="e">event arguments</param>
        private void MLT_ResetZoom_EventsHandler(object sender, EventArgs e)
        {
            if (sender == null)
            {
                return;
            }

            if (e == null)
            {
                return;
            }

            // The index selects which of the four charts is visible: 0 voltage, 1 current, 2
            // power, 3 temperature. Any other value resets nothing.
            int idx = ViewModel.GetCurrentChart();

            if (idx == 0)
            { ChartVoltage.ResetZoom(); }
            else if (idx == 1)
            { ChartCurrent.ResetZoom(); }
            else if (idx == 2)
            { ChartPower.ResetZoom(); }
            else if (idx == 3)
            { ChartTemperature.ResetZoom(); }
        }

        /// <summary>
        /// Quit.
        /// </summary>
        /// <param name="sender">event source</param>
        /// <param name="e">event arguments</param>
        private void CancelClicked(object sender, EventArgs e)
        {
            if (sender == null)
            {
                return;
            }

            if (e == null)
            {
                return;
            }

            ViewModel.CancelClicked();
        }
    }
}
