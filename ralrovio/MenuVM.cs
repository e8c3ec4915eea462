/*
 * Builds the view model behind a side menu with five items: discovery, realtime, statistical,
 * settings and about. For each item it exposes whether the item is enabled, whether its page is
 * the current one, a 0/1 state and a text colour, all read live from AppDef and AppState. These
 * getters have no backing fields, so the bound view only sees new values when UpdateGUI raises
 * change notifications, which ShowMenu does each time the menu opens. A tap sends a string index
 * 0–4 through the command; OnMenuItemTapped maps it to a page, asks AppState to show it, then
 * hides the menu.
 */
using LTest;
using System.Windows.Input;
using Xamarin.Forms;

namespace ralrovio
{
    public class MenuVM : BaseViewModel
    {

        #region Public Attributes

        // Get/Set
        public bool IsVisible { get => _IsVisible; set => SetValue(ref _IsVisible, value); }

        // Command
        public ICommand MenuItemTapped_Command { get; set; }

        // Value
        public bool IsDiscoveryItem_Enabled { get => true; }
        /// <summary>
        /// Realtime and settings are enabled in a simulated build or when AppState reports
        /// navigation as enabled; otherwise they read as disabled.
        /// </summary>
        public bool IsRealtimeItem_Enabled { get => AppDef.SIMULATED_DEVICE || AppState.State.IsNavigationEnabled(); }
        /// <summary>
        /// Statistical adds one more condition: it stays disabled while the connected device type
        /// is SPB_LS, even in a simulated build.
        /// </summary>
        public bool IsStatisticalItem_Enabled { get => (AppDef.SIMULATED_DEVICE || AppState.State.IsNavigationEnabled()) && AppState.State.GetConnectedDeviceType() != PELSALIADeviceType.SPB_LS; }
        public bool IsSettingsItem_Enabled { get => AppDef.SIMULATED_DEVICE || AppState.State.IsNavigationEnabled(); }
        public bool IsAboutItem_Enabled { get => true; }

        /// <summary>
        /// Each selection flag compares AppState's current view with one page code, so at most one
        /// item reads as selected at a time.
        /// </summary>
        public bool IsDiscoveryItem_Selected { get => AppState.State.currentView == PageCode.Discovery; }
        public bool IsRealtimeItem_Selected { get => AppState.State.currentView == PageCode.Realtime; }
        public bool IsStatisticalItem_Selected { get => AppState.State.currentView == PageCode.Statistical; }
        public bool IsSettingsItem_Selected { get => AppState.State.currentView == PageCode.Settings; }
        public bool IsAboutItem_Selected { get => AppState.State.currentView == PageCode.About; }

        /// <summary>
        /// Mirrors the enabled flag as 1 or 0; for example, RealtimeState is 0 when navigation is
        /// off and the build is not simulated.
        /// </summary>
        public int DiscoveryState { get => IsDiscoveryItem_Enabled ? 1 : 0; }
        public int RealtimeState { get => IsRealtimeItem_Enabled ? 1 : 0; }
        public int StatisticalState { get => IsStatisticalItem_Enabled ? 1 : 0; }
        public int SettingsState { get => IsSettingsItem_Enabled ? 1 : 0; }
        public int AboutState { get => IsAboutItem_Enabled ? 1 : 0; }

        /// <summary>
        /// Enabled items are drawn in white and disabled ones in light gray.
        /// </summary>
        public Color DiscoveryTextColor { get => IsDiscoveryItem_Enabled ? Color.White : Color.LightGray; }
        public Color RealtimeTextColor { get => IsRealtimeItem_Enabled ? Color.White : Color.LightGray; }
        public Color StatisticalTextColor { get => IsStatisticalItem_Enabled ? Color.White : Color.LightGray; }
        public Color SettingsTextColor { get => IsSettingsItem_Enabled ? Color.White : Color.LightGray; }
        public Color AboutTextColor { get => IsAboutItem_Enabled ? Color.White : Color.LightGray; }

        #endregion

        #region Private Attributes

        private bool _IsVisible;

        #endregion

        #region Public Methods

        // Constructor
        public MenuVM()
        {
            // The menu starts hidden until ShowMenu is called.
            IsVisible = false;
            // The command parameter is the item index passed as a string.
            MenuItemTapped_Command = new Command<string>(OnMenuItemTapped);
        }


        // Menu tapped
        private void OnMenuItemTapped(string item_id)
        {
            // A null, non-numeric or out-of-range id returns early without changing the view or
            // hiding the menu; for example, "5" or "x" leaves the menu open.
            if (item_id == null) return;
            if (!int.TryParse(item_id, out int n)) return;
            if (n < 0 || n > 4) return;
            if (n == 0)
            {
                AppState.State.ShowView(PageCode.Discovery, true);
            }
            else if (n == 1)
            {
                AppState.State.ShowView(PageCode.Realtime, true);
            }
            else if (n == 2)
            {
                AppState.State.ShowView(PageCode.Statistical, true);
            }
            else if (n == 3)
            {
                AppState.State.ShowView(PageCode.Settings, true);
            }
            else if (n == 4)
            {
                AppState.State.ShowView(PageCode.About, true);
            }

            // Reached only after a valid index has opened its page.
            HideMenu();
        }


        // Show
        public void ShowMenu()
        {
            IsVisible = true;
            // Notifications are raised after the menu becomes visible, so the opened menu shows
            // the current enabled and selected state.
            UpdateGUI();
        }

        
        // Hide
        public void HideMenu()
        {
            IsVisible = false;
        }


        // Update GUI
        public void UpdateGUI()
        {
            // Every computed property must be notified here; any property left out would keep
            // showing its old value in the view.
            OnPropertyChanged(nameof(IsDiscoveryItem_Enabled));
            OnPropertyChanged(nameof(IsRealtimeItem_Enabled));
            OnPropertyChanged(nameof(IsStatisticalItem_Enabled));
            OnPropertyChanged(nameof(IsSettingsItem_Enabled));
            OnPropertyChanged(nameof(IsDiscoveryItem_Selected));
            OnPropertyChanged(nameof(IsRealtimeItem_Selected));
            OnPropertyChanged(nameof(IsStatisticalItem_Selected));
            OnPropertyChanged(nameof(IsSettingsItem_Selected));
            OnPropertyChanged(nameof(DiscoveryState));
            OnPropertyChanged(nameof(RealtimeState));
            OnPropertyChanged(nameof(StatisticalState));
            OnPropertyChanged(nameof(SettingsState));
            OnPropertyChanged(nameof(DiscoveryTextColor));
            OnPropertyChanged(nameof(RealtimeTextColor));
            OnPropertyChanged(nameof(StatisticalTextColor));
            OnPropertyChanged(nameof(SettingsTextColor));
            OnPropertyChanged(nameof(IsAboutItem_Enabled));
            OnPropertyChanged(nameof(IsAboutItem_Selected));
            OnPropertyChanged(nameof(AboutState));
            OnPropertyChanged(nameof(AboutTextColor));
        }

        #endregion

    }
}
