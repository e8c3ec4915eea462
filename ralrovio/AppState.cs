/*
 * Holds the app-wide state as a single shared instance that builds the view models and pages, owns
 * the BLE manager and runs the scan, connect and disconnect flow. Init creates the instance, whose
 * constructor logs device and app info, prepares folders, culture and preferences, initializes the
 * BLE manager and creates the view models. InitializeGUI must then build the views before
 * CheckInitialization can pass. BLE events, two System.Timers timers and Task.Run bodies drive the
 * connection work off the UI thread, and each one switches back with
 * Device.BeginInvokeOnMainThread before touching views. The shared bleState field and
 * bNavigationEnabled track progress through scanning, connecting and disconnecting.
 */
using System;
using System.Timers;
using Xamarin.Essentials;
using Xamarin.Forms;
using BLE;
using LTest;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Threading;
using System.Collections.Generic;
using ralrovio.Interfaces;
using ralrovio.Utils;
using System.Globalization;
using System.Dynamic;
using System.Linq;
using static ralrovio.LDeviceInfo;
using Timer = System.Timers.Timer;

namespace ralrovio
{
    /// <summary>
    /// AppState manager (Singleton pattern).
    /// </summary>
    public partial class AppState
    {
        private const string TAG=nameof(AppState);

        private LDeviceInfo deviceInfo;
        private LAppInfo appInfo;

        //App Models
        public PageCode currentView;
        public PageCode previousView;
        public MainVM mainVM;
        public MenuVM menuVM;
        public DiscoveryVM discoveryVM;
        public RealtimeVM realtimeVM;
        public StatisticalVM statisticalVM;
        public SettingsVM settingsVM;
        public AboutVM aboutVM;
        public SelectorFloatingViewModel selectorVM;

        //GUI Views
        public MainPage mainPage;
        public DiscoveryView discoveryView;
        public LoginView loginView;
        public RealtimeView realtimeView;
        public StatisticalView statisticalView;
        public SettingsView settingsView;
        public UserProfileView userProfileView;
        public AboutView aboutView;
        public WaitingView waitingView;
        public MessageView messageView;
        public SelectorFloatingView selectorView;

        //bluetooth devices info
        public DeviceBluetoothState devBluetoothState;
        /// <summary>
        /// Like devBluetoothState, this is read once from the manager in InitializeBLEManager.
        /// StartScanInternal refuses to scan on Android unless location is On, and on any platform
        /// unless Bluetooth is On.
        /// </summary>
        public DeviceLocationState devLocationState;

        //BlueTooth Manager
        private bool isBluetoothManInitialized = false;
        /// <summary>
        /// True only when bleManager.Initialize returned exactly 0. A positive result leaves the
        /// manager initialized and subscribed but marks BLE as unsupported, which
        /// CheckInitialization reports as a warning.
        /// </summary>
        private bool bleSupported = false;
        private IBLEManager bleManager = null;
        private BLECharacteristic[] pelsalia_characteristics = null;
        /// <summary>
        /// One-shot 10 second timer, created lazily when a scan starts. StopScan sets it back to
        /// null, so each new scan builds a fresh timer with ScanTimer_Elapsed attached.
        /// </summary>
        private Timer scanTimer = null;
        private Timer connectTimer = null;
        /// <summary>
        /// App-level connection state, kept apart from the manager's own BTState. It moves
        /// Undefined, then Scanning, then back to Undefined for a scan. It becomes Connected on
        /// connect, Disconnecting in Disconnect, Disconnected in AbortConnection, and ScanRequested
        /// when a scan is asked for while connected.
        /// </summary>
        public BLEState bleState = BLEState.Undefined;
        ManualResetEvent DataReceivedEvent = null;
        List<(BLECharacteristic charact, byte[] data)> ReceivedDatas = null;
        const int BLE_ANSWER_TIMEOUT_INTERVAL = 10000; //10 second.

        /// <summary>
        /// Discovered devices shown in the discovery list. Each scan start clears it, and
        /// BTManager_DeviceFound or the simulation adds to it.
        /// </summary>
        public ObservableCollection<PELSALIADevice> devices = null;
        /// <summary>
        /// Set when a connection is reported. Disconnect does not clear it, so IsDeviceConnected
        /// also checks bleState.
        /// </summary>
        public PELSALIADevice ConnectedDevice;
        public PreferencesManager PreferencesMan;

        private Timer realtimeUpdateTimer;
        private CancellationTokenSource SaveTaskTokenSource;
        private Queue<UpdateStatContext> UpdateStatQueue;
        private int realtime_simulated_idx;
        private List<RealtimeSimulatedData> realtime_simulated_datas;
        private int stat_curr_period;
        /// <summary>
        /// Stays false from construction until a connection finishes its setup on the main thread.
        /// Disconnect and AbortConnection set it back to false.
        /// </summary>
        private bool bNavigationEnabled;
        private IWriteExtFilePermission wfp;
        private bool log_file_requested;
        private bool data_file_requested;
        private bool b_send_email;
        private int realtime_data_idx;

        /// <summary>
        /// The single shared instance. It is null until Init runs and again after Deinit.
        /// </summary>
        public static AppState State { get; private set; }

        /// <summary>
        /// Replaces any existing instance with a newly constructed one. Everything the constructor
        /// does, including BLE manager setup, runs again on each call.
        /// </summary>
        public static void Init()
        {
            if (State != null)
            {
                State = null;
            }
            State = new AppState(); 
        }

        public static void Deinit()
        {
            State = null;
        }

        public bool IsRegisteringData { get; set; }

        /// <summary>
        /// Lets OnAppStart start a scan automatically once only. It stays true until a start
        /// actually finds BLE ready and the state Undefined.
        /// </summary>
        private bool auto_start_scan = true;

        /// <summary>
        /// The order of steps matters. Folders exist before anything logs or saves, preferences
        /// load before the BLE manager, and the BLE manager is set up before the devices collection
        /// and view models exist. Views are not created here; InitializeGUI does that later.
        /// </summary>
        public AppState()
        {
            //create special windows folders
            CreateFolders();

            //Logs system information
            deviceInfo = new LDeviceInfo();
            deviceInfo.Log();

            //track when app is install or update
            VersionTracking.Track();

            appInfo = new LAppInfo();
            appInfo.Log();

            //ensure decimal separator is the dot.
            CultureInfo clone = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
            clone.NumberFormat.NumberDecimalSeparator = ".";
            Thread.CurrentThread.CurrentCulture= clone;

            //Load preferences
            PreferencesMan = new PreferencesManager();

            LOGUtils.Log(TAG,"Initializing App", AppDef.VerbI, AppDef.LogAppState);

            //Used in LoadTempData function.
            UpdateStatQueue = new Queue<UpdateStatContext>(OnUpdateStatRemoved);

            currentView = PageCode.Discovery;

            isBluetoothManInitialized = false;

            //BLE Manager.
            bleSupported = false;
            // bleSupported is reset just above so that a failed Initialize inside this call leaves
            // it false.
            InitializeBLEManager();
            
            //Devices.
            devices = new ObservableCollection<PELSALIADevice>();

            LOGUtils.Log(TAG,"Initializing Models", AppDef.VerbI, AppDef.LogAppState);

            //Init Models.
            mainVM = new MainVM();
            if(mainVM == null) return;
            menuVM = new MenuVM();
            if (menuVM == null) return;
            discoveryVM = new DiscoveryVM();
            if (discoveryVM == null) return;
            realtimeVM = new RealtimeVM();
            if (realtimeVM == null) return;
            statisticalVM = new StatisticalVM();
            if (statisticalVM == null) return;
            settingsVM = new SettingsVM();
            if (settingsVM == null) return;
            aboutVM = new AboutVM();
            if (aboutVM == null) return;
            selectorVM = new SelectorFloatingViewModel();
            if (selectorVM == null) return;

            LOGUtils.Log(TAG,"Models initialized", AppDef.VerbI, AppDef.LogAppState);

            // The simulation flags load canned realtime data or show a fixed warning, so the
            // realtime screens can be shown without a device.
            if (AppDef.SIMULATE_BLE_REALTIME_DATA)
            {
                LoadRealtimeSimulatedData();
            }

            if (AppDef.SIMULATE_REALTIME_WARNING)
            {
                realtimeVM.SetWarning("Warning! Read realtime failed with code: 130");
            }
            
            // Navigation stays disabled until a device connection completes.
            bNavigationEnabled = false;
        }
        /// <summary>
        /// Reports the first problem found: the BLE manager failed to initialize, BLE is
        /// unsupported, or a view model or view is missing. Views are created only in
        /// InitializeGUI, so calling this earlier always ends with the final warning.
        /// </summary>
        public void CheckInitialization()
        {
            //initialize bt manager
            if (!isBluetoothManInitialized)
            {
                ShowMessageView(true, "Error", "Cannot initialize BT Manager. Something goes wrong.", "Ok", null, null, null, true);
                return;
            }
            if (!bleSupported)
            {
                ShowMessageView(true, "Warning", "Your device will only works with SPB-LS product.", "Ok", null, null, null, true);
                return;
            }

            // bOk ends true when at least one of the listed objects is null. That is the case that
            // shows the "close the app" warning.
            bool bOk = true;
            //initialize view models and gui
            if (mainVM != null && menuVM != null && discoveryVM != null && realtimeVM != null && 
                statisticalVM != null && settingsVM != null && aboutVM != null &&
                mainPage != null && waitingView != null && messageView != null && selectorView != null && 
                discoveryView != null && loginView != null && realtimeView != null && statisticalView != null && 
                settingsView != null && userProfileView != null && aboutView != null)
            {
                bOk = false;
            }

            if (bOk)
            {
                ShowMessageView(true, "Warning", "Something goes wrong. Close the app and launch it again.", "Ok", null, null, null, true);
                return;
            }
        }
        /// <summary>
        /// Creates the root, log, statistics and data folders under the same special folder.
        /// </summary>
        private void CreateFolders ()
        {
            FileSystemUtils.CreateFolder(AppDef.ROOT_SPECIALFOLDER, AppDef.ROOT_FOLDER_NAME);
            FileSystemUtils.CreateFolder(AppDef.ROOT_SPECIALFOLDER, AppDef.LOG_FOLDER_NAME);
            FileSystemUtils.CreateFolder(AppDef.ROOT_SPECIALFOLDER, AppDef.STATS_FOLDER_NAME);
            FileSystemUtils.CreateFolder(AppDef.ROOT_SPECIALFOLDER, AppDef.DATA_FOLDER_NAME);
        }
        /// <summary>
        /// Passed to the BLE manager in Initialize so that its messages go to the app log under the
        /// "Bluetooth" tag at debug verbosity.
        /// </summary>
        private void BluetoothLogger(string to_log)
        {
            LOGUtils.Log("Bluetooth",to_log, AppDef.VerbD, AppDef.LogBLE_State);
        }
        /// <summary>
        /// Returns at once once initialization has succeeded. A failed attempt can be retried
        /// because the flag stays false. The reply list and reset event are recreated on each
        /// attempt, and the platform manager is fetched from DependencyService only on the first
        /// attempt.
        /// </summary>
        private void InitializeBLEManager()
        {
            if (isBluetoothManInitialized)
            {
                return;
            }

            LOGUtils.Log(TAG,"Initializing BT MAnager", AppDef.VerbI, AppDef.LogAppState);

            ReceivedDatas = new List<(BLECharacteristic, byte[])>();
            DataReceivedEvent = new ManualResetEvent(false);

            if (bleManager == null)
            {
                bleManager = DependencyService.Get<IBLEManager>();
                isBluetoothManInitialized = false;
            }

            // Initialize returns a negative value on failure, 0 when BLE is supported, and a
            // positive value when it is not. For example, a return of 1 sets bleSupported to false
            // but still subscribes the events and marks the manager initialized.
            int ret = bleManager.Initialize(BLEDef.BT_DEVICE_PREFIX_NAMES, BluetoothLogger);
            if (ret < 0)
            {
                isBluetoothManInitialized = false;
                LOGUtils.Log(TAG, "Error in initialize ble manager ", AppDef.VerbE, AppDef.LogAppState);
                return;
            }

            bleSupported = (ret == 0);
            LOGUtils.Log(TAG,(bleSupported ? "BLE supported" : "BLE not supported"), 
                        (bleSupported ? AppDef.VerbI : AppDef.VerbW),AppDef.LogAppState);

            devBluetoothState = bleManager.GetDeviceBluetoothState();
            devLocationState = bleManager.GetDeviceLocationState();

            // Events are subscribed only after a non-negative Initialize result, so a failed
            // initialization leaves no handlers attached.
            bleManager.BT_DeviceFound += BTManager_DeviceFound;
            bleManager.BT_Connected += BTManager_Connected;
            bleManager.BT_Disconnected += BTManager_Disconnected;
            bleManager.BT_ReceivedData += BTManager_ReceivedData;
            bleManager.DeviceBluetoothStateChanged += BTManager_DeviceBluetoothStateChanged;
            bleManager.DeviceLocationStateChanged += BTManager_DeviceLocationStateChanged;

            bleState = BLEState.Undefined;

            LOGUtils.Log(TAG,"BT Manager initialized.", AppDef.VerbI, AppDef.LogAppState);

            // Set last, so a failure in any earlier step leaves it false and a later call can run
            // the whole setup again.
            isBluetoothManInitialized = true;
        }
        /// <summary>
        /// Builds every page and overlay from the view models made in the constructor and attaches
        /// them to the main page's grids. It must run after the constructor and before
        /// CheckInitialization or any ShowView call.
        /// </summary>
        public void InitializeGUI()
        {
            LOGUtils.Log(TAG, "Initialize GUI", AppDef.VerbI, AppDef.LogAppState);

            mainPage = new MainPage(mainVM);
            if(mainPage == null) return;

            //menu
            MenuView menuView = new MenuView(menuVM);
            if(menuView == null) return;

            //waiting
            waitingView = new WaitingView();
            if(waitingView == null) return;

            //message
            messageView = new MessageView();
            if(messageView == null) return;

            //selector
            selectorView = new SelectorFloatingView();
            if(selectorView == null) return;
            // The floating selector uses the view model created in the constructor rather than one
            // of its own.
            selectorView.ViewModel = selectorVM;
            //SelectableItem setting.
            SelectableItem.DefaultBackgroundColor = Color.WhiteSmoke;
            SelectableItem.DisabledBackgroundColor = Color.LightGray;
            SelectableItem.SelectedBackgroundColor = Color.LightGray;
            SelectableItem.DefaultTextColor = Color.DarkGray;
            SelectableItem.DisabledTextColor = Color.Gray;
            SelectableItem.SelectedTextColor = Color.Black;
            // The font sizes scale by the larger of the two device scale factors. With ScaleH 1.25
            // and ScaleW 1.0, the default size is 20 and the selected size is 22.5.
            SelectableItem.DefaultFontSize = 16 * Math.Max(DeviceSpecificDef.ScaleH,DeviceSpecificDef.ScaleW);
            SelectableItem.SelectedFontSize = 18 * Math.Max(DeviceSpecificDef.ScaleH,DeviceSpecificDef.ScaleW);

            //discovery
            discoveryView = new DiscoveryView(discoveryVM);
            if(discoveryView == null) return;

            //discovery.login
            loginView = new LoginView(discoveryVM);
            if(loginView == null) return;

            //realtime
            realtimeView = new RealtimeView(realtimeVM);
            if(realtimeView == null) return;

            //statistical
            statisticalView = new StatisticalView(statisticalVM);
            if(statisticalView == null) return;

            //settings
            settingsView = new SettingsView(settingsVM);
            if(settingsView == null) return;

            // The profile view shares settingsVM with SettingsView, just as LoginView shares
            // discoveryVM with DiscoveryView, so edits in either view of a pair act on the same
            // data.
            userProfileView = new UserProfileView(settingsVM);
            if(userProfileView == null) return;

            //about
            aboutView = new AboutView(aboutVM);
            if(aboutView == null) return;

            //pages
            mainPage.Main_SafeAreaContainer.Children.Add(discoveryView, 0, 0);
            mainPage.Main_SafeAreaContainer.Children.Add(realtimeView, 0, 0);
            mainPage.Main_SafeAreaContainer.Children.Add(statisticalView, 0, 0);
            mainPage.Main_SafeAreaContainer.Children.Add(settingsView, 0, 0);
            mainPage.Main_SafeAreaContainer.Children.Add(aboutView, 0, 0);

            //overlays, the last added is on top.
            mainPage.MainContainer.Children.Add(userProfileView, 0, 1);
            mainPage.MainContainer.Children.Add(loginView, 0, 1);
            mainPage.MainContainer.Children.Add(selectorView, 0, 1);
            mainPage.MainContainer.Children.Add(waitingView, 0, 1);
            mainPage.MainContainer.Children.Add(messageView, 0, 1);
            // Use RowSpan.
            mainPage.MainContainer.Children.Add(menuView, 0, 1, 0, 2);

            LOGUtils.Log(TAG, "GUI initialized.", AppDef.VerbI, AppDef.LogAppState);
        }

        public void OnAppCreated()
        {
        }

        /// <summary>
        /// Detaches the device, connect, disconnect and data handlers, then drops any active or
        /// pending connection. Disconnect returns without doing anything unless a device is
        /// connected or connecting.
        /// </summary>
        public void OnAppWillTerminate ()
        {
            if (bleManager != null)
            {
                bleManager.BT_DeviceFound -= BTManager_DeviceFound;
                bleManager.BT_Connected -= BTManager_Connected;
                bleManager.BT_Disconnected -= BTManager_Disconnected;
                bleManager.BT_ReceivedData -= BTManager_ReceivedData;

                Disconnect(true);
            }
        }
        /// <summary>
        /// Auto-scan happens at most once. It needs the auto_start_scan flag still set, BLE
        /// reported ready, and no scan or connection under way (bleState Undefined).
        /// </summary>
        public void OnAppStart(bool ble_ready)
        {
            LOGUtils.Log("App", "OnAppStart", AppDef.VerbD,AppDef.LogAppState);

            bool ble_ok = ble_ready;
            //Ios bug fix.
            //the ble state notification in some ios device didnt fire when starting the app.
            if (Device.RuntimePlatform == Device.iOS && devBluetoothState == DeviceBluetoothState.On)
            {
                ble_ok = true;
            }

            // If BLE is not ready at the first start, the flag stays set, so a later OnAppStart
            // can still trigger the scan.
            if (auto_start_scan && ble_ok && 
                bleState == BLEState.Undefined)
            {
                auto_start_scan = false;
                StartScan();
            }
        }

        /// <summary>
        /// Only an active scan is stopped when the app stops. A connection is left as it is.
        /// </summary>
        public void OnAppStop ()
        {
            LOGUtils.Log("App", "OnAppStop", AppDef.VerbD,AppDef.LogAppState);
            if (bleState == BLEState.Scanning)
            {
                StopScan();
            }
        }

        /// <summary>
        /// Mirrors the real scan start without the BLE manager. It clears the list, sets Scanning
        /// and starts the one-shot timer, whose StopScan call adds a fake device after 10 seconds.
        /// The result is always Success.
        /// </summary>
        public ErrorCode SimulateDiscovery()
        {
            ErrorCode ret = ErrorCode.Unknown;

            LOGUtils.Log(TAG,"SimulateDiscovery", AppDef.VerbI,AppDef.LogBLE_State);

            devices.Clear();

            bleState = BLEState.Scanning;

            // The timer is AutoReset false, so it fires once, 10000 ms after Start.
            if (scanTimer == null)
            {
                scanTimer = new Timer();
                scanTimer.AutoReset = false;
                scanTimer.Interval = 10000;
                scanTimer.Elapsed += ScanTimer_Elapsed;
            }
            if (scanTimer != null)
            {
                LOGUtils.Log(TAG,"Starting Scan Timer", AppDef.VerbD,AppDef.LogBLE_State);
                scanTimer.Start();
            }

            UpdateGUI_Discovery();
            UpdateGUI_Menu();

            ret = ErrorCode.Success;

            Device.BeginInvokeOnMainThread(() => {
                if (ret == ErrorCode.BLEPermissionNeeded)
                {
                    ShowMessageView(true, Messages.Title, Messages.NeedPermissions, Messages.Ok, null, null, null, true);
                    return;
                }
                if (ret == ErrorCode.BLELocationDisabled)
                {
                    ShowMessageView(true, Messages.Title, Messages.LocationOff, Messages.Ok, null, null, null, true);
                    return;
                }
                if (ret == ErrorCode.BLEBluetoothDisabled)
                {
                    ShowMessageView(true, Messages.Title, Messages.BluetoothOff, Messages.Ok, null, null, null, true);
                    return;
                }
            });

            return ret;
        }

        /// <summary>
        /// Adds one fake device whose name and Bluetooth version depend on the simulation flags. It
        /// skips CheckName and refreshes the discovery list.
        /// </summary>
        public ErrorCode SimulateDeviceFound()
        {
            LOGUtils.Log(TAG, "SimulateDeviceFound", AppDef.VerbI, AppDef.LogBLE_State);

            if (AppDef.SIMULATE_BUG_53)
            {
                BLEDevice ble_device = new BLEDevice("WDualB", "mymac", BluetoothVersion.LowEnergy, false, false);
                PELSALIADevice pelsalia_device = new PELSALIADevice(ble_device);
                devices.Add(pelsalia_device);
            }
            else if (AppDef.SIMULATE_BUG_58)
            {
                BLEDevice ble_device = new BLEDevice("SPB-LS", "mymac", BluetoothVersion.Classic, false, false);
                PELSALIADevice pelsalia_device = new PELSALIADevice(ble_device);
                devices.Add(pelsalia_device);
            }
            else
            {
                BLEDevice ble_device = new BLEDevice("SPB20", "mymac", BluetoothVersion.LowEnergy, false, false);
                PELSALIADevice pelsalia_device = new PELSALIADevice(ble_device);
                devices.Add(pelsalia_device);
            }


            UpdateGUI_Discovery();

            return ErrorCode.Success;
        }

        /// <summary>
        /// Marks the given device connected at once and then does, on the main thread, the same
        /// final UI steps as a real connection. Unlike BTManager_Connected, it skips login and
        /// characteristic reads and always updates the statistics view.
        /// </summary>
        public ErrorCode SimulateConnectDevice(PELSALIADevice device)
        {
            ShowWaitingView (true, Messages.LoadingRealtimeInfo); 

            ConnectedDevice = device;
            bleState = BLEState.Connected;

            _ = Task.Run(async () =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ShowWaitingView (false); 
                
                    bNavigationEnabled = true;

                    if(realtimeVM != null)
                    {
                        realtimeVM.UpdateListViewItems();
                    }

                    if (statisticalVM != null)
                    {
                        statisticalVM.UpdateAvailablePeriod();
                        statisticalVM.LoadEmptyDatas();
                    }

                    ShowView(PageCode.Realtime, true);
                });
            });

            return ErrorCode.Success;
        }

        /// <summary>
        /// Both conditions are required. A device kept in ConnectedDevice while bleState is
        /// Disconnecting, for example, reports false.
        /// </summary>
        public bool IsDeviceConnected()
        {
            if (ConnectedDevice == null)
            {
                return false;
            }
            
            if (bleState == BLEState.Connected)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Public scan entry point. In simulation it goes to SimulateDiscovery. If a device is
        /// connected, it disconnects and records ScanRequested instead of scanning right away.
        /// Otherwise StartScanInternal does the checks and starts the scan. Success is returned
        /// even when StartScanInternal reports a problem, because that problem is shown to the user
        /// as a message instead.
        /// </summary>
        public ErrorCode StartScan()
        {
            ErrorCode ret = ErrorCode.Unknown;

            if (AppDef.SIMULATED_DEVICE)
            {
                return SimulateDiscovery();
            }

            LOGUtils.Log(TAG,"StartScan", AppDef.VerbI,AppDef.LogBLE_State);

            if (bleManager == null)
            {
                ret = ErrorCode.NullObject;
                LOGUtils.Log(TAG,"Start Scan - ble manager is null", AppDef.VerbE,AppDef.LogBLE_State);
                return ret;
            }

            if (bleManager.GetBLEState() == BTState.Scanning)
            {
                ret = ErrorCode.Success;
                LOGUtils.Log(TAG,"Start Scan - already scanning", AppDef.VerbW,AppDef.LogBLE_State);
                return ret;
            }

            // No scan is started on this path; bleState is left at ScanRequested after the
            // disconnect request.
            if (ConnectedDevice != null && bleState == BLEState.Connected)
            {
                Disconnect(true); //reset device selection in discovery view.
                bleState = BLEState.ScanRequested;
            }
            else
            {
                StartScanInternal();
            }

            UpdateGUI_Menu();

            ret = ErrorCode.Success;

            return ret;
        }
        /// <summary>
        /// Runs the permission, location and Bluetooth checks in that order, stopping at the first
        /// failure, then asks the manager to scan for the two service UUIDs. The outcome code
        /// decides which message, if any, is shown on the main thread.
        /// </summary>
        private ErrorCode StartScanInternal()
        {
            ErrorCode ret = ErrorCode.Unknown;

            LOGUtils.Log(TAG,"StartScanInternal", AppDef.VerbI,AppDef.LogBLE_State);

            // The list is cleared before the null and already-scanning checks, so even a call that
            // returns early empties the discovery list.
            devices.Clear();

            if (bleManager == null)
            {
                ret = ErrorCode.NullObject;
                LOGUtils.Log(TAG,"Start Scan - ble manager is null", AppDef.VerbE,AppDef.LogBLE_State);
                return ret;
            }

            if (bleManager.GetBLEState() == BTState.Scanning)
            {
                ret = ErrorCode.Success;
                LOGUtils.Log(TAG,"Start Scan - already scanning", AppDef.VerbW,AppDef.LogBLE_State);
                return ret;
            }

            // check permissions location
            if (Device.RuntimePlatform == Device.Android)
            {
                // Android checks permission first and then the location state. If the permission
                // service is unavailable, the permission check is skipped and only the location
                // state is tested.
                IPermission perm_service = DependencyService.Get<IPermission>();
                if (perm_service != null && !perm_service.CheckLocationPermission())
                {
                    ret = ErrorCode.BLEPermissionNeeded;
                }
                else if (devLocationState != DeviceLocationState.On)
                {
                    ret = ErrorCode.BLELocationDisabled;
                    LOGUtils.Log(TAG, "Start Scan - location disabled", AppDef.VerbI, AppDef.LogBLE_State);
                }
            }

            // ret is still Unknown only if no Android check failed. On other platforms it is
            // always Unknown here.
            if (ret == ErrorCode.Unknown)
            {
                // check bluetooth
                if (devBluetoothState != DeviceBluetoothState.On)
                {
                    ret = ErrorCode.BLEBluetoothDisabled;
                    LOGUtils.Log(TAG,"Start Scan - bluetooth disabled", AppDef.VerbI,AppDef.LogBLE_State);
                }
                else
                {
                    int ble_ret = bleManager.StartScan(new string[] { BLEDef.BLE_WESTERN_SERVICE_UUID, BLEDef.BLE_1800_SERVICE_UUID });
                    // A positive manager result is an error. 1 maps to Bluetooth disabled and 2 to
                    // location disabled. Any other positive value leaves ret Unknown, so no
                    // message is shown. Zero or negative counts as a started scan.
                    if (ble_ret > 0)
                    {
                        LOGUtils.Log(TAG,"Start Scan - error " + ble_ret.ToString(), AppDef.VerbE,AppDef.LogBLE_State);

                        if (ble_ret == 1)
                        {
                            ret = ErrorCode.BLEBluetoothDisabled;
                        }
                        else if (ble_ret == 2)
                        {
                            ret = ErrorCode.BLELocationDisabled;
                        }
                    }
                    else
                    {
                        bleState = BLEState.Scanning;

                        if (scanTimer == null)
                        {
                            scanTimer = new Timer();
                            scanTimer.AutoReset = false;
                            scanTimer.Interval = 10000;
                            scanTimer.Elapsed += ScanTimer_Elapsed;
                        }
                        if (scanTimer != null)
                        {
                            LOGUtils.Log(TAG,"Starting Scan Timer", AppDef.VerbD,AppDef.LogBLE_State);
                            scanTimer.Start();
                        }

                        UpdateGUI_Discovery();
                        UpdateGUI_Menu();

                        ret = ErrorCode.Success;
                    }
                }
            }

            // Scan starts can come from timer or background threads, so the message view is shown
            // via the main thread. Success and Unknown show nothing.
            Device.BeginInvokeOnMainThread(() => {
                if (ret == ErrorCode.BLEPermissionNeeded)
                {
                    ShowMessageView(true, Messages.Title, Messages.NeedPermissions, Messages.Ok, null, null, null, true);
                    return;
                }
                if (ret == ErrorCode.BLELocationDisabled)
                {
                    ShowMessageView(true, Messages.Title, Messages.LocationOff, Messages.Ok, null, null, null, true);
                    return;
                }
                if (ret == ErrorCode.BLEBluetoothDisabled)
                {
                    ShowMessageView(true, Messages.Title, Messages.BluetoothOff, Messages.Ok, null, null, null, true);
                    return;
                }
            });

            return ret;
        }

        /// <summary>
        /// Runs on a System.Timers thread pool thread 10 seconds after the scan started, not on the
        /// UI thread.
        /// </summary>
        private void ScanTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            StopScan();
        }

        /// <summary>
        /// Fires on a timer thread when a connection attempt takes too long. It resets the
        /// connection state and selection first, then hides the waiting view and reports the error
        /// on the main thread.
        /// </summary>
        private void ConnectTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            AbortConnection();

            Device.BeginInvokeOnMainThread(() =>
            {
                ShowWaitingView(false);
                ShowMessageView(true, Messages.TitleError, Messages.ConnectionError, Messages.Ok, null, null, null, true);
            });
        }

        /// <summary>
        /// Ends a scan whether the timer or the user triggers it. In simulation it also produces
        /// the fake discovered device. The timer reference is always dropped so the next scan
        /// creates a new one.
        /// </summary>
        public void StopScan()
        {
            //simulazione
            if (AppDef.SIMULATED_DEVICE)
            {
                if(scanTimer != null)
                {
                    scanTimer.Stop();
                }
                scanTimer = null;
                bleState = BLEState.Undefined;
                
                SimulateDeviceFound();

                UpdateGUI_Menu();

                return;
            }

            LOGUtils.Log(TAG,"Stop Scan", AppDef.VerbI,AppDef.LogBLE_State);

            if (scanTimer != null)
            {
                scanTimer.Stop();
            }
            scanTimer = null;

            // bleState goes back to Undefined only if the manager itself was still scanning;
            // otherwise the state is left unchanged.
            if (bleManager != null && bleManager.GetBLEState() == BTState.Scanning)
            {
                bleManager.StopScan();
                bleState = BLEState.Undefined;
                
            }
            
            UpdateGUI_Menu();
        }

        /// <summary>
        /// Adds each named device that passes CheckName in non-access-gen mode to the list and
        /// refreshes the discovery view. Devices with no name are ignored. Nothing here prevents
        /// the same device from being added twice.
        /// </summary>
        private void BTManager_DeviceFound (object sender, BLEDevice e)
        {
            if (e == null)
            {
                return;
            }

            LOGUtils.Log(TAG,"Device found " + e.Name, AppDef.VerbI,AppDef.LogAppState);

            if (CheckName(e.Name, false) == true)
            {
                PELSALIADevice pelsalia_device = new PELSALIADevice (e);
                
                devices.Add(pelsalia_device);
                
                UpdateGUI_Discovery();
            }
        }

        /// <summary>
        /// Case-insensitive name filter. The two exact WDUALB names and any name containing the
        /// SPB-LS prefix always pass. In access-gen mode a name containing the SPB20 name also
        /// passes. Otherwise the name must be exactly five characters that parse as an Int32:
        /// "12345" and "-1234" pass, while "1234" and "AB123" fail.
        /// </summary>
        private bool CheckName(string device_name, bool access_gen)
        {
            if (string.IsNullOrEmpty(device_name))
            {
                return false;
            }
            
            //wdualbe type discovered upon ble web based bug[90]
            if (device_name.ToLower().CompareTo(BLEDef.BLE_WDUALBE_NAME.ToLower()) == 0)
            {
                return true;
            }

            if (device_name.ToLower().CompareTo(BLEDef.BLE_WDUALB_NAME.ToLower()) == 0)
            {
                return true;
            }

            //spb-ls
            if (device_name.ToLower().Contains(BLEDef.PREFIX_BT_SPBLS_NAME.ToLower()))
            {
                return true;
            }

            // access_gen is true when checking the generic access name read after connecting, and
            // false for advertised names during discovery.
            if (access_gen)
            {
                //spb20 (access gen)
                if (device_name.ToLower().Contains(BLEDef.ACCESSGEN_BLE_SPB20_NAME.ToLower()))
                {
                    return true;
                }
            }
            else
            {
                // The length test runs first, so only five-character names reach the numeric
                // parse.
                if (device_name.Length != 5)
                {
                    return false;
                }
                //wdualb and wdualbe
                try
                {
                    if (Int32.TryParse(device_name, out int result))
                    {
                        return true;
                    }

                }
                catch (Exception)
                {
                    //wrong format
                }
            }

            return false;
        }

        /// <summary>
        /// Acts only when a manager exists, a device is set and the state is Connected or
        /// Connecting; otherwise it returns false and changes nothing. It shows the discovery page,
        /// sets Disconnecting and asks the manager to disconnect. The final state change is left to
        /// the disconnect event.
        /// </summary>
        public bool Disconnect(bool bResetSelection = true)
        {
            if (bleManager == null)
            {
                return false;
            }

            if (ConnectedDevice == null)
            {
                return false;
            }

            if (bleState != BLEState.Connected && bleState != BLEState.Connecting)
            {
                return false;
            }
            
            LOGUtils.Log(TAG,"Disconnect", AppDef.VerbI, AppDef.LogBLE_State);
            
            //reset discovery view, remove checkbox.
            if (bResetSelection)
            {
                foreach (PELSALIADevice d in devices)
                {
                    // Only the first selected device is unchecked; the loop stops at it.
                    if (d.Selected)
                    {
                        d.Selected = false;
                        break;
                    }
                }
            }

            ShowView(PageCode.Discovery, true);

            bleState = BLEState.Disconnecting;

            bleManager.Disconnect();

            bNavigationEnabled = false;
            
            return true;
        }

        /// <summary>
        /// Unlike Disconnect, this has no device or state precondition. It goes straight to
        /// Disconnected and always clears the first selected device before asking the manager to
        /// disconnect.
        /// </summary>
        private bool AbortConnection()
        {
            if (bleManager == null)
            {
                return false;
            }

            LOGUtils.Log(TAG,"AbortConnection", AppDef.VerbI, AppDef.LogBLE_State);
            
            //reset discovery view, remove checkbox.
            foreach (PELSALIADevice d in devices)
            {
                if (d.Selected)
                {
                    d.Selected = false;
                    break;
                }
            }

            bleState = BLEState.Disconnected;

            bleManager.Disconnect();

            bNavigationEnabled = false;

            return true;
        }

        /// <summary>
        /// Handles the manager's connection event. It stops the connection watchdog, marks the
        /// device connected, then on a pool thread runs these steps in order: an optional SPB20
        /// password change, a generic access name check for Low Energy devices, login for any type
        /// except SPB-LS, and a read of all characteristics. The UI is finished on the main thread.
        /// args.Item2 is passed through to BLE_Login.
        /// </summary>
        private void BTManager_Connected(object sender, (BLEDevice, bool) args)
        {
            StopConnectionWatchdog();

            // A null device in the event counts as a failed connection. The connection is reset
            // and an error is shown.
            if (args.Item1 == null)
            {
                OnStartupConnectionError();
                return;
            }

            LOGUtils.Log (TAG, "Device Connected " + args.Item1.Name, AppDef.VerbI, AppDef.LogBLE_State);

            // The waiting view stays up until the background sequence finishes or reports an
            // error.
            ShowWaitingView(true, Messages.LoadingRealtimeInfo); 

            ConnectedDevice = new PELSALIADevice (args.Item1);
            bleState = BLEState.Connected;

            _ = Task.Run(async () => 
            {
                ErrorCode ret = ErrorCode.Unknown;

                // The password step runs only for SPB20 devices with a non-empty passphrase
                // entered. It needs both the view model's validation and CheckPassphraseSPB20 to
                // pass.
                if (ConnectedDevice != null && ConnectedDevice.DeviceType == PELSALIADeviceType.SPB20 && discoveryVM != null && !string.IsNullOrEmpty(discoveryVM.PassphraseText))
                {
                    string passphrase = discoveryVM.PassphraseText;
                    LOGUtils.Log(TAG, "Change Password", AppDef.VerbI, AppDef.LogAppState);

                    if (discoveryVM.IsPassphraseValid() == false)
                    {
                        ret = ErrorCode.BLEInvalidPassphrase;
                        LOGUtils.Log(TAG, "Change Password Error", AppDef.VerbE, AppDef.LogAppState);
                    }
                    else if (CheckPassphraseSPB20(passphrase) == false)
                    {
                        ret = ErrorCode.BLEInvalidPassphrase;
                        LOGUtils.Log(TAG, "Change Password Error", AppDef.VerbE, AppDef.LogAppState);
                    }
                    else
                    {
                        if (ushort.TryParse("1234", out var new_pass))
                        {
                            ret = await BLE_ChangePassword(0, new_pass);

                            // The new value is stored only after the device accepts the change.
                            // Any other result of the change, apart from an invalid passphrase,
                            // lets the sequence continue.
                            if (ret == ErrorCode.Success)
                            {
                                //Need to wait the device reset.
                                SaveConnectedDevicePassword(new_pass);
                                Thread.Sleep(1000);
                            }
                        }
                        else
                        {
                            ret = ErrorCode.BLEInvalidPassphrase;
                            LOGUtils.Log(TAG, "Change Password Error", AppDef.VerbE, AppDef.LogAppState);
                        }
                    }
                }

                // Only an invalid passphrase stops the sequence here; the error is reported on the
                // main thread.
                if (ret == ErrorCode.BLEInvalidPassphrase) 
                {
                    Device.BeginInvokeOnMainThread(() => {
                        OnChangePassphraseError();
                    });
                    return; 
                }

                //Checks if version can be connected or not. (Bug 90)
                if (ConnectedDevice.BTVersion == BluetoothVersion.LowEnergy)
                {
                    // If reading the generic access name fails or the name comes back empty, the
                    // device is not rejected. ret is later overwritten by the login or
                    // characteristic read result.
                    string access_gen = null;
                    (ErrorCode lret, string generic_access_dev_name) = await BLE_GetGenericAccessName();
                    ret = lret;
                    access_gen = generic_access_dev_name;

                    // The name read from the device is checked in access-gen mode, which also
                    // accepts names containing the SPB20 name.
                    if (ret == ErrorCode.Success && !string.IsNullOrEmpty(access_gen))
                    {
                        if (CheckName(access_gen, true) == false)
                        {
                            LOGUtils.Log(TAG, "Unsupported device error " + ret.ToString(), AppDef.VerbE, AppDef.LogBLE_State);

                            Device.BeginInvokeOnMainThread(() => {
                                OnNotSupportedDeviceError(ret);
                            });

                            return;
                        }
                    }
                }

                // SPB-LS devices skip login. Every other type must log in successfully, or the
                // error is reported and the sequence stops.
                if (ConnectedDevice.DeviceType != PELSALIADeviceType.SPB_LS)
                {
                    ErrorCode lret = await BLE_Login(args.Item2);
                    ret = lret;
                    if (ret != ErrorCode.Success)
                    {
                        LOGUtils.Log(TAG, "Login error " + ret.ToString(), AppDef.VerbE, AppDef.LogBLE_State);

                        Device.BeginInvokeOnMainThread(() => {
                            OnLoginError(ret);
                        });
                        return;
                    }
                }

                ErrorCode lre = await ReadAllCharacteristics();
                ret = lre;
                // A failed characteristic read is only logged. Navigation is still enabled and the
                // realtime view still opens.
                if (ret != ErrorCode.Success)
                {
                    LOGUtils.Log(TAG, "ReadAllCharacteristics error " + ret.ToString(), AppDef.VerbW, AppDef.LogBLE_State);
                }

                // All UI updates happen together on the main thread after the background steps.
                // Statistics are prepared only for types other than SPB-LS.
                Device.BeginInvokeOnMainThread(() => {

                    bNavigationEnabled = true;
                    ShowWaitingView(false);

                    if (realtimeVM != null)
                    {
                        realtimeVM.UpdateListViewItems();
                    }

                    if (statisticalVM != null && ConnectedDevice.DeviceType != PELSALIADeviceType.SPB_LS)
                    {
                        statisticalVM.UpdateAvailablePeriod();
                        statisticalVM.LoadEmptyDatas();
                    }

                    //If the current view was not updated by the OnLogin call, switch to RealtimeView
                    if (currentView == PageCode.Discovery)
                    {
                        ShowView(PageCode.Realtime, true);
                    }
                });
            });
        }

        /// <summary>
        /// Undoes a connection that failed at the start and reports it. Disconnect may do nothing
        /// if no device was set, but the waiting view, navigation flag, page and message are reset
        /// anyway.
        /// </summary>
        private void OnStartupConnectionError()
        {
            LOGUtils.Log(TAG,"StartupConnectionError", AppDef.VerbE, AppDef.LogAppState);

            Disconnect(true);

            ShowWaitingView(false); 

            bNavigationEnabled = false;
            ShowView(PageCode.Discovery, true);
            
            ShowMessageView(true, Messages.TitleError, Messages.ConnectionError, Messages.Ok, null, null, null, true);
        }
    }
}
