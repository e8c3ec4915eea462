/*
 * Implements IBLEManager on Android by finding nearby devices through classic discovery and low
 * energy scanning at once, keeping only those whose names match a configured prefix, and
 * connecting to one of them either over GATT or over an RFCOMM socket served by a background
 * thread. Initialize must run first: it registers the broadcast receivers for discovery, bonding,
 * adapter and location changes, and it creates the scan callback and write event that later calls
 * use. Connect_BLE and Connect_BT look a device up by MAC in the list that scanning fills, so a
 * scan must come before them. The GATT callbacks move the shared state field from Connecting to
 * Connected to Ready, and Write_BLE blocks until the write callback signals it. Results reach
 * callers as events, several of them posted to the main thread through
 * Device.BeginInvokeOnMainThread.
 */
using Android;
using Android.App;
using Android.Bluetooth;
using Android.Bluetooth.LE;
using Android.Content;
using Android.Content.PM;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Java.IO;
using Java.Util;
using System;
using System.Collections.Generic;
using System.Threading;
using Xamarin.Forms;

namespace BLE.Droid
{
    public class BLEManager : IBLEManager
    {
        /// <summary>
        /// Name prefixes set by Initialize; a discovered device is kept only if its lowercased name
        /// starts with one of them, lowercased too.
        /// </summary>
        private String[] devicesPrefix;
        /// <summary>
        /// Service and characteristic definitions from the last Connect_BLE; discovery looks up
        /// these UUIDs, and GetBLECharacteristic maps incoming GATT characteristics back to them.
        /// </summary>
        private BLEService[] BLE_services;
        /// <summary>
        /// Set by Initialize from the package manager feature flag; when false, no scan callback is
        /// created.
        /// </summary>
        private bool hasBLE;
        /// <summary>
        /// Devices found since the last StartScan, with no two sharing both name and address; both
        /// connect methods search it by MAC.
        /// </summary>
        private List<BluetoothDevice> BT_AvailableDevices;
        /// <summary>
        /// Platform device matched by the last connect call; GetCharacteristic and
        /// GetBLECharacteristic return null while it is unset.
        /// </summary>
        private BluetoothDevice SelectedDevice = null;

        // Bluetooth classic
        private BTClassicThread bt_classic_thread = null;

        // Bluetooth Low Energy
        private BLEScanCallback BLE_scanCallback = null;
        /// <summary>
        /// GATT client returned by ConnectGatt; Disconnect asks it to disconnect, and the
        /// disconnect callback closes it.
        /// </summary>
        private BluetoothGatt BLE_gatt = null;
        /// <summary>
        /// Only the requested services the device actually offers, filled by
        /// BLE_OnServicesDiscovered; null before discovery and after Disconnect.
        /// </summary>
        private IList<BluetoothGattService> BLE_gattServices = null;
        /// <summary>
        /// Created on the first low energy connect and reused afterwards; its delegates route the
        /// platform callbacks into the BLE_On methods below.
        /// </summary>
        private BLEGattCallback BLE_gattCallback = null;
        /// <summary>
        /// Starts unsignalled; BLE_OnCharacteristicWritten sets it and Write_BLE resets it after
        /// each wait.
        /// </summary>
        private ManualResetEvent BLE_write_event = null;

        /// <summary>
        /// Called directly in most paths, so Initialize must receive a non-null delegate.
        /// </summary>
        public System.Action<String> logger;
        /// <summary>
        /// Lifecycle of the link: Disconnected after Initialize, Scanning, Connecting, Connected,
        /// then Ready; both write methods refuse to run unless it is Ready.
        /// </summary>
        public BTState state { get; private set; }

        /// <summary>
        /// Device passed to the latest connect call; Disconnect clears it, and the bond handler
        /// resumes nothing while it is null.
        /// </summary>
        public BLEDevice TargetDevice { get; set; }
        /// <summary>
        /// Wrapper built from the matched platform device on connect; every event carries it, and
        /// it is cleared on the main thread after the disconnect notification.
        /// </summary>
        public BLEDevice BLEDevice { get; set; }
        /// <summary>
        /// Raised once for each new name and address pair from either discovery path.
        /// </summary>
        public event EventHandler<BLEDevice> BT_DeviceFound;
        /// <summary>
        /// The flag in the tuple is false at every call site shown.
        /// </summary>
        public event EventHandler<(BLEDevice, bool)> BT_Connected;
        public event EventHandler<BLEDevice> BT_Disconnected;
        /// <summary>
        /// The characteristic is null when the data comes from the classic link.
        /// </summary>
        public event EventHandler<(BLEDevice, BLECharacteristic, byte[])> BT_ReceivedData;
        /// <summary>
        /// Raised only from BLE_OnDescriptorWrite, on a pool task rather than the main thread.
        /// </summary>
        public event EventHandler<(BLEDevice, BTError)> BT_Error;
        public event EventHandler<DeviceBluetoothState> DeviceBluetoothStateChanged;
        public event EventHandler<DeviceLocationState> DeviceLocationStateChanged;


        /// <summary>
        /// Returns 0 when the device supports low energy and 1 when it does not; the classic
        /// discovery, bond, adapter and location receivers are registered in both cases.
        /// </summary>
        public int Initialize(String[] devices_prefix, System.Action<string> logger)
        {
            int res = 0;
            this.devicesPrefix = devices_prefix;
            this.logger = logger;     
            // check if this device has BLE
            hasBLE = Android.App.Application.Context.PackageManager.HasSystemFeature(PackageManager.FeatureBluetoothLe);
            if (!hasBLE)
            {
                res = 1;
            }
            // Created here, before any connect, because Write_BLE waits on it and has no null
            // check.
            BLE_write_event = new ManualResetEvent(false);
            //  For classic bluetooth & BLE
            BT_AvailableDevices = new List<BluetoothDevice>();
            BTDevice_BroadcastReceiver BTDeviceFoundReceiver = new BTDevice_BroadcastReceiver();
            // Classic discovery reports each device through this handler while StartDiscovery
            // runs.
            BTDeviceFoundReceiver.OnBTDeviceFound += (device) =>
            {
                // A device with no visible name can't be tested against the prefixes, so it is
                // dropped.
                if (string.IsNullOrEmpty(device.Name) || string.IsNullOrWhiteSpace(device.Name))
                    return;
                bool bFoundDev = false;
                // Example: prefix "Sens" and name "SENSOR-01" both become lowercase, so the device
                // matches; a null prefix is skipped.
                foreach (var prefix in devicesPrefix)
                {
                    if (prefix == null)
                        continue;
                    if (device.Name.ToLower().StartsWith(prefix.ToLower()))
                    {
                        bFoundDev = true;
                        break;
                    }
                }
                if (!bFoundDev)
                    return;
                //check if device is present in list.
                if (!CheckIfPresent(device.Name, device.Address))
                {
                    BT_AvailableDevices.Add(device);
                    logger("BT classic found device " + device.Name);
                    BT_DeviceFound?.Invoke(this, new BLEDevice(device.Name, device.Address, GetBTVersion(device), false, false));
                }
            };
            Android.App.Application.Context.RegisterReceiver(BTDeviceFoundReceiver, new IntentFilter(BluetoothDevice.ActionFound));

            BLEBondStateChange_BroadcastReceiver BLEBondStateChangeReceiver = new BLEBondStateChange_BroadcastReceiver();
            // Bonding finishes asynchronously. Once bonded, the step that pairing held back is
            // resumed: service discovery for low energy targets, or the socket connection for
            // classic targets. A bond that ends with no target (after a Disconnect) resumes nothing.
            BLEBondStateChangeReceiver.OnBLEBondStateChanged += (state) =>
            {
                // Only the Bonded case does any work; Bonding and None are ignored.
                switch (state)
                {
                    case (int)Bond.Bonding:
                        break;
                    case (int)Bond.Bonded:
                        if (TargetDevice == null)
                        {
                            break;
                        }
                        if (TargetDevice.BTVersion == BluetoothVersion.LowEnergy)
                        {
                            // For low energy targets BLE_OnConnectionStateChange started the bond
                            // and held back discovery, which continues here.
                            BLE_gatt.DiscoverServices();
                        }
                        else
                        {
                            // Connect_BT calls Disconnect first, which clears TargetDevice. It is
                            // then set again from the device passed in here. Its socket connect
                            // blocks, so it runs off the main thread that delivers this broadcast.
                            System.Threading.Tasks.Task.Run(() => Connect_BT(this.BLEDevice));
                        }
                        break;
                    case (int)Bond.None:
                        break;
                }
            };
            Android.App.Application.Context.RegisterReceiver(BLEBondStateChangeReceiver, new IntentFilter(BluetoothDevice.ActionBondStateChanged));


            BTState_BroadcastReceiver BTStateReceiver = new BTState_BroadcastReceiver();
            // The value carried by the broadcast is ignored; the adapter is queried again so the
            // reported state is current.
            BTStateReceiver.OnBTStateChanged += (state) =>
            {
                var _state = GetBluetoothStateFromAdapter();
                // notify changed
                this.DeviceBluetoothStateChanged?.Invoke(this, _state);
            };
            Android.App.Application.Context.RegisterReceiver(BTStateReceiver, new IntentFilter(BluetoothAdapter.ActionStateChanged));

            // The location receiver exists only on API 26 and later, the same versions on which
            // StartScan and GetDeviceLocationState check location.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                LocationStateChange_BroadcastReceiver LocationStateReceiver = new LocationStateChange_BroadcastReceiver();
                LocationStateReceiver.OnLocationStateChanged += () =>
                {
                    bool _state = CheckLocationServiceEnabled();
                    // notify changed
                    this.DeviceLocationStateChanged?.Invoke(this, _state ? DeviceLocationState.On : DeviceLocationState.Off);
                };
                Android.App.Application.Context.RegisterReceiver(LocationStateReceiver, new IntentFilter(LocationManager.ProvidersChangedAction));
            }

            // When low energy is missing the callback stays null, yet StartScan still passes it to
            // the scanner.
            if (hasBLE)
            {
                BLE_scanCallback = new BLEScanCallback();
                // Uses the same name and prefix filter as the classic handler and adds to the same
                // list, so a dual mode device seen by both paths is reported once.
                BLE_scanCallback.OnBLEDeviceFound += (object sender, BluetoothDevice device) =>
                {
                    if (string.IsNullOrEmpty(device.Name) || string.IsNullOrWhiteSpace(device.Name))
                        return;
                    bool bFoundDev = false;
                    foreach (var prefix in devicesPrefix)
                    {
                        if (prefix == null)
                            continue;
                        if (device.Name.ToLower().StartsWith(prefix.ToLower()))
                        {
                            bFoundDev = true;
                            break;
                        }
                    }
                    if (!bFoundDev)
                        return;
                    //check if device is present in list.
                    if (!CheckIfPresent(device.Name, device.Address))
                    {
                        BT_AvailableDevices.Add(device);
                        logger("BLE Found device " + device.Name);
                        BT_DeviceFound?.Invoke(this, new BLEDevice(device.Name, device.Address, GetBTVersion(device), false, false));
                    }
                };
            }
            // Scanning and connecting move the state on from here.
            state = BTState.Disconnected;
            return res;
        }

        /// <summary>
        /// Maps the platform device type; a null device or any other type gives Unknown.
        /// </summary>
        BluetoothVersion GetBTVersion(BluetoothDevice device)
        {
            if (device == null)
                return BluetoothVersion.Unknown;
            if (device.Type == BluetoothDeviceType.Classic)
                return BluetoothVersion.Classic;
            else if (device.Type == BluetoothDeviceType.Le)
                return BluetoothVersion.LowEnergy;
            else if (device.Type == BluetoothDeviceType.Dual)
                return BluetoothVersion.Dual;
            return BluetoothVersion.Unknown;
        }
        /// <summary>
        /// Starts scanning for bluetooth devices.
        /// </summary>
        /// <returns>0 - Success, else - fail</returns>
        public int StartScan(String[] services)
        {
            // check if this device supports bluetooth
            if (BluetoothAdapter.DefaultAdapter == null)
                return -1;
            // check is BT enabled
            if (!BluetoothAdapter.DefaultAdapter.IsEnabled)
                return 1;
            // check Android 8 location state
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                // Return code 2 means location is off on API 26 or later, where scanning is
                // refused without it.
                if (!CheckLocationServiceEnabled())
                    return 2;
            }
            // clear availbale device list
            if (BT_AvailableDevices == null)
                BT_AvailableDevices = new List<BluetoothDevice>();
            // Devices from an earlier scan must be found again before they can be connected,
            // because both connect methods search only this list.
            BT_AvailableDevices.Clear();
            // start scan for classic bluetooth devices
            if (BluetoothAdapter.DefaultAdapter.IsDiscovering)
                BluetoothAdapter.DefaultAdapter.CancelDiscovery();
            // Classic discovery is already running here, so when there is no low energy scanner
            // the method returns -1 with discovery still active.
            BluetoothAdapter.DefaultAdapter.StartDiscovery();
            //
            if (BluetoothAdapter.DefaultAdapter.BluetoothLeScanner == null)
                return -1;
            // start scan for low energy devices
            //  create scan settings
            ScanSettings.Builder builder = new ScanSettings.Builder();
            // Low latency favours discovery speed over battery use.
            builder.SetScanMode(ScanMode.LowLatency);
            ScanSettings settings = builder.Build();

            List<ScanFilter> filterSettings = new List<ScanFilter>();
            // With null services the filter list stays empty, so every advertising device is
            // reported and only the name prefixes narrow it.
            if(services != null)
            {
                foreach (var s in services)
                {
                    //  create scan filters
                    ScanFilter.Builder filterBuilder = new ScanFilter.Builder();
                    // Each entry must be a UUID string that ParcelUuid.FromString can parse.
                    filterBuilder.SetServiceUuid(ParcelUuid.FromString(s));
                    ScanFilter filter = filterBuilder.Build();
                    filterSettings.Add(filter);
                }
            }
            BluetoothAdapter.DefaultAdapter.BluetoothLeScanner.StartScan(filterSettings, settings, BLE_scanCallback);

            // Scanning is recorded only once both classic discovery and the low energy scan have
            // been started.
            state = BTState.Scanning;
            return 0;
        }

        /// <summary>
        /// Returns whether the GPS location provider is enabled.
        /// Generic location does not seem to work well with BLE.
        /// </summary>
        /// <remarks>
        /// http://stackoverflow.com/questions/33532783/startscan-does-not-return-br-edr-devices-with-android-6-0
        /// </remarks>
        private bool CheckLocationServiceEnabled()
        {
            LocationManager locationManager = (LocationManager)Android.App.Application.Context.GetSystemService(Context.LocationService);
            bool enabled = false;
            // Any exception from the provider query leaves the result false, so location counts as
            // off.
            try
            {
                enabled = locationManager.IsProviderEnabled(LocationManager.GpsProvider);
            }
            catch (System.Exception)
            {
            }

            return enabled;
        }

        /// <summary>
        /// Stops scanning for bluetooth devices.
        /// </summary>
        public bool StopScan()
        {
            // State becomes Disconnected whatever it was before; the method returns false only
            // when the device has no adapter.
            state = BTState.Disconnected;
            if (BluetoothAdapter.DefaultAdapter != null)
            {
                if (BluetoothAdapter.DefaultAdapter.IsDiscovering)
                    BluetoothAdapter.DefaultAdapter.CancelDiscovery();
                if (BluetoothAdapter.DefaultAdapter.BluetoothLeScanner != null)
                    BluetoothAdapter.DefaultAdapter.BluetoothLeScanner.StopScan(BLE_scanCallback);
                return true;
            }
            return false;
        }

        public bool Connect_BLE(BLEDevice device, BLEService[] services)
        {
            // Any earlier link is torn down first, and the device is looked up anew, so a MAC that
            // is not in the list connects nothing.
            Disconnect();
            state = BTState.Disconnected;
            // Disconnect has already cleared TargetDevice, so a call rejected here leaves no
            // target.
            if ((device == null) || (device.Name == null) || (device.MAC == null) || (services == null))
            {
                return false;
            }
            TargetDevice = device;
            SelectedDevice = null;
            // Stored before the lookup because BLE_OnServicesDiscovered and GetBLECharacteristic
            // read these definitions later.
            BLE_services = services;
            foreach (var dev in BT_AvailableDevices)
            {
                if ((dev == null) || (dev.Name == null) || (dev.Address == null))
                    continue;
                // The MAC is matched with string.CompareTo, which is case-sensitive, so the
                // caller's MAC must match the platform address exactly.
                if (dev.Address.CompareTo(device.MAC) == 0)
                {
                    SelectedDevice = dev;
                    logger("BLE device Found");
                    break;
                }
            }
            if (SelectedDevice == null)
                return false;
            // BLEDevice takes its version from the platform device, while the branches below test
            // the version on the caller's device.
            this.BLEDevice = new BLEDevice(SelectedDevice.Name, SelectedDevice.Address, GetBTVersion(SelectedDevice), false, false);
            state = BTState.Connecting;
            // Avoid connecting to classic device
            if (device.BTVersion == BluetoothVersion.Classic)
                return false;
            // Returning true only means the GATT connect was requested; the link becomes Ready
            // later, after service discovery, and BT_Connected reports it.
            if ((device.BTVersion == BluetoothVersion.LowEnergy) || (device.BTVersion == BluetoothVersion.Dual))
            {
                // create gatt callback if it is not yet created
                if (BLE_gattCallback == null)
                {
                    // The delegates are wired once and stay valid across connections because they
                    // point at methods of this manager.
                    BLE_gattCallback = new BLEGattCallback();
                    BLE_gattCallback.BLEGatt_OnConnectionStateChangeCallback = BLE_OnConnectionStateChange;
                    BLE_gattCallback.BLEGatt_OnServicesDiscovered = BLE_OnServicesDiscovered;
                    BLE_gattCallback.BLEGatt_OnCharacteristicWritten = BLE_OnCharacteristicWritten;
                    BLE_gattCallback.BLEGatt_OnCharacteristicReaded = BLE_OnCharacteristicReaded;
                    BLE_gattCallback.BLEGatt_OnCharacteristicChanged = BLE_OnCharacteristicChanged;
                    BLE_gattCallback.BLEGatt_OnDescriptorWrite = BLE_OnDescriptorWrite;
                }
                // autoConnect is false and the Le transport is forced, so a dual mode device is
                // reached over GATT and not over its classic transport.
                BLE_gatt = SelectedDevice.ConnectGatt(Android.App.Application.Context, false, BLE_gattCallback, BluetoothTransports.Le);
            }
            return true;
        }
        public bool Connect_BT(BLEDevice device)
        {
            Disconnect();
            state = BTState.Disconnected;  
            // Returns true when pairing is still pending; the Bonded broadcast then calls this
            // method again through Task.Run.
            if ((device == null) || (device.Name == null) || (device.MAC == null))
            {
                return false;
            }
            TargetDevice = device;
            SelectedDevice = null;
            // look for selected device in available device list
            foreach (var dev in BT_AvailableDevices)
            {
                if ((dev == null) || (dev.Name == null) || (dev.Address == null))
                    continue;
                if (dev.Address.CompareTo(device.MAC) == 0)
                {
                    SelectedDevice = dev;
                    logger("BT device Found");
                    break;
                }
            }
            if (SelectedDevice == null)
                return false;
            this.BLEDevice = new BLEDevice(SelectedDevice.Name, SelectedDevice.Address, GetBTVersion(SelectedDevice), false, false);
            state = BTState.Connecting;
            // Avoid connecting to low energy device
            if (device.BTVersion == BluetoothVersion.LowEnergy)
                return false;

            // execute connection
            if ((device.BTVersion == BluetoothVersion.Classic) || (device.BTVersion == BluetoothVersion.Dual))
            {
                bool bNext = true;
                // With pairing required, a bonded device proceeds, a device with no bond starts
                // one and waits, and a device still bonding waits for the broadcast without doing
                // anything here.
                if (device.bNeedPair)
                {
                    bNext = false;
                    if (SelectedDevice.BondState == Bond.Bonded)
                    {
                        bNext = true;
                    }
                    else if (SelectedDevice.BondState == Bond.None)
                    {
                        // CreateBond returns at once; bNext stays false, so no socket is opened
                        // until the Bonded broadcast retries.
                        SelectedDevice.CreateBond();
                    }
                }
                if (bNext)
                {
                    // The socket is opened to the service record with this fixed UUID.
                    UUID uuid = UUID.FromString("00001101-0000-1000-8000-00805F9B34FB");
                    BluetoothSocket socket = null;
                    try
                    {
                        // socket.Connect blocks the calling thread until the link is made or an
                        // IOException is thrown.
                        socket = SelectedDevice.CreateRfcommSocketToServiceRecord(uuid);
                        socket.Connect();
                        if (socket.IsConnected)
                        {
                            // Connected is set only briefly; Ready is set just below, before the
                            // thread starts.
                            state = BTState.Connected;
                            // start read/write thread
                            bt_classic_thread = new BTClassicThread(socket, this);
                            // Ready before the read thread starts: its loop runs only while the
                            // state is Ready, and Write_BT needs Ready too.
                            state = BTState.Ready;
                            bt_classic_thread.Start();
                            this.BLEDevice.IsConnected = true;
                            logger("Ready for work.");
                            // Notify back
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                BT_Connected?.Invoke(this, (this.BLEDevice, false));
                            });
                        }
                    }
                    catch (System.IO.IOException e)
                    {
                        // Only IOException is caught here, so other exceptions reach the caller;
                        // the socket is closed so no half-open link is left.
                        logger("Connect Exception " + e.Message);
                        socket?.Close();
                        return false;
                    }
                }
            }
            return true;
        }
        public void Disconnect()
        {
            if (this.BLEDevice != null)
            {
                // A Dual device may be linked either way, so both its GATT link and its classic
                // thread are closed.
                if ((this.BLEDevice.BTVersion == BluetoothVersion.LowEnergy) || (this.BLEDevice.BTVersion == BluetoothVersion.Dual))
                {
                    // Disconnect on the GATT client returns at once; the GATT client is closed and
                    // the Disconnected state is set later, in BLE_OnConnectionStateChange.
                    if (BLE_gatt != null)
                        BLE_gatt.Disconnect();
                    if (BLE_gattServices != null)
                        BLE_gattServices.Clear();
                    // Clearing the services makes GetCharacteristic, and so Write_BLE and
                    // Read_BLE, fail until the next discovery.
                    BLE_gattServices = null;
                }
                if ((this.BLEDevice.BTVersion == BluetoothVersion.Classic) || (this.BLEDevice.BTVersion == BluetoothVersion.Dual))
                {
                    // Cancel presumably stops the read thread and closes its socket; the reference
                    // is dropped so Write_BT fails from now on.
                    if (bt_classic_thread != null)
                        bt_classic_thread.Cancel();
                    bt_classic_thread = null;
                }
            }
            // BLEDevice and state are left as they are; the disconnect callbacks clear them and
            // report the change.
            TargetDevice = null;
        }

        public int Write_BLE(BLECharacteristic characteristic, byte[] data)
        {
            // Returns the byte count once the write is acknowledged, or -1 on any rejected input
            // or failure; for example, an acknowledged 20-byte write returns 20.
            int iIndex = -1;
            if (data == null)
                return iIndex;
            if (state != BTState.Ready)
                return iIndex;
            if (this.BLEDevice == null)
                return iIndex;
            if (this.BLEDevice.BTVersion == BluetoothVersion.Classic)
                return iIndex;
            if ((this.BLEDevice.BTVersion == BluetoothVersion.LowEnergy) || (this.BLEDevice.BTVersion == BluetoothVersion.Dual))
            {
                if (BLE_gatt == null)
                    return iIndex;
                if (characteristic == null)
                    return iIndex;
                // Only characteristics declared Write or ReadWrite can be written; Read-only
                // definitions are refused before any GATT call.
                if ((characteristic.prop != BLECharacteristicProps.Write) && (characteristic.prop != BLECharacteristicProps.ReadWrite))
                    return iIndex;
                // get characteristic object from BluetoothGatt
                BluetoothGattCharacteristic btCharacter = GetCharacteristic(characteristic);
                if (btCharacter == null)
                    return iIndex;
                // set value and write
                btCharacter.SetValue(data);
                // A false return means the platform did not queue the write, so no callback will
                // come and there is no need to wait.
                bool bRes = BLE_gatt.WriteCharacteristic(btCharacter);
                if (!bRes)
                    return iIndex;
                // wait
                bool bSignalled = BLE_write_event.WaitOne(5000);
                // Reset right after the wait so the next write waits for its own callback.
                BLE_write_event.Reset();
                if (!bSignalled)
                    return iIndex;
                // The whole buffer is reported as written because a single characteristic write
                // sends it all.
                iIndex = data.Length;
            }
            return iIndex;
        }
        public int Write_BT(byte[] data)
        {
            // Returns whatever the classic thread's Write returns, or -1 when the link is not
            // Ready or the thread is gone.
            int iIndex = -1;
            if (data == null)
                return iIndex;
            if (state != BTState.Ready)
                return iIndex;
            if (this.BLEDevice == null)
                return iIndex;
            if (this.BLEDevice.BTVersion == BluetoothVersion.LowEnergy)
                return iIndex;
            if ((this.BLEDevice.BTVersion == BluetoothVersion.Classic) || (this.BLEDevice.BTVersion == BluetoothVersion.Dual))
            {
                if (bt_classic_thread == null)
                    return iIndex;
                // A thread that has finished or been interrupted can no longer write, so -1 is
                // returned without calling it.
                if (!bt_classic_thread.IsAlive)
                    return iIndex;
                if (bt_classic_thread.IsInterrupted)
                    return iIndex;
                iIndex = bt_classic_thread.Write(data);
            }
            return iIndex;
        }
        public int Read_BLE(BLECharacteristic characteristic)
        {
            // Returns 0 once a read request is queued; the value comes later through
            // BLE_OnCharacteristicReaded and BT_ReceivedData.
            int iIndex = -1;
            if (this.BLEDevice == null)
                return iIndex;
            if ((this.BLEDevice.BTVersion == BluetoothVersion.LowEnergy) || (this.BLEDevice.BTVersion == BluetoothVersion.Dual))
            {
                // find characteristic from BluetoothGatt
                BluetoothGattCharacteristic btCharacter = GetCharacteristic(characteristic);
                if (btCharacter == null)
                    return iIndex;
                // request characteristic value
                bool bRet = BLE_gatt.ReadCharacteristic(btCharacter);
                // A false return means the platform did not queue the read, so no read callback
                // will follow.
                if (!bRet)
                    return iIndex;
                // !! wait for read event !!
                iIndex = 0;
            }
            return iIndex;
        }
        public int Read_BT()
        {
            // Returns -1 without a connected device and 0 otherwise; classic data arrives
            // unprompted through OnBTClassicDataReceived.
            int iIndex = -1;
            if (this.BLEDevice == null)
                return iIndex;

            // !!! use interupt to notify received data !!!

            // !!! currently, useless
            iIndex = 0;
            return iIndex;
        }
        public BTState GetBLEState()
        {
            return state;
        }

        private bool CheckIfPresent(string device_name, string device_address)
        {
            // Empty names or addresses report not present; the discovery handlers never pass an
            // empty name, having already dropped it.
            if (string.IsNullOrEmpty(device_name))
                return false;
            if (string.IsNullOrEmpty(device_address))
                return false;
            if (BT_AvailableDevices != null && BT_AvailableDevices.Count > 0)
            {
                for (int i = 0; i < BT_AvailableDevices.Count; i++)
                {
                    // List entries whose name or address is empty are skipped and can never count
                    // as a duplicate.
                    string strName = BT_AvailableDevices[i].Name;
                    if (string.IsNullOrEmpty(strName))
                        continue;
                    string strAddr = BT_AvailableDevices[i].Address;
                    if (string.IsNullOrEmpty(strAddr))
                        continue;
                    // A device counts as present only when both name and address match exactly, so
                    // one address seen under a second name is added again.
                    if (string.Compare(device_name, strName) == 0 && string.Compare(device_address, strAddr) == 0)
                        return true;
                }
            }
            return false;
        }

        #region BLE GATT Callback
        private void BLE_OnConnectionStateChange(BluetoothGatt gatt, [GeneratedEnum] GattStatus status, [GeneratedEnum] ProfileState newState)
        {
            // The status argument is ignored; only the new profile state decides what happens.
            if (newState == ProfileState.Connected)
            {
                logger("BLE_OnConnectionStateChange Connected to GATT server.");
                state = BTState.Connected;
                if (this.BLEDevice == null)
                {
                    logger("BLE_OnConnectionStateChange BLEDevice is null.");
                }
                else if (this.BLEDevice.bNeedPair)
                {
                    // When pairing is required, discovery starts now only if the device is already
                    // bonded; otherwise a bond is started and the Bonded broadcast starts
                    // discovery later.
                    if (SelectedDevice == null)
                    {
                        logger("BLE_OnConnectionStateChange SelectedDevice is null.");
                    }
                    else
                    {
                        logger("BLE_OnConnectionStateChange BLEDevice need pair.");
                        if (SelectedDevice.BondState == Bond.Bonded)
                        {
                            if (BLE_gatt == null)
                            {
                                logger("BLE_OnConnectionStateChange BLE_gatt is null.");
                            }
                            else
                            {
                                logger("BLE_OnConnectionStateChange BLE_gatt.DiscoverServices()");
                                BLE_gatt.DiscoverServices();
                            }
                        }
                        else if (SelectedDevice.BondState == Bond.None)
                        {
                            logger("BLE_OnConnectionStateChange SelectedDevice.CreateBond()");
                            // A false result means the bond request was refused; the connection
                            // stays at Connected and never reaches Ready.
                            bool res = SelectedDevice.CreateBond();
                            if (!res)
                            {
                                logger("BLE_OnConnectionStateChange can't bond device.");
                            }
                        }
                    }
                }
                else
                {
                    // Without pairing, discovery starts at once; BLE_OnServicesDiscovered then
                    // makes the link Ready.
                    if (BLE_gatt == null)
                    {
                        logger("BLE_OnConnectionStateChange BLE_gatt is null.");
                    }
                    else
                    {
                        logger("BLE_OnConnectionStateChange BLE_gatt.DiscoverServices()");
                        BLE_gatt.DiscoverServices();
                    }
                }
            }
            else if (newState == ProfileState.Disconnected)
            {
                logger("BLE_OnConnectionStateChange Disconnected.");
                // Disconnect drops the cached services and the target, and the GATT client is
                // released. BLEDevice is kept until the notification below has passed it to
                // listeners.
                Disconnect();
                gatt.Close();
                state = BTState.Disconnected;
                // Notify back
                Device.BeginInvokeOnMainThread(() =>
                {
                    // BLEDevice is read and cleared inside the same main thread action, so
                    // listeners still receive the disconnected device.
                    BT_Disconnected?.Invoke(this, this.BLEDevice);
                    this.BLEDevice = null;
                });
            }
            else if (newState == ProfileState.Connecting)
            {
                // Intermediate states are recorded only; they raise no event.
                state = BTState.Connecting;
                logger("BLE_OnConnectionStateChange Connecting.");
            }
            else if (newState == ProfileState.Disconnecting)
            {
                state = BTState.Disconnecting;
                logger("BLE_OnConnectionStateChange Disconnecting.");
            }
        }
        public void BLE_OnServicesDiscovered(BluetoothGatt gatt, [GeneratedEnum] GattStatus status)
        {
            // The cache is emptied each time, so a repeated discovery replaces the earlier
            // services instead of adding to them.
            if (BLE_gattServices == null)
                BLE_gattServices = new List<BluetoothGattService>();
            BLE_gattServices.Clear();
            // On a failed discovery the cache stays empty, the state stays Connected, and no
            // connected event is raised.
            if (status == GattStatus.Success)
            {
                foreach (var service in BLE_services)
                {
                    if (service == null)
                        continue;
                    UUID gattUUID = UUID.FromString(service.UUID);
                    if (gattUUID == null)
                        continue;
                    // A requested service the device lacks is skipped without any error, so only
                    // services that exist are cached.
                    BluetoothGattService gattService = BLE_gatt.GetService(gattUUID);
                    if (gattService == null)
                        continue;
                    logger("BLE_OnServicesDiscovered Found BLE Service.");
                    BLE_gattServices.Add(gattService);
                    // get characteristic object from BluetoothGattService
                    IList<BluetoothGattCharacteristic> gattCharacteristics = gattService.Characteristics;
                    // Example: a requested service lists characteristics A and B but the device
                    // offers only A; A is set up and B is skipped, so Write_BLE on B later returns
                    // -1.
                    foreach (var character in service.characteristics)
                    {
                        foreach (var gattCharacteristic in gattCharacteristics)
                        {
                            if (gattCharacteristic.Uuid.CompareTo(UUID.FromString(character.UUID)) == 0)
                            {
                                logger("BLE_OnServicesDiscovered Characteristic uuid: " + character.UUID);
                                // Write characteristics get the default write type, which waits
                                // for a response and so triggers the callback Write_BLE waits on;
                                // every matched characteristic then has change notifications
                                // enabled locally, and no descriptor is written.
                                if ((character.prop == BLECharacteristicProps.Write) || (character.prop == BLECharacteristicProps.ReadWrite))
                                {
                                    gattCharacteristic.WriteType = GattWriteType.Default;
                                }
                                // register for notification
                                BLE_gatt.SetCharacteristicNotification(gattCharacteristic, true);
                                if ((character.prop == BLECharacteristicProps.Read) || (character.prop == BLECharacteristicProps.ReadWrite))
                                {
                                    logger("BLE_OnServicesDiscovered Rx Characteristic uuid: " + character.UUID);
                                }
                                // Only the first device characteristic with the matching UUID is
                                // set up.
                                break;
                            }
                        }
                    }
                }
                // The link is marked Ready even if none of the requested services was found.
                this.BLEDevice.IsConnected = true;
                state = BTState.Ready;
                // Notify back
                Device.BeginInvokeOnMainThread(() =>
                {
                    BT_Connected?.Invoke(this, (this.BLEDevice, false));
                });
            }
            else
            {
                // After this message the state stays Connected and no connected event is raised.
                logger("BLE_OnServicesDiscovered Can't discover services.");
            }
        }
        public void BLE_OnDescriptorWrite(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, [GeneratedEnum] GattStatus status)
        {
            if (status == GattStatus.Success)
            {
                logger("BLE_OnDescriptorWrite success: " + status.ToString());
                // The check and any error event run on a pool task, off the GATT callback thread.
                System.Threading.Tasks.Task.Run(async() => {
                    // The connected event is raised only when the link is still Connected and
                    // services are cached; a link already Ready after discovery raises BT_Error
                    // instead.
                    if (state == BTState.Connected && BLE_gattServices != null && BLE_gattServices.Count > 0)
                    {
                        this.BLEDevice.IsConnected = true;
                        logger("Ready for work.");
                        // Notify back
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            BT_Connected?.Invoke(this, (this.BLEDevice, false));
                        });
                    }
                    else
                    {
                        // BT_Error is raised on the pool task, not posted to the main thread.
                        BT_Error?.Invoke(this, (this.BLEDevice, new BTError(144, "Description Write Error")));
                    }
                });
            }
            else
            {
                logger("BLE_OnDescriptorWrite Error: " + status.ToString());
            }
        }
        public void BLE_OnCharacteristicWritten(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, [GeneratedEnum] GattStatus status)
        {
            if (status == GattStatus.Success)
            {
                logger("BLE_OnCharacteristicWritten success: " + status.ToString());
            }
            else
            {
                logger("BLE_OnCharacteristicWritten Error: " + status.ToString());
            }
            // Set on success and failure alike, so Write_BLE never waits the full timeout once a
            // callback arrives.
            BLE_write_event.Set();
        }
        public void BLE_OnCharacteristicReaded(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, [GeneratedEnum] GattStatus status)
        {
            if (status == GattStatus.Success)
            {
                logger("BLE_OnCharacteristicReaded success: " + status.ToString());
            }
            else
            {
                logger("BLE_OnCharacteristicReaded Error: " + status.ToString());
            }
            // The value is reported even when the read status was a failure, after only logging
            // it.
            if (characteristic == null)
                return;
            byte[] readData = characteristic.GetValue();
            // Only characteristics that belong to the requested services are reported; any other
            // read is dropped.
            BLECharacteristic readChar = GetBLECharacteristic(characteristic);
            if (readChar == null)
                return;
            BT_ReceivedData?.Invoke(this, (this.BLEDevice, readChar, readData));
        }
        public void BLE_OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic)
        {
            if (characteristic == null)
                return;
            byte[] readData = characteristic.GetValue();
            // Unlike reads, empty or missing notification values are dropped.
            if (readData == null || readData.Length == 0)
                return;
            BLECharacteristic readChar = GetBLECharacteristic(characteristic);
            if (readChar == null)
                return;
            BT_ReceivedData?.Invoke(this, (this.BLEDevice, readChar, readData));
        }

        #endregion

        #region (utility)
        /// <summary>
        /// Finds the live GATT characteristic by UUID across all cached services, not only the
        /// requested characteristics; if two services share the UUID, the first one cached wins.
        /// </summary>
        private BluetoothGattCharacteristic GetCharacteristic(BLECharacteristic character)
        {
            // No services are cached before discovery or after a disconnect.
            if (SelectedDevice == null || BLE_gattServices == null)
            {
                return null;
            }
            foreach (var service in BLE_gattServices)
            {
                IList<BluetoothGattCharacteristic> characteristics = service.Characteristics;
                foreach (var characteristic in characteristics)
                {
                    // The requested UUID is parsed again for every comparison, so a malformed UUID
                    // string throws here.
                    if (characteristic.Uuid.CompareTo(UUID.FromString(character.UUID)) == 0)
                    {
                        return characteristic;
                    }
                }
            }
            return null;
        }
        private BLECharacteristic GetBLECharacteristic(BluetoothGattCharacteristic character)
        {
            // Returns null before any connect call has matched a platform device.
            if (SelectedDevice == null)
            {
                return null;
            }
            // Searches the requested definitions in order, so the first declared characteristic
            // with the UUID is returned.
            foreach (var service in BLE_services)
            {
                foreach (var characteristic in service.characteristics)
                {
                    if (character.Uuid.CompareTo(UUID.FromString(characteristic.UUID)) == 0)
                    {
                        return characteristic;
                    }
                }
            }
            return null;
        }
        #endregion

        #region Bluetooth Classic Thread Callback
        public void OnBTClassicDataReceived(byte[] data)
        {
            logger("OnBTClassicDataReceived");
            // Raised on the calling thread, not the main thread, with a null characteristic
            // because the classic link has none.
            this.BT_ReceivedData?.Invoke(this, (this.BLEDevice, null, data));
        }
        public void OnBTClassicClose()
        {
            logger("OnBTClassicClose");
            // State changes at once, but BLEDevice is cleared only after listeners have received
            // it on the main thread.
            state = BTState.Disconnected;
            // Notify back
            Device.BeginInvokeOnMainThread(() =>
            {
                BT_Disconnected?.Invoke(this, this.BLEDevice);
                this.BLEDevice = null;
            });
        }
        #endregion

        #region Android Location
        public DeviceBluetoothState GetDeviceBluetoothState()
        {
            return GetBluetoothStateFromAdapter();
        }
        public DeviceLocationState GetDeviceLocationState()
        {
            // Location matters to scanning only on API 26 and later, the same versions on which
            // StartScan checks it.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                bool _state = CheckLocationServiceEnabled();
                return _state ? DeviceLocationState.On : DeviceLocationState.Off;
            }
            else
            {
                // On older versions location is reported as On, since nothing here depends on it.
                return DeviceLocationState.On;
            }
        }
        private DeviceBluetoothState GetBluetoothStateFromAdapter()
        {
            // This local shadows the state property, so the manager's connection state is not
            // changed here.
            DeviceBluetoothState state = DeviceBluetoothState.Unknown;
            if (BluetoothAdapter.DefaultAdapter == null)
                return DeviceBluetoothState.Unknown;
            // Any adapter state without a case below leaves the result at Unknown.
            switch (BluetoothAdapter.DefaultAdapter.State)
            {
                case Android.Bluetooth.State.Off:
                    state = DeviceBluetoothState.Off;
                    break;
                case Android.Bluetooth.State.TurningOff:
                    state = DeviceBluetoothState.TurningOff;
                    break;
                case Android.Bluetooth.State.On:
                    state = DeviceBluetoothState.On;
                    break;
                case Android.Bluetooth.State.TurningOn:
                    state = DeviceBluetoothState.TurningOn;
                    break;
                case Android.Bluetooth.State.Connecting:
                    state = DeviceBluetoothState.Connecting;
                    break;
                case Android.Bluetooth.State.Connected:
                    state = DeviceBluetoothState.Connected;
                    break;
                case Android.Bluetooth.State.Disconnecting:
                    state = DeviceBluetoothState.Disconnecting;
                    break;
                case Android.Bluetooth.State.Disconnected:
                    state = DeviceBluetoothState.Disconnected;
                    break;
            }
            return state;
        }
        #endregion
    }
}
