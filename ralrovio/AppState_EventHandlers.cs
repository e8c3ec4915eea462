/*
 * Handles the app's user-driven events: taps in the discovery list, the choices in the
 * wrong-password dialog, the battery buttons, page navigation and entry into firmware-upgrade
 * mode. A tap stops scanning and then either goes to the realtime page (same device), disconnects
 * and marks a pending connection (different device), or calls ConnectInternal. ConnectInternal
 * shows the waiting view, starts a 10-second one-shot watchdog, builds the characteristic table
 * for the device type on a background task, asks bleManager to connect, and reports failure on the
 * main thread. Characteristic writes go through small wrappers that look up a characteristic by
 * UUID, call BLE_Write, and log the payload only when the write succeeds. ShowView switches view
 * visibility, runs OnPageChanged only when the page really changes, and keeps currentView and
 * previousView up to date for the menus.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Essentials;
using System.Timers;
using System.Threading;
using ralrovio.Utils;
using BLE;
using System.Linq;
using static BLE.IBLEManager;

namespace ralrovio
{
    public partial class AppState
    {
        // BLE
        private async Task<ErrorCode> BLE_WriteCharacteristic2(byte[] payload)
        {
            // If the lookup returns null, the method returns BLECharactNotFound and no write is
            // attempted.
            BLECharacteristic charact = GetCharacteristic(BLEDef.BLE_CHARACT_RW_CONF0);
            if (charact == null)
            {
                return ErrorCode.BLECharactNotFound;
            }
            LOGUtils.Log(TAG, "BLE_WriteCharacteristic2", AppDef.VerbD, AppDef.LogBLE_Char2);
            // A failing code from BLE_Write is passed back unchanged, and the payload is not
            // logged.
            var ret = await BLE_Write(charact, payload);
            if (ret != ErrorCode.Success)
            {
                return ret;
            }
            // The payload dump is logged only after a successful write, so this log shows only
            // data that was actually sent.
            LOGUtils.Log(TAG, "Charact 2 wrote: " + StringFromBytes(payload), AppDef.VerbI, AppDef.LogBLE_Char2);
            return ret;
        }

        /// <summary>
        /// Works the same way as BLE_WriteCharacteristic2, but targets the CONF1 characteristic and
        /// logs on the Char3 channel.
        /// </summary>
        private async Task<ErrorCode> BLE_WriteCharacteristic3(byte[] payload)
        {
            BLECharacteristic charact = GetCharacteristic(BLEDef.BLE_CHARACT_RW_CONF1);
            if (charact == null)
            {
                return ErrorCode.BLECharactNotFound;
            }
            LOGUtils.Log(TAG, "BLE_WriteCharacteristic3", AppDef.VerbD, AppDef.LogBLE_Char3);
            var ret = await BLE_Write(charact, payload);
            if (ret != ErrorCode.Success)
            {
                return ret;
            }
            LOGUtils.Log(TAG, "Charact 3 wrote: " + StringFromBytes(payload), AppDef.VerbI, AppDef.LogBLE_Char3);
            return ret;
        }

        /// <summary>
        /// Unlike the other wrappers, this one passes a retry count to BLE_Write, with a default
        /// cancellation token. The battery handlers use the default of 3 attempts.
        /// </summary>
        private async Task<ErrorCode> BLE_WriteCharacteristic4(byte[] payload, int n_attempts = 3)
        {
            BLECharacteristic charact = GetCharacteristic(BLEDef.BLE_CHARACT_RW_CONF2);
            if (charact == null)
            {
                return ErrorCode.BLECharactNotFound;
            }
            LOGUtils.Log(TAG, "BLE_WriteCharacteristic4", AppDef.VerbD, AppDef.LogBLE_Char4);
            var ret = await BLE_Write(charact, payload, default(CancellationToken), n_attempts);
            if (ret != ErrorCode.Success)
            {
                return ret;
            }
            LOGUtils.Log(TAG, "Charact 4 wrote: " + StringFromBytes(payload), AppDef.VerbI, AppDef.LogBLE_Char4);
            return ret;
        }

        /// <summary>
        /// The CONF3_SPB20 UUID appears only in the nine-entry table that ConnectInternal builds
        /// for SPB20 devices.
        /// </summary>
        private async Task<ErrorCode> BLE_WriteCharacteristic5_SPB20(byte[] payload)
        {
            BLECharacteristic charact = GetCharacteristic(BLEDef.BLE_CHARACT_RW_CONF3_SPB20);
            if (charact == null)
            {
                return ErrorCode.BLECharactNotFound;
            }
            LOGUtils.Log(TAG, "BLE_WriteCharacteristic5_SPB20", AppDef.VerbD, AppDef.LogBLE_Char5);
            var ret = await BLE_Write(charact, payload);
            if (ret != ErrorCode.Success)
            {
                return ret;
            }
            LOGUtils.Log(TAG, "Charact 5 SPB20 wrote: " + StringFromBytes(payload), AppDef.VerbI, AppDef.LogBLE_Char5);
            return ret;
        }

        #region EVENT HANDLERS

        /// <summary>
        /// Scanning is stopped before any check, so even an invalid tap ends the scan. pos must be
        /// below devices.Count: with 3 devices, pos 3 returns without doing anything.
        /// </summary>
        public void HandleDiscoveryDeviceTapped(int pos)
        {
            StopScan();
            if (devices == null)
            {
                return;
            }
            if (devices.Count <= 0 || devices.Count <= pos)
            {
                return;
            }
            PELSALIADevice device = devices[pos];
            if (device == null)
            {
                return;
            }
            // Already connected
            if (ConnectedDevice != null)
            {
                // A tap on the device that is already connected does not reconnect; it only shows
                // the realtime page.
                if (ConnectedDevice.Equals(device))
                {
                    // Same device => go to the realtime page
                    LOGUtils.Log(TAG, "Device is already connected", AppDef.VerbI, AppDef.LogBLE_State);
                    ShowView(PageCode.Realtime);
                    UpdateGUI_Menu();
                    return;
                }
                LOGUtils.Log(TAG, "A device is already connected. Disconnect it before connect the new device", AppDef.VerbI, AppDef.LogBLE_State);
                // Disconnect the current connection (after that we continue the connection of the new device after the connection status change)
                Disconnect();
                // ConnectInternal is not called on this path. The ConnectRequested state and the
                // Selected flag are what identify the device still to be connected once the
                // disconnect has been processed.
                this.bleState = BLEState.ConnectRequested;
                device.Selected = true;
                UpdateGUI_Discovery();
                UpdateGUI_Menu();
            }
            // Start a new connection
            else
            {
                device.Selected = true;
                UpdateGUI_Discovery();
                ConnectInternal(device);
            }
        }

        /// <summary>
        /// This overload takes the device directly. In simulated mode it hands off to
        /// SimulateConnectDevice before any null or connection checks. A null device only stops the
        /// scan.
        /// </summary>
        public void HandleDiscoveryDeviceTapped(PELSALIADevice device)
        {
            StopScan();
            if (AppDef.SIMULATED_DEVICE)
            {
                SimulateConnectDevice(device);
                return;
            }
            if (device != null)
            {
                // Already connected
                if (ConnectedDevice != null)
                {
                    if (ConnectedDevice.Equals(device))
                    {
                        // Same device => go to the realtime page
                        LOGUtils.Log(TAG, "Device is already connected", AppDef.VerbI, AppDef.LogBLE_State);
                        ShowView(PageCode.Realtime);
                        UpdateGUI_Menu();
                        return;
                    }
                    LOGUtils.Log(TAG, "A device is already connected. Disconnect it before connect the new device", AppDef.VerbI, AppDef.LogBLE_State);
                    // Disconnect the current connection (after that we continue the connection of the new device after the connection status change)
                    Disconnect();
                    this.bleState = BLEState.ConnectRequested;
                    device.Selected = true;
                    UpdateGUI_Discovery();
                    UpdateGUI_Menu();
                }
                // Start a new connection
                else
                {
                    device.Selected = true;
                    UpdateGUI_Discovery();
                    ConnectInternal(device);
                }
            }
        }

        /// <summary>
        /// Retries the connection with the first device whose Selected flag is set. The break means
        /// at most one connection is started. devices is not null-checked here, so it must already
        /// be populated.
        /// </summary>
        public void OnWrongPassword_LoginClicked()
        {
            // Search selected device
            for (int i = 0; i < devices.Count; i++)
            {
                PELSALIADevice device = devices[i];
                if (device.Selected)
                {
                    // Connect it
                    ConnectInternal(device);
                    break;
                }
            }
            UpdateGUI_Discovery();
        }

        /// <summary>
        /// Clears Selected on every device, so no device stays marked as the pending connection
        /// target.
        /// </summary>
        public void OnWrongPassword_CancelClicked()
        {
            // Deselect all
            for (int i = 0; i < devices.Count; i++)
            {
                PELSALIADevice device = devices[i];
                device.Selected = false;
            }
            UpdateGUI_Discovery();
        }

        /// <summary>
        /// Performs the same search-and-connect as the login choice: the first selected device is
        /// connected again.
        /// </summary>
        public void OnWrongPassword_ResetClicked()
        {
            // Search selected device
            for (int i = 0; i < devices.Count; i++)
            {
                PELSALIADevice device = devices[i];
                if (device.Selected)
                {
                    // Connect it
                    ConnectInternal(device);
                    break;
                }
            }
            UpdateGUI_Discovery();
        }

        #endregion

        private void ConnectInternal(PELSALIADevice device)
        {
            // The waiting view and the watchdog are started on the caller's thread before the
            // background task runs. The watchdog's 10-second window therefore also covers building
            // the tables and the connect call.
            ShowWaitingView(true, Messages.Connecting);
            StartConnectionWatchdog();
            Task.Run(async () =>
            {
                // bleState is set to Connecting from the background task, not by the caller.
                bleState = BLEState.Connecting;
                // Prepare characteristics
                pelsalia_characteristics = null;
                BluetoothVersion bleversion = BluetoothVersion.LowEnergy;
                bool bClassicBT = false;
                // WDualB, WDualB_E and an unknown device type share the eight-entry table.
                if (device.DeviceType == PELSALIADeviceType.Unknown || device.DeviceType == PELSALIADeviceType.WDualB || device.DeviceType == PELSALIADeviceType.WDualB_E)
                {
                    // Layout: 0 is the config index; 1 to 3 are CONF0 to CONF2, written by
                    // BLE_WriteCharacteristic2, 3 and 4; 4 is the data index; 5 and 6 are
                    // read-only data; 7 is the password.
                    pelsalia_characteristics = new BLECharacteristic[8];
                    // IDX
                    pelsalia_characteristics[0] = new BLECharacteristic(BLEDef.BLE_CHARACT_RW_CONFIDX, BLECharacteristicProps.ReadWrite);
                    // TLB
                    pelsalia_characteristics[1] = new BLECharacteristic(BLEDef.BLE_CHARACT_RW_CONF0, BLECharacteristicProps.ReadWrite);
                    pelsalia_characteristics[2] = new BLECharacteristic(BLEDef.BLE_CHARACT_RW_CONF1, BLECharacteristicProps.ReadWrite);
                    pelsalia_characteristics[3] = new BLECharacteristic(BLEDef.BLE_CHARACT_RW_CONF2, BLECharacteristicProps.ReadWrite);
                    pelsalia_characteristics[4] = new BLECharacteristic(BLEDef.BLE_CHARACT_RW_DATAIDX_WDUALB, BLECharacteristicProps.ReadWrite);
                    pelsalia_characteristics[5] = new BLECharacteristic(BLEDef.BLE_CHARACT_R_DATA0_WDUALB, BLECharacteristicProps.Read);
                    pelsalia_characteristics[6] = new BLECharacteristic(BLEDef.BLE_CHARACT_R_DATA1_WDUALB, BLECharacteristicProps.Read);
                    pelsalia_characteristics[7] = new BLECharacteristic(BLEDef.BLE_CHARACT_RW_PASSWORD_WDUALB, BLECharacteristicProps.ReadWrite);
                }
                else if (device.DeviceType == PELSALIADeviceType.SPB20)
                {
                    // SPB20 inserts CONF3_SPB20 at index 4. This shifts the data index, the two
                    // data characteristics and the password up by one, to indexes 5 through 8.
                    pelsalia_characteristics = new BLECharacteristic[9];
                    // IDX
                    pelsalia_characteristics[0] = new BLECharacteristic(BLEDef.BLE_CHARACT_RW_CONFIDX, BLECharacteristicProps.ReadWrite);
                    // TLB
                    pelsalia_characteristics[1] = new BLECharacteristic(BLEDef.BLE_CHARACT_RW_CONF0, BLECharacteristicProps.ReadWrite);
                    pelsalia_characteristics[2] = new BLECharacteristic(BLEDef.BLE_CHARACT_RW_CONF1, BLECharacteristicProps.ReadWrite);
                    pelsalia_characteristics[3] = new BLECharacteristic(BLEDef.BLE_CHARACT_RW_CONF2, BLECharacteristicProps.ReadWrite);
                    pelsalia_characteristics[4] = new BLECharacteristic(BLEDef.BLE_CHARACT_RW_CONF3_SPB20, BLECharacteristicProps.ReadWrite);
                    pelsalia_characteristics[5] = new BLECharacteristic(BLEDef.BLE_CHARACT_RW_DATAIDX_SPB20, BLECharacteristicProps.ReadWrite);
                    pelsalia_characteristics[6] = new BLECharacteristic(BLEDef.BLE_CHARACT_R_DATA0_SPB20, BLECharacteristicProps.Read);
                    pelsalia_characteristics[7] = new BLECharacteristic(BLEDef.BLE_CHARACT_R_DATA1_SPB20, BLECharacteristicProps.Read);
                    pelsalia_characteristics[8] = new BLECharacteristic(BLEDef.BLE_CHARACT_RW_PASSWORD_SPB20, BLECharacteristicProps.ReadWrite);
                }
                else if (device.DeviceType == PELSALIADeviceType.SPB_LS)
                {
                    // Classic Bluetooth uses no characteristic table. The version and the classic
                    // flag send this device down the Connect_BT branch.
                    pelsalia_characteristics = null;
                    bleversion = BluetoothVersion.Classic;
                    bClassicBT = true;
                }

                // The connection descriptor is built from the listed device's name and MAC
                // together with the Bluetooth version chosen above.
                BLEDevice new_device = new BLEDevice(device.Name, device.MAC, bleversion, false, bClassicBT);

                bool ret = false;
                // Connect BLE
                if (bleversion == BluetoothVersion.LowEnergy)
                {
                    // The LE connection registers two services: the device-specific service with
                    // the per-type table, and the 1800 generic access service with a single
                    // read/write characteristic.
                    BLEService service_western = new BLEService(BLEDef.BLE_WESTERN_SERVICE_UUID, pelsalia_characteristics);
                    // Generic access profile service
                    BLECharacteristic[] c_generic_access = new BLECharacteristic[1] {
                    new BLECharacteristic("00002a00-0000-1000-8000-00805f9b34fb", BLECharacteristicProps.ReadWrite) };
                    BLEService service_1800 = new BLEService(BLEDef.BLE_1800_SERVICE_UUID, c_generic_access);
                    // ret only reports whether the connect call returned true. A true result does
                    // not close the waiting view here; only a false result is acted on below.
                    ret = bleManager.Connect_BLE(new_device, new BLEService[] { service_western, service_1800 });
                }
                // Connect BT Classic
                else
                {
                    ret = bleManager.Connect_BT(new_device);
                }

                LOGUtils.Log(TAG, "Device will connect " + ret.ToString(), AppDef.VerbD, AppDef.LogBLE_State);
                // GUI updates are marshalled back to the main thread because this code runs on a
                // thread-pool task. A false result hides the waiting view and shows the
                // DeviceNotFound message.
                Device.BeginInvokeOnMainThread(() =>
                {
                    UpdateGUI_Menu();
                    if (!ret)
                    {
                        ShowWaitingView(false);
                        ShowMessageView(true, Messages.TitleError, Messages.DeviceNotFound, Messages.Ok);
                    }
                });
            });
        }

        /// <summary>
        /// The timer is created once and then reused. With AutoReset false, each Start fires
        /// Elapsed at most once, 10000 ms (10 seconds) later.
        /// </summary>
        private void StartConnectionWatchdog()
        {
            if (connectTimer == null)
            {
                connectTimer = new System.Timers.Timer();
                connectTimer.AutoReset = false;
                connectTimer.Interval = 10000;
                connectTimer.Elapsed += ConnectTimer_Elapsed;
            }
            LOGUtils.Log(TAG, "StartConnectionWatchdog", AppDef.VerbD, AppDef.LogBLE_State);
            connectTimer.Start();
        }

        /// <summary>
        /// The timer is stopped and then dropped. The next StartConnectionWatchdog builds a new
        /// timer and attaches the Elapsed handler to it.
        /// </summary>
        private void StopConnectionWatchdog()
        {
            if (connectTimer != null)
            {
                connectTimer.Stop();
            }
            LOGUtils.Log(TAG, "StopConnectionWatchdog", AppDef.VerbD, AppDef.LogBLE_State);
            connectTimer = null;
        }

        /// <summary>
        /// Battery 2 can be selected only on WDualB and WDualB_E devices, because Unknown, SPB20
        /// and SPB_LS return early. It also requires the battery 2 state not to be Off.
        /// </summary>
        public void HandleBattery2Clicked()
        {
            if (ConnectedDevice == null)
            {
                return;
            }
            if (ConnectedDevice.DeviceType == PELSALIADeviceType.Unknown ||
                ConnectedDevice.DeviceType == PELSALIADeviceType.SPB20 ||
                ConnectedDevice.DeviceType == PELSALIADeviceType.SPB_LS)
            {
                return;
            }

            var battery2_state = GetBattery2State();
            // Not settable if the state is Off
            if (battery2_state == TriStateProperty.Off)
            {
                return;
            }
            
            // 1 - The first thing to do is write the charact 4: TERM_TYPE = 1 16 reversed
            Task.Run(async () =>
            {
                byte[] charact4;
                // ret holds the first failing code across the whole chain: reading the cached
                // bytes, patching them, writing characteristic 4 and re-reading it. Any failure
                // ends the chain and triggers the warning.
                var ret = ConnectedDevice.GetCharact4(out charact4);
                if (ret == ErrorCode.Success)
                {
                    FlagBits flags;
                    // The flag word starts at zero and only bit8 is set. Every other bit of the
                    // 16-bit field is therefore written as 0.
                    flags = default(FlagBits);
                    flags.bit8 = 1;     // Use second battery
                    // The 16-bit flag word is stored byte-swapped into charact4 at offset 15,
                    // replacing the two bytes there. The rest of the buffer keeps the values just
                    // read.
                    ret = BLEConverter.GetSwappedBytesFromInt16(ref charact4, 15, flags.bytes);
                    if (ret == ErrorCode.Success)
                    {
                        var bi = await BLE_WriteCharacteristic4(charact4);
                        ret = bi;
                        if (ret == ErrorCode.Success)
                        {
                            // Read charact4 again
                            var br = await BLE_RequestCharacteristic4();
                            ret = br;
                        }
                    }
                }
                // The realtime GUI is refreshed whether or not the chain succeeded, so the battery
                // display follows the re-read state.
                Device.BeginInvokeOnMainThread(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Do not stop updates (the battery values must be updated)
                        UpdateGUI_Realtime();
                        if (ret != ErrorCode.Success)
                        {
                            ShowMessageView(true, Messages.TitleWarning, Messages.CannotSetChargeOnBattery1, Messages.Ok);
                        }
                    });
                });
            });
        }

        /// <summary>
        /// Same flow as HandleBattery2Clicked, without the Off check on battery 2 state. With bit8
        /// left at 0, the whole flag word at offset 15 becomes zero.
        /// </summary>
        public void HandleBattery1Clicked()
        {
            if (ConnectedDevice == null)
            {
                return;
            }
            if (ConnectedDevice.DeviceType == PELSALIADeviceType.Unknown ||
                ConnectedDevice.DeviceType == PELSALIADeviceType.SPB20 ||
                ConnectedDevice.DeviceType == PELSALIADeviceType.SPB_LS)
            {
                return;
            }

            // 1 - The first thing to do is write the charact 4: TERM_TYPE = 0 16 reversed
            Task.Run(async () =>
            {
                byte[] charact4;
                var ret = ConnectedDevice.GetCharact4(out charact4);
                if (ret == ErrorCode.Success)
                {
                    FlagBits flags;
                    flags = default(FlagBits);
                    flags.bit8 = 0;     // Use first battery
                    ret = BLEConverter.GetSwappedBytesFromInt16(ref charact4, 15, flags.bytes);
                    if (ret == ErrorCode.Success)
                    {
                        var bi = await BLE_WriteCharacteristic4(charact4);
                        ret = bi;
                        if (ret == ErrorCode.Success)
                        {
                            // Read charact4 again
                            var br = await BLE_RequestCharacteristic4();
                            ret = br;
                        }
                    }
                }
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Do not stop updates (the battery values must be updated)
                    UpdateGUI_Realtime();
                    if (ret != ErrorCode.Success)
                    {
                        ShowMessageView(true, Messages.TitleWarning, Messages.CannotSetChargeOnBattery1, Messages.Ok);
                    }
                });
            });
        }

        /// <summary>
        /// Navigation requires both a connected device and the navigation flag to be set.
        /// </summary>
        public bool IsNavigationEnabled()
        {
            return IsDeviceConnected() && bNavigationEnabled;
        }

        /// <summary>
        /// Discovery, Realtime and Statistical reset previousView to Unknown. Settings records the
        /// page being left, and About leaves previousView unchanged. An unhandled page code returns
        /// PageNotFound before any view or state changes.
        /// </summary>
        public ErrorCode ShowView(PageCode page_id, bool bStartUpdates = true)
        {
            if (page_id == PageCode.Discovery)
            {
                ShowViewInternal(page_id);
                previousView = PageCode.Unknown;
                UpdateGUI_Discovery();
            }
            else if (page_id == PageCode.Realtime)
            {
                ShowViewInternal(page_id);
                previousView = PageCode.Unknown;
                UpdateGUI_Realtime_DeviceType();
            }
            else if (page_id == PageCode.Statistical)
            {
                ShowViewInternal(page_id);
                previousView = PageCode.Unknown;
                // Statistics are reloaded only if the statistical GUI update reports true and
                // bStartUpdates is set. The reload passes stat_curr_period as both periods to
                // restore the last state.
                if (UpdateGUI_Statistical())
                {
                    if (bStartUpdates)
                    {
                        // Reload last state
                        UpdateStatContext ctx = new UpdateStatContext(stat_curr_period, stat_curr_period);
                        HandleLoadStatPeriod(ctx);
                    }
                }
            }
            else if (page_id == PageCode.Settings)
            {
                ShowViewInternal(page_id);
                // Showing Settings while already on Settings does not overwrite previousView, so
                // the original return target is kept.
                if (currentView != PageCode.Settings)
                {
                    previousView = currentView;
                }
                if (settingsVM != null)
                {
                    settingsVM.UpdateSettings();
                    settingsVM.UpdateGUI();
                }
            }
            else if (page_id == PageCode.About)
            {
                ShowViewInternal(page_id);
                if (aboutVM != null)
                {
                    aboutVM.UpdateGUI();
                }
            }
            else
            {
                return ErrorCode.PageNotFound;
            }

            LOGUtils.Log(TAG, "Show View " + page_id, AppDef.VerbD, AppDef.LogAppState);

            // Execute on page change actions
            if (currentView != page_id)
            {
                OnPageChanged(page_id);
            }

            // Set current view as the new view
            currentView = page_id;

            // Update menu
            mainVM.UpdateGUI_NavBar();
            menuVM.UpdateGUI();

            return ErrorCode.Success;
        }

        /// <summary>
        /// Sets each existing view's visibility so that only the view matching id is shown; views
        /// that are null are skipped.
        /// </summary>
        private void ShowViewInternal(PageCode id)
        {
            bool bDiscovery = (id == PageCode.Discovery);
            bool bRealtime = (id == PageCode.Realtime);
            bool bStatistical = (id == PageCode.Statistical);
            bool bSettings = (id == PageCode.Settings);
            bool bAbout = (id == PageCode.About);

            // Change visibilities
            if (discoveryView != null)
            {
                discoveryView.IsVisible = bDiscovery;
            }
            if (realtimeView != null)
            {
                realtimeView.IsVisible = bRealtime;
            }
            if (statisticalView != null)
            {
                statisticalView.IsVisible = bStatistical;
            }
            if (settingsView != null)
            {
                // Hide it if already visible
                if (settingsView.IsVisible)
                {
                    // If Settings is visible, it is exited first, even when Settings is the page
                    // being shown again.
                    ExitSettingsView(false);
                }
                settingsView.IsVisible = bSettings;
            }
            if (aboutView != null)
            {
                aboutView.IsVisible = bAbout;
            }
        }

        /// <summary>
        /// Hides the selector and then starts or stops page activity. Only Realtime starts realtime
        /// updates. Every other page stops them and exits test mode, and every page except
        /// Statistical cancels a statistical update.
        /// </summary>
        private void OnPageChanged(PageCode page_id)
        {
            HideSelectorView();
            // Discovery page
            if (page_id == PageCode.Discovery)
            {
                ExitRealtimeView();
                CancelStatisticalUpdate();
                return;
            }
            // Realtime page
            if (page_id == PageCode.Realtime)
            {
                StartRealtimeUpdates();
                CancelStatisticalUpdate();
                return;
            }
            // Statistical page
            if (page_id == PageCode.Statistical)
            {
                ExitRealtimeView();
                return;
            }
            // Settings page
            if (page_id == PageCode.Settings)
            {
                ExitRealtimeView();
                // If current page was the statistic view, problably an update was in progress
                // We need to go back after the update or the cancellation
                if (CancelStatisticalUpdate())
                {
                    // ShowView has already set previousView to Statistical at this point. A true
                    // result from the cancel replaces that with Realtime. For example, going
                    // Statistical to Settings during a reload makes Realtime the return page.
                    this.previousView = PageCode.Realtime;
                }
                return;
            }
            // About page
            if (page_id == PageCode.About)
            {
                ExitRealtimeView();
                CancelStatisticalUpdate();
                return;
            }
        }

        /// <summary>
        /// Stopping realtime updates comes before leaving test mode.
        /// </summary>
        public void ExitRealtimeView()
        {
            // Stop the updates
            StopRealtimeUpdates();
            // Deshabilitar test mode
            realtimeVM.ExitTestMode();
        }

        /// <summary>
        /// Firmware upgrade mode is available only when a connected device is of type SPB20.
        /// </summary>
        public bool CanEnterFWUpgradeMode()
        {
            if(this.ConnectedDevice == null)
            {
                return false;
            }
            // Only for SPB20
            return this.ConnectedDevice.DeviceType == PELSALIADeviceType.SPB20;
        }

        public void EnterFWUpgradeMode()
        {
            if (this.ConnectedDevice == null)
            {
                return;
            }
            // Only for SPB20
            if (this.ConnectedDevice.DeviceType != PELSALIADeviceType.SPB20)
            {
                return;
            }
            // The upgrade request runs on a background task, and the resulting navigation is
            // marshalled back to the main thread.
            Task.Run(async () =>
            {
                var connStat = await State.BLE_EnterFWUpgradeMode();
                var ret = connStat;
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Both Success and BLESendError lead to the discovery screen. Any other code
                    // returns to the realtime page.
                    if (ret == ErrorCode.Success || ret == ErrorCode.BLESendError)
                    {
                        // Go to the discovery screen
                        State.ShowView(PageCode.Discovery);
                    }
                    else
                    {
                        // Remain in the realtime screen
                        ShowView(PageCode.Realtime);
                    }
                });
            });
        }
    }
}
