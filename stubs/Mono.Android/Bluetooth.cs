// Stand-in for Android's Bluetooth (Android.Bluetooth, Android.Bluetooth.LE): one adapter, on, whose
// nearby devices are simulated charge controllers (SimulatedDevices.cs). As on Android, GATT
// callbacks come in order on a binder thread; broadcasts and scan results on the main thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Android.Content;
using Java.Util;

namespace Android.Bluetooth
{
    public enum State
    {
        Off = 10,
        TurningOn = 11,
        On = 12,
        TurningOff = 13,
        Disconnected = 0,
        Connecting = 1,
        Connected = 2,
        Disconnecting = 3,
    }

    public enum Bond
    {
        None = 10,
        Bonding = 11,
        Bonded = 12,
    }

    public enum BluetoothDeviceType
    {
        Unknown = 0,
        Classic = 1,
        Le = 2,
        Dual = 3,
    }

    public enum BluetoothTransports
    {
        Auto = 0,
        Bredr = 1,
        Le = 2,
    }

    public enum GattStatus
    {
        Success = 0,
        Failure = 257,
    }

    public enum ProfileState
    {
        Disconnected = 0,
        Connecting = 1,
        Connected = 2,
        Disconnecting = 3,
    }

    public enum GattWriteType
    {
        NoResponse = 1,
        Default = 2,
    }

    public class BluetoothAdapter
    {
        public const string ActionStateChanged = "android.bluetooth.adapter.action.STATE_CHANGED";
        public const string ExtraState = "android.bluetooth.adapter.extra.STATE";

        internal readonly List<SimulatedDevice> Nearby;
        CancellationTokenSource discovery;

        BluetoothAdapter(List<SimulatedDevice> nearby)
        {
            Nearby = nearby;
            BluetoothLeScanner = new LE.BluetoothLeScanner(this);
        }

        /// <summary>
        /// Never null here, so code that checks for a device without Bluetooth never sees that
        /// case; on Android this property gives null when the device has no Bluetooth adapter.
        /// </summary>
        public static BluetoothAdapter DefaultAdapter { get; private set; } = new BluetoothAdapter(new List<SimulatedDevice>());

        /// <summary>Host hook: a fresh adapter, on, with the devices of a data file nearby.</summary>
        public static void Reset(string devicesFile)
        {
            DefaultAdapter = new BluetoothAdapter(devicesFile == null ? new List<SimulatedDevice>() : SimulatedDevice.Load(devicesFile));
        }

        /// <summary>Host hook: the simulated device of that address.</summary>
        public SimulatedDevice GetSimulatedDevice(string address) => Nearby.FirstOrDefault(d => d.Address == address);

        public State State { get; private set; } = State.On;

        public bool IsEnabled => State == State.On;

        public bool IsDiscovering => discovery != null;

        public LE.BluetoothLeScanner BluetoothLeScanner { get; }

        /// <summary>
        /// Goes straight to On with one broadcast, with no TurningOn step; Android turns the
        /// adapter on asynchronously and broadcasts TurningOn before On.
        /// </summary>
        public bool Enable() => SetState(State.On);

        public bool Disable()
        {
            CancelDiscovery();
            BluetoothLeScanner.StopScan(null);
            foreach (var device in Nearby)
                device.DropLink();
            // Goes straight to Off with no TurningOff broadcast, unlike Android, which broadcasts
            // TurningOff first.
            return SetState(State.Off);
        }

        bool SetState(State state)
        {
            State = state;
            // The broadcast carries only the new state; Android's state-change intent also carries
            // the previous state.
            Android.App.Application.Context.SendBroadcast(new Intent(ActionStateChanged).PutExtra(ExtraState, (int)state));
            return true;
        }

        /// <summary>Classic discovery: one ACTION_FOUND broadcast per classic device nearby.</summary>
        public bool StartDiscovery()
        {
            if (!IsEnabled)
                return false;
            // No discovery-started or discovery-finished broadcasts are sent, and discovery never
            // ends by itself: IsDiscovering stays true until CancelDiscovery. Android's discovery
            // finishes on its own after a scan period.
            var cts = discovery = new CancellationTokenSource();
            int delay = 0;
            foreach (var device in Nearby.Where(d => d.Type == BluetoothDeviceType.Classic))
                OS.Looper.MainLooper.PostDelayed(() =>
                {
                    if (!cts.IsCancellationRequested)
                        Android.App.Application.Context.SendBroadcast(new Intent(BluetoothDevice.ActionFound).PutExtra(BluetoothDevice.ExtraDevice, new BluetoothDevice(device)));
                }, delay += 200);
            return true;
        }

        public bool CancelDiscovery()
        {
            discovery?.Cancel();
            discovery = null;
            return true;
        }
    }

    public class BluetoothDevice
    {
        public const string ActionFound = "android.bluetooth.device.action.FOUND";
        public const string ExtraDevice = "android.bluetooth.device.extra.DEVICE";
        public const string ActionBondStateChanged = "android.bluetooth.device.action.BOND_STATE_CHANGED";
        public const string ExtraBondState = "android.bluetooth.device.extra.BOND_STATE";

        internal readonly SimulatedDevice Simulated;

        internal BluetoothDevice(SimulatedDevice simulated)
        {
            Simulated = simulated;
        }

        public string Name => Simulated.Name;
        public string Address => Simulated.Address;
        public BluetoothDeviceType Type => Simulated.Type;
        public Bond BondState => Simulated.BondState;

        /// <summary>Pairs with the device: BONDING, then BONDED broadcasts.</summary>
        public bool CreateBond()
        {
            if (Simulated.BondState != Bond.None)
                return false;
            Simulated.BondState = Bond.Bonding;
            Broadcast(Bond.Bonding);
            OS.Looper.MainLooper.PostDelayed(() =>
            {
                Simulated.BondState = Bond.Bonded;
                Broadcast(Bond.Bonded);
            }, 100);
            return true;
        }

        void Broadcast(Bond state) =>
            Android.App.Application.Context.SendBroadcast(new Intent(ActionBondStateChanged).PutExtra(ExtraDevice, this).PutExtra(ExtraBondState, (int)state));

        /// <summary>
        /// The context, autoConnect and transport are ignored, and the link comes up if the adapter
        /// is on; on Android, autoConnect true waits for the device to become available.
        /// </summary>
        public BluetoothGatt ConnectGatt(Context context, bool autoConnect, BluetoothGattCallback callback, BluetoothTransports transport)
        {
            var gatt = new BluetoothGatt(Simulated, callback);
            gatt.Connect();
            return gatt;
        }

        /// <summary>
        /// The UUID is ignored, and any bonded simulated device accepts the socket.
        /// </summary>
        public BluetoothSocket CreateRfcommSocketToServiceRecord(UUID uuid) => new BluetoothSocket(Simulated);
    }

    public abstract class BluetoothGattCallback
    {
        public virtual void OnConnectionStateChange(BluetoothGatt gatt, [Runtime.GeneratedEnum] GattStatus status, [Runtime.GeneratedEnum] ProfileState newState)
        {
        }

        public virtual void OnServicesDiscovered(BluetoothGatt gatt, [Runtime.GeneratedEnum] GattStatus status)
        {
        }

        public virtual void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, [Runtime.GeneratedEnum] GattStatus status)
        {
        }

        public virtual void OnCharacteristicRead(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, [Runtime.GeneratedEnum] GattStatus status)
        {
        }

        public virtual void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic)
        {
        }

        public virtual void OnDescriptorWrite(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, [Runtime.GeneratedEnum] GattStatus status)
        {
        }
    }

    public class BluetoothGattDescriptor
    {
    }

    public class BluetoothGattCharacteristic
    {
        byte[] value;

        internal BluetoothGattCharacteristic(UUID uuid)
        {
            Uuid = uuid;
        }

        public UUID Uuid { get; }

        public GattWriteType WriteType { get; set; } = GattWriteType.Default;

        public bool SetValue(byte[] value)
        {
            this.value = value;
            return true;
        }

        public byte[] GetValue() => value;
    }

    public class BluetoothGattService
    {
        internal BluetoothGattService(UUID uuid, IEnumerable<UUID> characteristics)
        {
            Uuid = uuid;
            Characteristics = characteristics.Select(c => new BluetoothGattCharacteristic(c)).ToList();
        }

        public UUID Uuid { get; }

        public IList<BluetoothGattCharacteristic> Characteristics { get; }
    }

    /// <summary>
    /// A GATT client link to a simulated device. Each request is answered by its callback on a
    /// worker thread, one at a time, in order.
    /// </summary>
    public class BluetoothGatt
    {
        readonly SimulatedDevice device;
        readonly BluetoothGattCallback callback;
        List<BluetoothGattService> services;
        internal bool Connected;

        internal BluetoothGatt(SimulatedDevice device, BluetoothGattCallback callback)
        {
            this.device = device;
            this.callback = callback;
        }

        void Answer(Action action) => Binder.Run(action);

        /// <summary>A link takes a few tens of milliseconds to come up.</summary>
        internal void Connect()
        {
            Binder.Run(() =>
            {
                if (!Bluetooth.BluetoothAdapter.DefaultAdapter.IsEnabled)
                {
                    callback.OnConnectionStateChange(this, GattStatus.Failure, ProfileState.Disconnected);
                    return;
                }
                Connected = true;
                device.Attach(this);
                callback.OnConnectionStateChange(this, GattStatus.Success, ProfileState.Connected);
            }, 30);
        }

        /// <summary>
        /// Ends the link, from the app or from the device; the callback tells of it only when the
        /// link was up.
        /// </summary>
        public void Disconnect()
        {
            Answer(Dropped);
        }

        void Dropped()
        {
            if (!Connected)
                return;
            Connected = false;
            device.Detach(this);
            callback.OnConnectionStateChange(this, GattStatus.Success, ProfileState.Disconnected);
        }

        /// <summary>Releases the client: the link, if still up, ends with no callback.</summary>
        public void Close()
        {
            Connected = false;
            device.Detach(this);
        }

        public bool DiscoverServices()
        {
            if (!Connected)
                return false;
            Answer(() =>
            {
                services = device.Services().Select(s => new BluetoothGattService(UUID.FromString(s.Key), s.Value.Select(UUID.FromString))).ToList();
                callback.OnServicesDiscovered(this, GattStatus.Success);
            });
            return true;
        }

        public BluetoothGattService GetService(UUID uuid) => services?.FirstOrDefault(s => s.Uuid.CompareTo(uuid) == 0);

        /// <summary>
        /// Enables nothing and gives whether the link is up. Android's call turns on local delivery
        /// of notifications and fails only on error.
        /// </summary>
        public bool SetCharacteristicNotification(BluetoothGattCharacteristic characteristic, bool enable) => Connected;

        /// <summary>
        /// Requests are queued on the binder thread and always accepted while connected; Android
        /// allows one outstanding GATT operation and returns false for a request made before the
        /// last one's callback.
        /// </summary>
        public bool WriteCharacteristic(BluetoothGattCharacteristic characteristic)
        {
            if (!Connected)
                return false;
            var value = characteristic.GetValue()?.ToArray();
            Answer(() =>
            {
                if (!Connected)
                    return;
                bool ok = device.Write(characteristic.Uuid.ToString(), value);
                callback.OnCharacteristicWrite(this, characteristic, ok ? GattStatus.Success : GattStatus.Failure);
            });
            return true;
        }

        public bool ReadCharacteristic(BluetoothGattCharacteristic characteristic)
        {
            if (!Connected)
                return false;
            Answer(() =>
            {
                if (!Connected)
                    return;
                var value = device.Read(characteristic.Uuid.ToString());
                characteristic.SetValue(value);
                callback.OnCharacteristicRead(this, characteristic, value != null ? GattStatus.Success : GattStatus.Failure);
            });
            return true;
        }
    }

    /// <summary>
    /// Android's binder thread for GATT callbacks: they run one at a time, in order, on a
    /// background thread, and an exception one throws ends the app, here by being thrown again on
    /// the main thread.
    /// </summary>
    static class Binder
    {
        static readonly OS.Looper looper = OS.Looper.StartThread("binder");

        internal static void Run(Action action, long delayMillis = 2)
        {
            looper.PostDelayed(() =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    var info = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e);
                    OS.Looper.MainLooper.Post(info.Throw);
                }
            }, delayMillis);
        }
    }

    interface IDataAvailable
    {
        bool WaitForData(int millis);
    }

    /// <summary>An RFCOMM link to a simulated classic device.</summary>
    public class BluetoothSocket
    {
        readonly SimulatedDevice device;

        internal BluetoothSocket(SimulatedDevice device)
        {
            this.device = device;
        }

        public bool IsConnected { get; private set; }

        public Stream InputStream { get; private set; }

        public Stream OutputStream { get; private set; }

        public void Connect()
        {
            // An unbonded device fails at once here, where Android's secure RFCOMM connect starts
            // pairing instead.
            if (device.BondState != Bond.Bonded || !BluetoothAdapter.DefaultAdapter.IsEnabled)
                throw new IOException("read failed, socket might closed or timeout");
            var input = new DeviceInputStream();
            InputStream = input;
            OutputStream = new DeviceOutputStream(device, input);
            device.AttachSocket(this);
            IsConnected = true;
        }

        public void Close()
        {
            if (!IsConnected)
                return;
            IsConnected = false;
            device.DetachSocket(this);
            InputStream.Close();
            OutputStream.Close();
        }
    }

    /// <summary>What the device sends: bytes queued for the reader.</summary>
    class DeviceInputStream : Stream, IDataAvailable
    {
        readonly Queue<byte> pending = new Queue<byte>();
        bool closed;

        internal void Enqueue(byte[] data)
        {
            lock (pending)
            {
                foreach (var b in data)
                    pending.Enqueue(b);
                Monitor.PulseAll(pending);
            }
        }

        public bool WaitForData(int millis)
        {
            lock (pending)
            {
                if (closed)
                    throw new IOException("socket closed");
                if (pending.Count == 0)
                    Monitor.Wait(pending, millis);
                return pending.Count > 0;
            }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            lock (pending)
            {
                while (pending.Count == 0 && !closed)
                    Monitor.Wait(pending);
                if (closed)
                    throw new IOException("socket closed");
                int n = 0;
                while (n < count && pending.Count > 0)
                    buffer[offset + n++] = pending.Dequeue();
                return n;
            }
        }

        public override void Close()
        {
            lock (pending)
            {
                closed = true;
                Monitor.PulseAll(pending);
            }
        }

        public override bool CanRead => !closed;
        public override bool CanSeek => false;
        public override bool CanWrite => false;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public override void Flush() { }
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
    }

    /// <summary>What the app sends: handed to the device, whose answers go to the input.</summary>
    class DeviceOutputStream : Stream
    {
        readonly SimulatedDevice device;
        readonly DeviceInputStream input;
        bool closed;

        internal DeviceOutputStream(SimulatedDevice device, DeviceInputStream input)
        {
            this.device = device;
            this.input = input;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (closed)
                throw new IOException("socket closed");
            // The device answers within this call, so its reply is queued for the input stream
            // before Write returns.
            var answer = device.Receive(buffer.Skip(offset).Take(count).ToArray());
            if (answer != null && answer.Length > 0)
                input.Enqueue(answer);
        }

        public override void Close() => closed = true;

        public override bool CanRead => false;
        public override bool CanSeek => false;
        public override bool CanWrite => !closed;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public override void Flush() { }
        public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
    }
}

namespace Android.Bluetooth.LE
{
    public enum ScanMode
    {
        LowPower = 0,
        Balanced = 1,
        LowLatency = 2,
    }

    public enum ScanCallbackType
    {
        AllMatches = 1,
    }

    /// <summary>The simulated scan has one speed: the mode is not kept.</summary>
    public class ScanSettings
    {
        public class Builder
        {
            public Builder SetScanMode(ScanMode mode) => this;

            public ScanSettings Build() => new ScanSettings();
        }
    }

    public class ScanFilter
    {
        public UUID ServiceUuid { get; private set; }

        public class Builder
        {
            readonly ScanFilter filter = new ScanFilter();

            public Builder SetServiceUuid(OS.ParcelUuid uuid)
            {
                filter.ServiceUuid = uuid.Uuid;
                return this;
            }

            public ScanFilter Build() => filter;
        }
    }

    public class ScanRecord
    {
        public string DeviceName { get; internal set; }
    }

    public class ScanResult
    {
        public BluetoothDevice Device { get; internal set; }
        public ScanRecord ScanRecord { get; internal set; }
    }

    public abstract class ScanCallback
    {
        public virtual void OnScanResult([Runtime.GeneratedEnum] ScanCallbackType callbackType, ScanResult result)
        {
        }
    }

    public class BluetoothLeScanner
    {
        readonly BluetoothAdapter adapter;
        CancellationTokenSource scan;

        internal BluetoothLeScanner(BluetoothAdapter adapter)
        {
            this.adapter = adapter;
        }

        /// <summary>
        /// Reports each advertising LE device nearby that passes the filters (a filter names a
        /// service the device advertises).
        /// </summary>
        public void StartScan(IList<ScanFilter> filters, ScanSettings settings, ScanCallback callback)
        {
            var cts = scan = new CancellationTokenSource();
            int delay = 0;
            // Settings are ignored, and each matching device is reported once per scan; Android's
            // AllMatches callback type reports every advertisement it hears, again and again.
            foreach (var device in adapter.Nearby.Where(d => d.Type == BluetoothDeviceType.Le))
                OS.Looper.MainLooper.PostDelayed(() =>
                {
                    if (cts.IsCancellationRequested)
                        return;
                    if (filters != null && filters.Count > 0 && !filters.Any(f => f.ServiceUuid == null || device.Advertises(f.ServiceUuid)))
                        return;
                    // The scan record carries only the device name, with no advertised services,
                    // RSSI or raw bytes.
                    callback.OnScanResult(ScanCallbackType.AllMatches, new ScanResult { Device = new BluetoothDevice(device), ScanRecord = new ScanRecord { DeviceName = device.Name } });
                }, delay += 100);
        }

        /// <summary>
        /// The callback argument is ignored: any running scan stops.
        /// </summary>
        public void StopScan(ScanCallback callback)
        {
            scan?.Cancel();
            scan = null;
        }
    }
}
