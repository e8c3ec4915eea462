/*
 * Code-behind for the main page that sends button, tap and menu events to the shared
 * AppState.State object and its view models. The view model passed to the constructor becomes the
 * BindingContext, and the ViewModel property reads it back from there. Each time the page appears,
 * it shows the current view again and pads its layouts with the iOS safe-area insets. Log export
 * runs on pool threads, and its result dialogs are marshalled back to the main thread.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

using LTest;

namespace ralrovio
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Stored only in BindingContext; the getter returns null when the BindingContext is not a
        /// MainVM.
        /// </summary>
        public MainVM ViewModel
        {
            get { return BindingContext as MainVM; }
            set { BindingContext = value; }
        }

        public MainPage(MainVM vm) : base()
        {
            InitializeComponent();
            ViewModel = vm;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Runs on every appearance, not just the first, so returning to the page redraws
            // whatever view AppState last recorded.
            AppState.State.ShowView(AppState.State.currentView);

            Thickness safeAreaInsets = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(On<iOS>());
            // The top inset goes only to the menu layout and the bottom inset only to the main
            // container, so each edge is padded once; left and right go to both.
            MainMenu_Layout.Padding = new Thickness(safeAreaInsets.Left, safeAreaInsets.Top, safeAreaInsets.Right, 0);
            Main_SafeAreaContainer.Padding = new Thickness(safeAreaInsets.Left, 0, safeAreaInsets.Right, safeAreaInsets.Bottom);
        }

        // MenuButtons Handler
        void MultiState_EventsHandler(Object sender, MultiStateEventArgs e)
        {
            if (e == null) return;

            if (sender == null) return;

            // Only UpInside acts, so presses that start on a button but end outside it are
            // ignored.
            if (e.evt != MultiStateEvent.UpInside)
                return;

            // Ids 0 to 3 map to Discovery, Realtime, Statistical and Settings; any other id does
            // nothing.
            if (e.id == 0)
                AppState.State.ShowView(PageCode.Discovery);

            if (e.id == 1)
                AppState.State.ShowView(PageCode.Realtime);

            if (e.id == 2)
                AppState.State.ShowView(PageCode.Statistical);

            if (e.id == 3)
                AppState.State.ShowView(PageCode.Settings);
        }

        public void BTN_start_scan_clicked(object sender, EventArgs e)
        {
            AppState.State.StartScan();
        }

        public void BTN_stop_scan_clicked(object sender, EventArgs e)
        {
            AppState.State.StopScan();
        }

        public void BTN_disconnect_clicked(object sender, EventArgs e)
        {
            AppState.State.Disconnect();
        }

        public void BTN_settings_save_clicked(object sender, EventArgs e)
        {
            // The save runs on a pool thread and the handler returns at once without waiting for
            // it.
            Task.Run(async () =>
            {
                await AppState.State.SaveSettings();
            });
        }

        public void BTN_settings_cancel_clicked(object sender, EventArgs e)
        {
            // Back to the previous page as Save does; leaving Settings runs ExitSettingsView.
            AppState.State.ShowView(AppState.State.previousView == PageCode.Unknown ? PageCode.Realtime : AppState.State.previousView, false);
        }

        public void BTN_log_clicked(object sender, EventArgs e)
        {
            // Ask user for option:
            // - only save log file
            // - save log file and send it
            AppState.State.ShowMessageView(
                true,
                Messages.Title,
                Messages.LOGQuestion,
                Messages.LOGSave,
                OnLogSaveOnly,
                Messages.LOGSaveAndSend,
                OnLogSaveAndSend,
                bAutoHide:false
            );
        }

        private void OnLogSaveOnly()
        {
            Task.Run(async () =>
            {
                int ret = await AppState.State.ExportLogFile(false);
                // A negative result shows nothing, 0 shows the saved message, and any positive
                // value shows the error message.
                if (ret >= 0)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        AppState.State.ShowMessageView(
                            true,
                            Messages.Title,
                            ret == 0 ? Messages.LOGSaved : Messages.LOGSaveError,
                            Messages.Ok,
                            null,
                            null,
                            null,
                            true
                        );
                    });
                }
            });
        }

        private void OnLogSaveAndSend()
        {
            Task.Run(async () =>
            {
                // Blocks the pool thread for 500 ms, then runs both the export and its dialog on
                // the main thread, unlike the save-only path, which exports off the main thread.
                Thread.Sleep(500);
                Device.BeginInvokeOnMainThread(async () =>
                {
                    int ret = await AppState.State.ExportLogFile(true);
                    if (ret >= 0)
                    {
                        AppState.State.ShowMessageView(
                            true,
                            Messages.Title,
                            ret == 0 ? Messages.LOGSaved : Messages.LOGSaveError,
                            Messages.Ok,
                            null,
                            null,
                            null,
                            true
                        );
                    }
                });
            });
        }

        public void BTN_data_clicked(object sender, EventArgs e)
        {
            // One button toggles: the first press starts recording data, and a press while
            // recording exports the data file.
            if (AppState.State.IsRegisteringData)
                AppState.State.ExportDataFile();
            else
                AppState.State.StartRegisterData();
        }

        void Title_Tapped(object sender, EventArgs e)
        {
            // When the flag is off, taps on the title do nothing.
            if(AppDef.TITLE_EASTER_EGG_ENABLED == false)
                return;

            ViewModel.OnTitleTapped();
        }

        public void BTN_menu_clicked(object sender, EventArgs e)
        {
            //open menu
            AppState.State.menuVM.ShowMenu();
        }

        void MLT_startscan_eventshandler(object sender, MultiStateEventArgs e)
        {
            if (e == null) return;

            if (sender == null) return;

            if (e.evt != MultiStateEvent.UpInside)
                return;

            AppState.State.StartScan();
            // Starting a new scan also clears any wrong-PIN message left on the discovery view.
            AppState.State.discoveryVM.HideWrongPINMessage();
        }

        void MLT_menu_eventshandler(object sender, MultiStateEventArgs e)
        {
            // Unlike the other multi-state handlers, this one does not check the event type or
            // null arguments, so any event opens the menu.
            AppState.State.menuVM.ShowMenu();
            AppState.State.discoveryVM.HideWrongPINMessage();
        }

    }
}
