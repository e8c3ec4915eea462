/*
 * View model for the app's top navigation bar: it exposes a title plus flags and numbers that bind
 * buttons and layouts, each computed on demand from the shared AppState.State (current page and
 * BLE state) or from a local tap counter. Because those getters store nothing, the view only sees
 * new results when UpdateGUI_NavBar or OnTitleTapped raises property-changed notifications for
 * them. Run UpdateGUI_NavBar after the current page or BLE state changes so the title and
 * visibilities follow.
 */
namespace ralrovio
{
    public class MainVM : BaseViewModel
    {
        string title;
        public string Title
        {
            get => title;
            set => SetValue(ref title, value, nameof(Title));
        }

        /// <summary>
        /// Counts taps on the title and is never reset here, so once it passes 5 the log and data
        /// buttons stay visible for the life of this instance.
        /// </summary>
        int titleTappedCount;

        /////////////////////////////////////////////
        //// MultiLayouts visibilities  /////////////
        /////////////////////////////////////////////

        public bool IsShowDiscoveryMltVisible => AppState.State.currentView == PageCode.Realtime || AppState.State.currentView == PageCode.Statistical;
        /// <summary>
        /// These layout flags share one rule: true only while the current page is Realtime or
        /// Statistical, and false on Discovery, Settings and About.
        /// </summary>
        public bool IsShowRealtimeMltVisible => AppState.State.currentView == PageCode.Realtime || AppState.State.currentView == PageCode.Statistical;
        public bool IsShowStatisticalMltVisible => AppState.State.currentView == PageCode.Realtime || AppState.State.currentView == PageCode.Statistical;
        public bool IsShowSettingsMltVisible => AppState.State.currentView == PageCode.Realtime || AppState.State.currentView == PageCode.Statistical;



        /////////////////////////////////////////////
        //// Navigation Menu Buttons ////////////////
        /////////////////////////////////////////////

        public bool IsScanBtnVisible => AppState.State.currentView == PageCode.Discovery &&
                                        (AppState.State.bleState == BLEState.Connected ||
                                        AppState.State.bleState == BLEState.Disconnected ||
                                        AppState.State.bleState == BLEState.Undefined) &&
                                        AppState.State.bleState != BLEState.Scanning &&
                                        AppState.State.bleState != BLEState.ScanRequested;

        /// <summary>
        /// Disconnect shows only on Discovery with an active connection. The scan button above
        /// shows there in the Connected, Disconnected or Undefined states, and the stop button
        /// below takes its place during Scanning or ScanRequested.
        /// </summary>
        public bool IsDisconnectBtnVisible => AppState.State.currentView == PageCode.Discovery && AppState.State.bleState == BLEState.Connected;
        public bool IsStopBtnVisible => AppState.State.currentView == PageCode.Discovery && (AppState.State.bleState == BLEState.Scanning || AppState.State.bleState == BLEState.ScanRequested);
        public bool IsSaveBtnVisible => AppState.State.currentView == PageCode.Settings;
        public bool IsCancelBtnVisible => AppState.State.currentView == PageCode.Settings;
        /// <summary>
        /// Hidden by default: the counter starts at 0, and the sixth tap makes it 6, the first
        /// value above 5.
        /// </summary>
        public bool IsLogBtnVisible => titleTappedCount > 5;
        public bool IsDataBtnVisible => titleTappedCount > 5;
        /// <summary>
        /// The label follows whether data registration is in progress: "Export" while registering,
        /// otherwise "Register".
        /// </summary>
        public string DataBtnTxt => AppState.State.IsRegisteringData ? "Export" : "Register";
        ///////////////////////////////////////
        ////Buttons representing current view
        /// For changing their background clor
        ///////////////////////////////////////
        public int RealtimeMltState => AppState.State.currentView == PageCode.Realtime ? 1 : 0;
        /// <summary>
        /// Returns 1 for the current page and 0 otherwise, so the view can switch button
        /// backgrounds; both values are 0 on Discovery, Settings and About.
        /// </summary>
        public int StatisticalMltState => AppState.State.currentView == PageCode.Statistical ? 1 : 0;

        public MainVM()
        {
            // Title stays null until the first UpdateGUI_NavBar call.
            title = null;
        }

        /// <summary>
        /// Builds the title from the current page, then raises change notifications for every
        /// computed property, because their getters read AppState directly and would not otherwise
        /// refresh. A page value outside the five handled leaves Title unchanged but still
        /// refreshes the flags.
        /// </summary>
        public void UpdateGUI_NavBar()
        {
            if (AppState.State.currentView == PageCode.Discovery)
            {
                Title = Labels.DiscoveryPageTitle;
            }
            else if (AppState.State.currentView == PageCode.Realtime)
            {
                // When there is no device or no name, the name part is empty, so the title becomes
                // " | " followed by the page label.
                string DeviceName = string.Empty;
                if (AppState.State.ConnectedDevice != null && AppState.State.ConnectedDevice.Name != null)
                {
                    DeviceName = AppState.State.ConnectedDevice.Name;
                }
                Title = string.Format("{0} | {1}", DeviceName, Labels.RealtimePagePartialTitle);
            }
            else if (AppState.State.currentView == PageCode.Statistical)
            {
                string DeviceName = string.Empty;
                if (AppState.State.ConnectedDevice != null && AppState.State.ConnectedDevice.Name != null)
                {
                    DeviceName = AppState.State.ConnectedDevice.Name;
                }
                Title = string.Format("{0} | {1}", DeviceName, Labels.StatisticalPagePartialTitle);
            }
            else if (AppState.State.currentView == PageCode.Settings)
            {
                string DeviceName = string.Empty;
                if (AppState.State.ConnectedDevice != null && AppState.State.ConnectedDevice.Name != null)
                {
                    DeviceName = AppState.State.ConnectedDevice.Name;
                }
                Title = string.Format("{0} | {1}", DeviceName, Labels.SettingsPagePartialTitle);
            }
            else if (AppState.State.currentView == PageCode.About)
            {
                string DeviceName = string.Empty;
                // About is the only page that changes format: with a named device it shows "name |
                // partial title", otherwise the full About title alone, without the separator.
                if (AppState.State.ConnectedDevice != null && AppState.State.ConnectedDevice.Name != null)
                {
                    DeviceName = AppState.State.ConnectedDevice.Name;
                    Title = string.Format("{0} | {1}", DeviceName, Labels.AboutPagePartialTitle);
                }
                else
                {
                    Title = string.Format("{0}", Labels.AboutPageTotalTitle);
                }
            }

            OnPropertyChanged(nameof(IsShowDiscoveryMltVisible));
            OnPropertyChanged(nameof(IsShowRealtimeMltVisible));
            OnPropertyChanged(nameof(IsShowStatisticalMltVisible));
            OnPropertyChanged(nameof(IsShowSettingsMltVisible));

            OnPropertyChanged(nameof(RealtimeMltState));
            OnPropertyChanged(nameof(StatisticalMltState));

            OnPropertyChanged(nameof(IsScanBtnVisible));
            OnPropertyChanged(nameof(IsStopBtnVisible));
            OnPropertyChanged(nameof(IsDisconnectBtnVisible));
            OnPropertyChanged(nameof(IsSaveBtnVisible));
            OnPropertyChanged(nameof(IsCancelBtnVisible));
            OnPropertyChanged(nameof(IsLogBtnVisible));
            OnPropertyChanged(nameof(IsDataBtnVisible));
            OnPropertyChanged(nameof(DataBtnTxt));
        }

        /// <summary>
        /// Each tap bumps the counter and notifies only the properties that depend on it.
        /// DataBtnTxt is included so the label is current when the data button first appears.
        /// </summary>
        public void OnTitleTapped()
        {
            titleTappedCount++;
            OnPropertyChanged(nameof(IsLogBtnVisible));
            OnPropertyChanged(nameof(IsDataBtnVisible));
            OnPropertyChanged(nameof(DataBtnTxt));
        }
    }
}
