// The simulated charge controllers that the Bluetooth stand-in finds nearby (a device: a plain
// stand-in, ../../shared/device-protocol.md). Each holds its bytes, read from a data file, and answers
// from them: reads return what is stored, writes store, an index selects a record, a PIN is compared,
// a logger command changes the logger image.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace Android.Bluetooth
{
    public class SimulatedDevice
    {
        const string UuidTail = "0000-0000-55F8-0840-5404A6B91B26";
        const string WesternService = "01000000-0000-55f8-0840-5404a6b91b26";
        const string GapService = "00001800-0000-1000-8000-00805f9b34fb";
        const string GapName = "00002a00-0000-1000-8000-00805f9b34fb";

        readonly Dictionary<string, byte[]> chars = new Dictionary<string, byte[]>();
        readonly List<byte[]> data0 = new List<byte[]>();
        readonly List<byte[]> data1 = new List<byte[]>();
        readonly List<BluetoothGatt> links = new List<BluetoothGatt>();
        readonly StringBuilder line = new StringBuilder();
        BluetoothSocket socket;
        byte[] recordIndex = new byte[1];
        byte registerValue, registerAddress;

        public string Name { get; private set; }
        public string Address { get; private set; }
        /// <summary>WDualB, WDualB-E, SPB20 or SPB-LS.</summary>
        public string Kind { get; private set; }
        /// <summary>The PIN (a host may change it, as another tablet would).</summary>
        public ushort Pin { get; set; }
        public Bond BondState { get; internal set; } = Bond.None;
        public byte[] Logger { get; private set; }
        string gapName;

        public BluetoothDeviceType Type => Kind == "SPB-LS" ? BluetoothDeviceType.Classic : BluetoothDeviceType.Le;

        bool IsSPB20 => Kind == "SPB20";

        static string Uuid(string shortId) => (shortId + UuidTail).ToLowerInvariant();

        string IndexChar => Uuid(IsSPB20 ? "0106" : "0105");
        string Data0Char => Uuid(IsSPB20 ? "0107" : "0106");
        string Data1Char => Uuid(IsSPB20 ? "0108" : "0107");
        string PinChar => Uuid(IsSPB20 ? "0109" : "0108");

        /// <summary>The devices of a data file (see stubs/AndroidHost/devices.json).</summary>
        public static List<SimulatedDevice> Load(string path)
        {
            using (var doc = JsonDocument.Parse(File.ReadAllText(path)))
                return doc.RootElement.GetProperty("devices").EnumerateArray().Select(FromJson).ToList();
        }

        static byte[] Hex(string hex) => Convert.FromHexString(hex.Replace(" ", ""));

        static SimulatedDevice FromJson(JsonElement e)
        {
            var d = new SimulatedDevice
            {
                Name = e.GetProperty("name").GetString(),
                Address = e.GetProperty("address").GetString(),
                Kind = e.GetProperty("type").GetString(),
            };
            if (e.TryGetProperty("pin", out var pin))
                d.Pin = pin.GetUInt16();
            d.gapName = e.TryGetProperty("gapName", out var gap) ? gap.GetString() : d.Name;
            if (e.TryGetProperty("bonded", out var bonded) && bonded.GetBoolean())
                d.BondState = Bond.Bonded;
            if (e.TryGetProperty("characteristics", out var chars))
                foreach (var c in chars.EnumerateObject())
                    d.chars[Uuid(c.Name)] = Hex(c.Value.GetString());
            if (e.TryGetProperty("data0", out var r0))
                d.data0.AddRange(r0.EnumerateArray().Select(r => Hex(r.GetString())));
            if (e.TryGetProperty("data1", out var r1))
                d.data1.AddRange(r1.EnumerateArray().Select(r => Hex(r.GetString())));
            if (e.TryGetProperty("logger", out var logger))
                d.Logger = Hex(logger.GetString());
            if (d.Type == BluetoothDeviceType.Le)
            {
                int last = d.IsSPB20 ? 9 : 8;
                for (int i = 1; i <= last; i++)
                    if (!d.chars.ContainsKey(Uuid("010" + i)))
                        d.chars[Uuid("010" + i)] = new byte[17];
                d.recordIndex = new byte[d.IsSPB20 ? 4 : 1];
            }
            return d;
        }

        /// <summary>Host hook: the stored value of a characteristic ("0102").</summary>
        public byte[] GetCharacteristic(string id)
        {
            lock (this)
                return chars.TryGetValue(Uuid(id), out var v) ? v.ToArray() : null;
        }

        /// <summary>Host hook: the device records new values as record n (0: the live one).</summary>
        public void SetRecord(int n, byte[] record0, byte[] record1)
        {
            lock (this)
            {
                while (data0.Count <= n)
                    data0.Add(new byte[17]);
                while (data1.Count <= n)
                    data1.Add(new byte[17]);
                data0[n] = record0.ToArray();
                data1[n] = record1.ToArray();
            }
        }

        /// <summary>Host hook: record n as the device would answer it (DATA0, DATA1).</summary>
        public (byte[] data0, byte[] data1) GetRecord(int n)
        {
            lock (this)
                return (Record(data0, n), Record(data1, n));
        }

        internal bool Advertises(Java.Util.UUID service) => service.CompareTo(Java.Util.UUID.FromString(WesternService)) == 0;

        internal Dictionary<string, string[]> Services() => new Dictionary<string, string[]>
        {
            [WesternService] = chars.Keys.ToArray(),
            [GapService] = new[] { GapName },
        };

        internal void Attach(BluetoothGatt gatt)
        {
            lock (links)
                links.Add(gatt);
        }

        internal void Detach(BluetoothGatt gatt)
        {
            lock (links)
                links.Remove(gatt);
        }

        internal void AttachSocket(BluetoothSocket s) => socket = s;

        internal void DetachSocket(BluetoothSocket s)
        {
            if (socket == s)
                socket = null;
        }

        /// <summary>Host hook: the device drops its links, as when it is switched off.</summary>
        public void DropLink()
        {
            List<BluetoothGatt> gatts;
            lock (links)
                gatts = links.ToList();
            foreach (var gatt in gatts)
                gatt.Disconnect();
            socket?.Close();
        }

        static byte[] Record(List<byte[]> records, int n) => n >= 0 && n < records.Count ? records[n].ToArray() : new byte[17];

        int RecordNumber => recordIndex.Aggregate(0, (n, b) => (n << 8) | b);

        internal byte[] Read(string uuid)
        {
            lock (this)
            {
                if (uuid == GapName)
                    return Encoding.UTF8.GetBytes(gapName ?? "");
                if (uuid == Data0Char)
                {
                    var r = Record(data0, RecordNumber);
                    if (!IsSPB20)
                        r[0] = recordIndex[0];
                    return r;
                }
                if (uuid == Data1Char)
                {
                    var r = Record(data1, RecordNumber);
                    if (IsSPB20)
                        Array.Copy(recordIndex, 0, r, 13, 4);
                    return r;
                }
                return chars.TryGetValue(uuid, out var v) ? v.ToArray() : null;
            }
        }

        internal bool Write(string uuid, byte[] value)
        {
            bool reboot = false;
            lock (this)
            {
                if (value == null || !chars.ContainsKey(uuid) || uuid == Data0Char || uuid == Data1Char)
                    return false;
                if (uuid == IndexChar)
                {
                    if (value.Length != recordIndex.Length)
                        return false;
                    recordIndex = value.ToArray();
                }
                else if (uuid == PinChar)
                {
                    value = AnswerPin(value);
                }
                else if (uuid == Uuid("0102") && IsSPB20 && value.Length == 17)
                {
                    // Boot loader, hardware and firmware versions are read-only.
                    Array.Copy(chars[uuid], 11, value, 11, 6);
                }
                else if (uuid == Uuid("0104") && value.Length == 17)
                {
                    // `11 10 0F ..`: the SPB20 restarts into its boot loader and drops the link.
                    reboot = IsSPB20 && value[0] == 0x11 && value[1] == 0x10 && value[2] == 0x0F;
                    ApplyCommands(value);
                }
                chars[uuid] = value.ToArray();
            }
            if (reboot)
                Binder.Run(DropLink, 300);
            return true;
        }

        /// <summary>
        /// Login `00 01 PIN 00 00` and change `00 02 old new` are answered in place: `01 op ..` when
        /// the PIN matches (a change then takes the new PIN), `02 op ..` otherwise.
        /// </summary>
        byte[] AnswerPin(byte[] request)
        {
            var answer = request.ToArray();
            if (request.Length != 6 || request[0] != 0x00 || (request[1] != 0x01 && request[1] != 0x02))
                return answer;
            bool match = ((request[2] << 8) | request[3]) == Pin;
            answer[0] = (byte)(match ? 0x01 : 0x02);
            if (match && request[1] == 0x02)
                Pin = (ushort)((request[4] << 8) | request[5]);
            return answer;
        }

        /// <summary>
        /// CONF2's command bits act on the live record (index 0): the WDualB's battery choice (@15,
        /// word bit 8: battery 2) sets which battery the panel charges, DATA0's FlagService1 bit 10
        /// (battery 1) or 11 (battery 2), and bit 0 resets its counters; the SPB20's test mode (@16 bit 1), lamp level (bits 2-4)
        /// and AUX (bit 5) show in DATA1's Flag0 (bits 7, 12-14 and 9).
        /// </summary>
        void ApplyCommands(byte[] conf2)
        {
            if (IsSPB20)
            {
                while (data1.Count == 0)
                    data1.Add(new byte[17]);
                var r = data1[0];
                byte cmd = conf2[16];
                int flag = (r[3] << 8) | r[4];
                flag = (flag & ~(1 << 7)) | (((cmd >> 1) & 1) << 7);
                flag = (flag & ~(7 << 12)) | (((cmd >> 2) & 7) << 12);
                flag = (flag & ~(1 << 9)) | (((cmd >> 5) & 1) << 9);
                r[3] = (byte)(flag >> 8);
                r[4] = (byte)flag;
            }
            else
            {
                while (data0.Count == 0)
                    data0.Add(new byte[17]);
                var r = data0[0];
                r[15] = (byte)((r[15] & ~0x0C) | ((conf2[15] & 1) != 0 ? 0x08 : 0x04));
                // Flag bit 0 (@16) resets the counters: over load, over temperature, over voltage
                // and the hour counter.
                if ((conf2[16] & 1) != 0)
                    Array.Clear(conf2, 1, 8);
            }
        }

        /// <summary>
        /// SPB-LS over the serial link: `:RD0x0240,62` answers the 62-byte logger image; a setting
        /// is `:WR0x0A00,value`, `:WR0x0A01,address` and `:WR0x0900,14` (commit), each answered with
        /// its own argument byte; the commit stores the value at its address (logger offset address - 73).
        /// </summary>
        internal byte[] Receive(byte[] bytes)
        {
            var answer = new List<byte>();
            lock (this)
            {
                line.Append(Encoding.ASCII.GetString(bytes));
                string text = line.ToString();
                int end;
                while ((end = text.IndexOf("\r\n", StringComparison.Ordinal)) >= 0)
                {
                    answer.AddRange(Command(text.Substring(0, end).Trim()));
                    text = text.Substring(end + 2);
                }
                line.Clear().Append(text);
            }
            return answer.ToArray();
        }

        IEnumerable<byte> Command(string command)
        {
            var parts = command.Split(',');
            if (parts.Length != 2 || Logger == null)
                return new byte[0];
            if (parts[0] == ":RD0x0240" && int.TryParse(parts[1], out int length))
                return Logger.Take(length);
            if (!byte.TryParse(parts[1], out byte arg))
                return new byte[0];
            switch (parts[0])
            {
                case ":WR0x0A00":
                    registerValue = arg;
                    break;
                case ":WR0x0A01":
                    registerAddress = arg;
                    break;
                case ":WR0x0900":
                    int offset = registerAddress - 73;
                    if (arg == 14 && offset > 0 && offset < Logger.Length)
                        Logger[offset] = registerValue;
                    break;
                default:
                    return new byte[0];
            }
            return new[] { arg };
        }
    }
}
