/*
 * Moves bytes over the connected Bluetooth link and reacts when the link fails or drops. Writes go
 * straight to bleManager inside a retry loop. Reads ask bleManager to read, then block on
 * DataReceivedEvent until BTManager_ReceivedData, running on another thread, has added the answer
 * to the shared ReceivedDatas list. A Low Energy answer comes as one chunk per characteristic,
 * while a classic answer is gathered from several chunks into a packet of the asked length. Login,
 * password change and configuration reads are built on BLE_Write and BLE_Read, and the error and
 * disconnect handlers drop the link and return the user to the discovery page.
 */
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ralrovio.Utils;
using BLE;
using System.Collections.Concurrent;

namespace ralrovio
{
    public partial class AppState
    {
        //=========================================================
        //=========================================================
        #region ERROR HANDLING

        void OnNotSupportedDeviceError(ErrorCode ret)
        {
            LOGUtils.Log(TAG, "OnNotSupportedDeviceError with " + ret.ToString(), AppDef.VerbE, AppDef.LogAppState);
        
            // Disconnect gets false only for an invalid password and true for every other code;
            // OnLoginError applies the same test.
            Disconnect((ret != ErrorCode.BLEInvalidPassword));
            ShowWaitingView(false);
            bNavigationEnabled = false; // can't do anything
            ShowView(PageCode.Discovery);
            ShowMessageView(true, Messages.TitleError, Messages.UnsupportedDeviceError, Messages.Ok);
        }

        void OnLoginError(ErrorCode ret)
        {
            LOGUtils.Log(TAG, "OnLoginError with " + ret.ToString(), AppDef.VerbE, AppDef.LogAppState);

            Disconnect((ret != ErrorCode.BLEInvalidPassword));
            ShowWaitingView(false);
            bNavigationEnabled = false;  // can't do anything
            ShowView(PageCode.Discovery);

            // The PIN message needs discoveryVM; when it is null, an invalid password falls
            // through to the generic connection error below, as every code other than the two
            // named ones does.
            if ((discoveryVM != null) && (ret == ErrorCode.BLEInvalidPassword))
            {
                discoveryVM.ShowWrongPINMessage();
            }
            else if ((discoveryVM != null) && (ret == ErrorCode.BLEInvalidPassphrase))
            {
                ShowMessageView(true, Messages.TitleError, Messages.InvalidPassphrase, Messages.Ok);
            }
            else
            {
                ShowMessageView(true, Messages.TitleError, Messages.ConnectionError, Messages.Ok);
            }            
        }
        
        void OnChangePassphraseError()
        {
            LOGUtils.Log(TAG, "OnChangePassphraseError", AppDef.VerbE, AppDef.LogAppState);
            
            // Unlike the other two handlers, this one always passes true to Disconnect.
            Disconnect(true);
            ShowWaitingView(false);
            bNavigationEnabled = false;  // can't do anything
            ShowView(PageCode.Discovery);
            // Both entered texts are cleared so the discovery page does not offer the rejected
            // passphrase and password again.
            discoveryVM.PassphraseText = null;
            discoveryVM.PasswordText = null;
            ShowMessageView(true, Messages.TitleError, Messages.InvalidPassphrase, Messages.Ok);
        }

        private void BTManager_Disconnected(object sender, BLEDevice e)
        {
            LOGUtils.Log(TAG, "Device Disconnected", AppDef.VerbI, AppDef.LogBLE_State);

            // The connection watchdog is stopped in every state, before the branch below picks
            // what follows the disconnect.
            StopConnectionWatchdog();
            ShowWaitingView(false);
            // A disconnect made to start a scan or to switch devices goes on with that request
            // here; only the other states reset the state and the view.
            if (bleState == BLEState.ScanRequested)
            {
                StartScanInternal();
            }
            else if (bleState == BLEState.ConnectRequested)
            {
                // connect to first selected
                foreach (var dev in devices)
                {
                    if (dev.Selected)
                    {
                        // Only the first selected device in the list is connected; any later
                        // selected ones are left as they are.
                        ConnectInternal(dev);
                        break;
                    }
                }
            }
            else
            {
                // A state of Disconnecting means the app asked for this disconnect, so no message
                // is shown; any other state is treated as a lost link and reported.
                if ((bleState != BLEState.Disconnecting))
                {
                    ShowMessageView(true, Messages.TitleError, Messages.DeviceDisconnected, Messages.Ok);
                    // uncheck device lines
                    foreach (var dev in devices)
                    {
                        // Only the first selected line is cleared, matching the single-device
                        // connect above.
                        if (dev.Selected)
                        {
                            dev.Selected = false;
                            break;
                        }
                    }
                }
                // bleState is set to Disconnected only on this path; the scan and reconnect paths
                // do not change it here.
                bleState = BLEState.Disconnected;
                bNavigationEnabled = false;
                ShowView(PageCode.Discovery);
            }

            // These resets run on every path, including the scan and reconnect ones, so the models
            // are told of the disconnect whatever the state was.
            ConnectedDevice = null;
            stat_curr_period = 0;
            UpdateModelsOnDeviceDisconnected();
        }
        #endregion
        //=========================================================
        //=========================================================
        #region BLE
        //
        // generic function to write to a given characteristic
        // @param character BT characteristic havign the right uuid
        // @param data byte arrat to write in the characteristic
        // @param ct cancellation token
        //
        // return Success if written
        //
        public async Task<ErrorCode> BLE_Write(BLECharacteristic character, byte[] data, CancellationToken ct = default(CancellationToken), int n_attempts = 3)
        {
            // The result starts as a send error and becomes Success only when Write_BLE returns a
            // value above zero; a null character gives BLEManagerNull, just as a null manager
            // does.
            ErrorCode ret = ErrorCode.BLESendError;

            if (bleManager == null)
            {
                LOGUtils.Log(TAG, "BLE Manager is null", AppDef.VerbE, AppDef.LogBLE_State);
                ret = ErrorCode.BLEManagerNull;
            }
            else if (character == null)
            {
                LOGUtils.Log(TAG, "BLE Character is null", AppDef.VerbE, AppDef.LogBLE_State);
                ret = ErrorCode.BLEManagerNull;
            }
            else if (data == null)
            {
                LOGUtils.Log(TAG, "Payload is null", AppDef.VerbE, AppDef.LogBLE_State);
                ret = ErrorCode.NullObject;
            }
            else
            {
                int attempts = 0;

                // The payload is logged once before the first attempt, not on each retry.
                LOGUtils.Log(TAG, "Writing data : " + StringFromBytes(data), AppDef.VerbD, AppDef.LogBLE_State);
                do
                {
                    // Cancellation is checked before each attempt and again after a failed one, so
                    // a cancelled write returns BLESendError.
                    if (ct.IsCancellationRequested) { break; }

                    attempts++;

                    // if write returns a positive value = write succeed
                    if (bleManager.Write_BLE(character, data) > 0)
                    {
                        ret = ErrorCode.Success;
                        break;
                    }
                    
                    if (ct.IsCancellationRequested) { break; }
                    if (ret == ErrorCode.Success)
                    {
                        LOGUtils.Log(TAG, "Write done.", AppDef.VerbD, AppDef.LogBLE_State);
                        break;
                    }
                    else if (attempts >= n_attempts)
                    {
                        LOGUtils.Log(TAG, "Write failed.", AppDef.VerbW, AppDef.LogBLE_State);
                        ret = ErrorCode.BLESendError;
                        break;
                    }
                    else
                    {
                        // With the default n_attempts of 3 there are at most three writes with two
                        // 500 ms pauses between them; an n_attempts of 0 or 1 gives one write and
                        // no pause.
                        LOGUtils.Log(TAG, "Write will try again.", AppDef.VerbD, AppDef.LogBLE_State);
                        await Task.Delay(500);
                    }
                }
                while (true);
            }

            if (ret != ErrorCode.Success)
            {
                // Every failure is logged with its code, here with logging forced on instead of
                // through an AppDef flag.
                LOGUtils.Log(TAG, "BLE Write Error "+ ret.ToString(), AppDef.VerbE, true);
            }

            return ret;
        }

        //
        // write an ASCII command on the classic bluetooth link
        //
        public async Task<ErrorCode> BT_Write(String data, CancellationToken ct = default(CancellationToken), int n_attempts = 3)
        {
            // Null and empty strings are refused before any encoding, so nothing is written for
            // them.
            if (String.IsNullOrEmpty(data)) { return ErrorCode.NullObject; }

            // ASCII encoding turns each character outside the ASCII range into '?', so the command
            // text must be plain ASCII to reach the device unchanged.
            byte[] bytes = Encoding.ASCII.GetBytes(data);
            if ((bytes == null) || (bytes.Length == 0)) { return ErrorCode.NullObject; }

            return await BT_Write(bytes, ct, n_attempts);
        }

        //
        // write raw bytes on the classic bluetooth link
        //
        public async Task<ErrorCode> BT_Write(byte[] data, CancellationToken ct = default(CancellationToken), int n_attempts = 3)
        {
            // Same retry rules as BLE_Write, but the bytes go to Write_BT with no characteristic,
            // so only the manager and the payload are checked; an empty array is passed on.
            ErrorCode ret = ErrorCode.BLESendError;

            if (bleManager == null)
            {
                LOGUtils.Log(TAG, "BT Manager is null", AppDef.VerbE, AppDef.LogBLE_State);
                ret = ErrorCode.BLEManagerNull;
            }
            else if (data == null)
            {
                LOGUtils.Log(TAG, "Payload is null", AppDef.VerbE, AppDef.LogBLE_State);
                ret = ErrorCode.NullObject;
            }
            else
            {
                int attempts = 0;

                LOGUtils.Log(TAG, "Writing data : " + StringFromBytes(data), AppDef.VerbD, AppDef.LogBLE_State);
                do
                {
                    if (ct.IsCancellationRequested) { break; }

                    attempts++;

                    // if write returns a positive value = write succeed
                    if (bleManager.Write_BT(data) > 0)
                    {
                        ret = ErrorCode.Success;
                        break;
                    }

                    if (ct.IsCancellationRequested) { break; }
                    if (ret == ErrorCode.Success)
                    {
                        LOGUtils.Log(TAG, "Write done.", AppDef.VerbD, AppDef.LogBLE_State);
                        break;
                    }
                    else if (attempts >= n_attempts)
                    {
                        LOGUtils.Log(TAG, "Write failed.", AppDef.VerbW, AppDef.LogBLE_State);
                        ret = ErrorCode.BLESendError;
                        break;
                    }
                    else
                    {
                        LOGUtils.Log(TAG, "Write will try again.", AppDef.VerbD, AppDef.LogBLE_State);
                        // Pauses between attempts use Task.Delay, so the caller's thread is not
                        // blocked while waiting.
                        await Task.Delay(500);
                    }
                }
                while (true);
            }

            if (ret != ErrorCode.Success)
            {
                LOGUtils.Log(TAG, "BT Write Error " + ret.ToString(), AppDef.VerbE, true);
            }

            return ret;
        }

        //
        // write value, address and command registers, each one checked by a 1 byte answer
        //
        public async Task<ErrorCode> BT_WriteTriplet(byte value, byte address, byte command, CancellationToken ct = default(CancellationToken), int n_attempts = 3)
        {
            // One counter serves all three steps and is reset to zero before the address and
            // command steps, so each step gets its own count of echo mismatches.
            int attempt = 0;
            ErrorCode ret;
            byte[] read_data;

            // value
            String cmd_value = String.Format(":WR0x0A00,{0}\r\n", value);
        // Each command is the register text followed by the byte in decimal, so a value of 5 is
        // sent as :WR0x0A00,5 followed by carriage return and line feed.
        value_again:
            ret = await BT_Write(cmd_value, ct, 1);
            if ((ret == ErrorCode.Success) && !ct.IsCancellationRequested)
            {
                // The 50 ms pause gives the device time to answer before BT_Read asks for the
                // one-byte echo; Thread.Sleep blocks the calling thread for that time.
                Thread.Sleep(50);
                var bt_Read = await BT_Read(1, ct, 1);
                // A failed read ends the step with the read error and no resend; the echo is
                // compared only when exactly one byte came back with Success, and only a differing
                // byte leads back to the label.
                ret = bt_Read.ret;
                read_data = bt_Read.data;
                // When the echo differs from value, the step is sent again, up to n_attempts
                // times; then it ends with BLEInvalidValue.
                if ((ret == ErrorCode.Success) && !ct.IsCancellationRequested && (read_data != null) && (read_data.Length == 1) && (read_data[0] != value))
                {
                    attempt++;
                    if (attempt >= n_attempts) { ret = ErrorCode.BLEInvalidValue; } else { goto value_again; }
                }
            }

            // The address step runs only when the value step ended with Success, and the command
            // step only after both, so a failure at any step stops the later ones from being sent.
            if (ret == ErrorCode.Success)
            {
                // address
                attempt = 0;
                String cmd_address = String.Format(":WR0x0A01,{0}\r\n", address);
                // Each send of the value and address steps tries only once to write and once to
                // read, whatever n_attempts is. Only the command step passes n_attempts on.
            address_again:
                ret = await BT_Write(cmd_address, ct, 1);
                if ((ret == ErrorCode.Success) && !ct.IsCancellationRequested)
                {
                    Thread.Sleep(50);
                    var bt_Read = await BT_Read(1, ct, 1);
                    ret = bt_Read.ret;
                    read_data = bt_Read.data;
                    if ((ret == ErrorCode.Success) && !ct.IsCancellationRequested && (read_data != null) && (read_data.Length == 1) && (read_data[0] != address))
                    {
                        attempt++;
                        if (attempt >= n_attempts) { ret = ErrorCode.BLEInvalidValue; } else { goto address_again; }
                    }
                }

                if (ret == ErrorCode.Success)
                {
                    // command
                    attempt = 0;
                    // For a command of 16 this sends :WR0x0900,16 followed by carriage return and
                    // line feed.
                    String cmd_command = String.Format(":WR0x0900,{0}\r\n", command);
                command_again:
                    ret = await BT_Write(cmd_command, ct, n_attempts);
                    if ((ret == ErrorCode.Success) && !ct.IsCancellationRequested)
                    {
                        Thread.Sleep(50);
                        var bt_Read = await BT_Read(1, ct, n_attempts);
                        ret = bt_Read.ret;
                        read_data = bt_Read.data;
                        if ((ret == ErrorCode.Success) && !ct.IsCancellationRequested && (read_data != null) && (read_data.Length == 1) && (read_data[0] != command))
                        {
                            attempt++;
                            if (attempt >= n_attempts) { ret = ErrorCode.BLEInvalidValue; } else { goto command_again; }
                        }
                    }

                    if (ret == ErrorCode.Success)
                    {
                        // After the whole triplet is confirmed, the thread is held for 600 ms
                        // before returning, so a following call reaches the device only after that
                        // pause.
                        Thread.Sleep(600);
                    }
                }
            }

            // Apart from cancellation, ret is Success only when all three echoes matched;
            // otherwise it is the first write or read error, or BLEInvalidValue from a step whose
            // echo kept differing.
            return ret;
        }

        //
        // generic function to read from a given characteristic
        // @param character BT characteristic havign the right uuid
        // @param ct cancellation token
        //
        // return Success if read
        //
        public async Task<(ErrorCode ret, byte[] data)> BLE_Read(BLECharacteristic character, CancellationToken ct = default(CancellationToken))
        {
            // As in BLE_Write, a null character gives BLEManagerNull.
            ErrorCode ret = ErrorCode.BLEReadError;
            byte[] data = null;

            if (bleManager == null)
            {
                LOGUtils.Log(TAG, "BLE Manager is null", AppDef.VerbE, AppDef.LogBLE_State);
                ret = ErrorCode.BLEManagerNull;
            }
            else if (character == null)
            {
                LOGUtils.Log(TAG, "BLE Character is null", AppDef.VerbE, AppDef.LogBLE_State);
                ret = ErrorCode.BLEManagerNull;
            }
            else
            {
                bool bContinue = false;
                int attempts = 0;
                do
                {
                    if (ct.IsCancellationRequested) { break; }

                    attempts++;

                    // if read returns 0 = read succeed
                    if (bleManager.Read_BLE(character) == 0)
                    {
                        // Read_BLE reports success with zero, while the writes report it with any
                        // value above zero; a failing Read_BLE on the first attempt ends the loop
                        // at once with BLEReadError.
                        ret = ErrorCode.Success;
                    }

                    // when we read, we will have a notification later.

                    if ((ret != ErrorCode.Success) || ct.IsCancellationRequested) { break; }

                    // timeout holds true when BTManager_ReceivedData signalled within
                    // BLE_ANSWER_TIMEOUT_INTERVAL and false when the wait ran out; the Reset right
                    // after makes the next wait need a new signal.
                    bool timeout = DataReceivedEvent.WaitOne(BLE_ANSWER_TIMEOUT_INTERVAL);
                    DataReceivedEvent.Reset();
                    if (timeout)
                    {
                        if ((ReceivedDatas.Count > 0))
                        {
                            // The newest entry is taken, not the oldest as in BT_Read, and only
                            // that entry is removed; older entries stay in ReceivedDatas.
                            var rec_val = ReceivedDatas[ReceivedDatas.Count - 1];
                            if ((rec_val.charact != null) && (rec_val.data != null))
                            {
                                ret = ErrorCode.Success;
                                data = rec_val.data;
                                bContinue = true;
                                ReceivedDatas.RemoveAt(ReceivedDatas.Count - 1);
                            }
                        }
                    }

                    // The attempt limit here is fixed at three, with a 500 ms pause after each
                    // wait that gave no usable entry; an entry with a null characteristic or null
                    // data counts as no answer.
                    if (!bContinue && (attempts >= 3))
                    {
                        ret = ErrorCode.BLEReadError;
                        bContinue = true;
                    }
                    else if (!bContinue && (attempts < 3))
                    {
                        LOGUtils.Log(TAG, "Try again...", AppDef.VerbD, AppDef.LogBLE_State);
                        await Task.Delay(500);
                    }
                }
                while (!bContinue);
            }

            if (ret != ErrorCode.Success)
            {
                LOGUtils.Log(TAG, "BLE Read Error: " + ret.ToString(), AppDef.VerbE, true);
            }

            return (ret, data);
        }

        //
        // read an answer of packet_len bytes from the bluetooth link
        //
        public async Task<(ErrorCode ret, byte[] data)> BT_Read(int packet_len, CancellationToken ct = default(CancellationToken), int n_attempts = 3)
        {
            ErrorCode ret = ErrorCode.BLEReadError;
            byte[] data = null;

            if (bleManager == null)
            {
                LOGUtils.Log(TAG, "BT Manager is null", AppDef.VerbE, AppDef.LogBLE_State);
                ret = ErrorCode.BLEManagerNull;
            }
            else
            {
                // bContinue is the exit flag: it turns true on a complete answer or when the
                // attempts run out, and running out also sets BLEReadError.
                bool bContinue = false;
                int attempts = 0;
                do
                {
                    if (ct.IsCancellationRequested) { break; }

                    attempts++;

                    // if read returns 0 = read succeed
                    if (bleManager.Read_BT() == 0)
                    {
                        ret = ErrorCode.Success;
                    }

                    if ((ret != ErrorCode.Success) || ct.IsCancellationRequested) { break; }

                    bool received = DataReceivedEvent.WaitOne(BLE_ANSWER_TIMEOUT_INTERVAL);
                    DataReceivedEvent.Reset();
                    if (received && (ReceivedDatas.Count > 0))
                    {
                        // The oldest entry is looked at first, so chunks are handled in the order
                        // they arrived.
                        var rec_val = ReceivedDatas[0];
                        // On a Low Energy link one non-null chunk is the whole answer, whatever
                        // packet_len is.
                        if ((GetConnectedBluetoothType() == BluetoothVersion.LowEnergy) && (rec_val.charact != null) && (rec_val.data != null))
                        {
                            ret = ErrorCode.Success;
                            data = rec_val.data;
                            bContinue = true;
                            ReceivedDatas.RemoveAt(0);
                        }
                        else if ((GetConnectedBluetoothType() == BluetoothVersion.Classic) && (rec_val.data != null))
                        {
                            // On a classic link, chunks stay in the list until their total length
                            // reaches packet_len; a short total leaves bContinue false, so another
                            // Read_BT follows the pause and the new chunks add to those already
                            // stored.
                            ret = ErrorCode.Success;
                            bContinue = Is_SPBLS_BTPacketComplete(packet_len);
                            if (bContinue)
                            {
                                data = GetSPBLSCompletePacket(packet_len);
                                bContinue = (data != null);
                            }
                        }
                    }

                    // If the bytes never reach packet_len within n_attempts rounds, the stored
                    // chunks stay in ReceivedDatas and the next read counts them too.
                    if (!bContinue && (attempts >= n_attempts))
                    {
                        ret = ErrorCode.BLEReadError;
                        bContinue = true;
                    }
                    else if (!bContinue && (attempts < n_attempts))
                    {
                        LOGUtils.Log(TAG, "Try again...", AppDef.VerbD, AppDef.LogBLE_State);
                        await Task.Delay(500);
                    }
                }
                while (!bContinue);
            }

            if (ret != ErrorCode.Success)
            {
                LOGUtils.Log(TAG, "BT Read Error " + ret.ToString(), AppDef.VerbE, true);
            }

            return (ret, data);
        }

        //
        // true when the received chunks hold at least packet_len bytes
        //
        private bool Is_SPBLS_BTPacketComplete(int packet_len)
        {
            // The sum stops as soon as it reaches packet_len: for chunks of 2 and 3 bytes and a
            // packet_len of 4, the total goes 2 then 5, so the packet counts as complete; a
            // packet_len of 0 is complete once any non-empty chunk is stored.
            bool bComplete = false;
            if ((ReceivedDatas != null) && (ReceivedDatas.Count > 0))
            {
                int total = 0;
                foreach (var rec_val in ReceivedDatas)
                {
                    if ((rec_val.data == null) || (rec_val.data.Length == 0)) { continue; }
                    total += rec_val.data.Length;
                    if (total >= packet_len)
                    {
                        bComplete = true;
                        break;
                    }
                }
            }
            return bComplete;
        }

        //
        // build a packet of packet_len bytes from the received chunks and remove the consumed ones
        //
        private byte[] GetSPBLSCompletePacket(int packet_len)
        {
            // The result has packet_len bytes, and positions not filled from chunks stay zero;
            // BT_Read calls this only after Is_SPBLS_BTPacketComplete has returned true.
            byte[] packet = new byte[packet_len];
            if ((ReceivedDatas != null) && (ReceivedDatas.Count > 0))
            {
                int copied = 0;
                int consumed = 0;
                bool bComplete = false;
                for (int i = 0; i < ReceivedDatas.Count; i++)
                {
                    var rec_val = ReceivedDatas[i];
                    if ((rec_val.data == null) || (rec_val.data.Length == 0)) { continue; }

                    // With chunks {A,B} and {C,D,E} and a packet_len of 4, the first chunk gives 2
                    // bytes and counts as consumed; the second gives min(3, 2) = 2 bytes, reaching
                    // 4, and its leftover {E} replaces it in place.
                    int len = Math.Min(rec_val.data.Length, packet_len - copied);
                    Array.Copy(rec_val.data, 0, packet, copied, len);
                    copied += len;
                    if (copied == packet_len)
                    {
                        int remaining = rec_val.data.Length - len;
                        if (remaining > 0)
                        {
                            // keep the bytes of the next packet
                            byte[] rest = new byte[remaining];
                            Array.Copy(rec_val.data, len, rest, 0, remaining);
                            // The leftover is written back under the same characteristic so that
                            // it heads the next packet; this chunk is not counted as consumed.
                            ReceivedDatas[i] = (rec_val.charact, rest);
                        }
                        else
                        {
                            consumed++;
                        }
                        bComplete = true;
                        break;
                    }
                    if (copied >= packet_len) { break; }
                    consumed++;
                }

                if (bComplete)
                {
                    // Only the fully used chunks at the front are removed, and only when a whole
                    // packet was built, so in the example above the list ends as {E}.
                    for (int i = 0; i < consumed; i++)
                    {
                        ReceivedDatas.RemoveAt(0);
                    }
                }
            }
            return packet;
        }

        //
        // BT Packet contain values to read
        //
        // called from BT
        //
        private void BTManager_ReceivedData(object sender, (BLEDevice dev, BLECharacteristic charact, byte[] data) e)
        {
            // A null device or null data, a Low Energy answer with no characteristic, and empty
            // data are logged and dropped; classic chunks are kept even with a null
            // characteristic, which BT_Read allows for.
            if ((e.dev == null) || (e.data == null))
            {
                LOGUtils.Log(TAG, "ReceivedData - null values", AppDef.VerbE, AppDef.LogBLE_State);
            }
            else if ((e.dev.BTVersion == BluetoothVersion.LowEnergy) && (e.charact == null))
            {
                LOGUtils.Log(TAG, "ReceivedData - unknown charact values", AppDef.VerbE, AppDef.LogBLE_State);
            }
            else if (e.data.Length == 0)
            {
                LOGUtils.Log(TAG, "ReceivedData of 0 len", AppDef.VerbW, AppDef.LogBLE_State);
            }
            else
            {
                LOGUtils.Log(TAG, "Received Data", AppDef.VerbD, AppDef.LogBLE_State);
                ReceivedDatas.Add((e.charact, e.data));
            }

            // The event is set on every path, dropped chunks included, so a waiting BLE_Read or
            // BT_Read stops waiting at once and then checks ReceivedDatas with whatever it holds.
            DataReceivedEvent.Set();
        }

        private void BTManager_DeviceLocationStateChanged(object sender, DeviceLocationState e)
        {
            // The two branches hold only comments; what changes is the log and devLocationState,
            // which the next call compares against.
            if ((e == DeviceLocationState.On) && (devLocationState == DeviceLocationState.Off))
            {
                // re-start scanning
            }
            else if ((e == DeviceLocationState.Off) && (devLocationState == DeviceLocationState.On))
            {
                // warn user to restart localization
            }

            LOGUtils.Log(TAG, "Device Location State Changed " + e.ToString(), AppDef.VerbD, AppDef.LogBLE_State);
            devLocationState = e;
        }

        /// <summary>
        /// As in the location handler, only the log and devBluetoothState change.
        /// </summary>
        private void BTManager_DeviceBluetoothStateChanged(object sender, DeviceBluetoothState e)
        {
            if ((e == DeviceBluetoothState.On) && (devBluetoothState == DeviceBluetoothState.Off))
            {
                // re-start scanning
            }
            else if ((e == DeviceBluetoothState.Off) && (devBluetoothState == DeviceBluetoothState.On))
            {
                // warn user to restart localization
            }

            LOGUtils.Log(TAG, "Device Bluetooth State Changed " + e.ToString(), AppDef.VerbD, AppDef.LogBLE_State);
            devBluetoothState = e;

        }

        // 
        // Characteristics
        //

        private BLECharacteristic GetCharacteristic(String uuid)
        {
            // The first characteristic whose UUID matches without regard to case is returned; null
            // comes back for a null uuid, a null list or no match.
            if (uuid == null) { return null; }
            if (pelsalia_characteristics == null) { return null; }
            foreach (var c in pelsalia_characteristics)
            {
                if (c == null) { continue; }
                if (StringUtils.CaseInsensitiveCompare(c.UUID, uuid)) { return c; }
            }
            return null;
        }

        private async Task<(ErrorCode ret, String name)> BLE_GetGenericAccessName()
        {
            LOGUtils.Log(TAG, "BLE_GetGenericAccessName", AppDef.VerbI, AppDef.LogBLE_State);
            if (ConnectedDevice == null) { return (ErrorCode.NullObject, null); }

            // This characteristic is built here from a fixed UUID rather than looked up with
            // GetCharacteristic, so it does not need to be in pelsalia_characteristics.
            BLECharacteristic charact_name = new BLECharacteristic("00002a00-0000-1000-8000-00805f9b34fb", BLECharacteristicProps.Read);
            if (charact_name == null) { return (ErrorCode.BLECharactInitError, null); }

            LOGUtils.Log(TAG, "Read password charact.", AppDef.VerbI, AppDef.LogBLE_State);
            var ble_Read = await BLE_Read(charact_name);
            var ret = ble_Read.ret;
            var read_data = ble_Read.data;
            
            // A failed read leaves data null, so a read error comes back as NullObject rather than
            // as the read's own code.
            if (read_data == null) { return (ErrorCode.NullObject, null); }
            var name = Encoding.UTF8.GetString(read_data);
            if (String.IsNullOrEmpty(name)) { return (ErrorCode.NullObject, null); }            
            // NUL characters are removed after decoding, so a padded value such as Unit followed
            // by two NUL bytes comes back as Unit.
            name = name.Replace("\0", "");
            return (ret, name);
        }

        private async Task<ErrorCode> BLE_Login(bool bWasConnected)
        {
            LOGUtils.Log(TAG, "BLE_Login", AppDef.VerbI, AppDef.LogBLE_State);
            if(ConnectedDevice == null) { return ErrorCode.NullObject; }

            // The UUID of the password characteristic depends on the connected device's type, and
            // the characteristic must be among the discovered ones.
            var charact_pwd = GetCharacteristic(BLEDef.GetCharPassword(ConnectedDevice.DeviceType));
            if (charact_pwd == null) { return ErrorCode.BLECharactNotFound; }

            var pwd = GetConnectedDevicePassword();
            var ret = pwd.ret;
            var password = pwd.password;
            if (ret != ErrorCode.Success) { return ret; }
            // A stored password of zero ends the login here with Success, with nothing written or
            // saved.
            if (password == 0) { return ret; }

            // The request is six bytes: 0, the operation 1, the password's high byte then low
            // byte, and two zero bytes, so a password of 0x1234 gives {0, 1, 0x12, 0x34, 0, 0}.
            byte[] payload_pwd = new byte[6];
            payload_pwd[0] = 0;
            payload_pwd[1] = 1; // op
            payload_pwd[2] = (byte)((password & 0xFF00) >> 8);
            payload_pwd[3] = (byte)((password & 0x00FF));
            payload_pwd[4] = 0;
            payload_pwd[5] = 0;

            bool bDone = false;
            int attempt_count = 0;
            // The pause before each write and each read starts at 100 ms and grows by 50 ms per
            // failed attempt, so the tenth and last attempt waits 550 ms twice.
            int sleep_time = 100;

            while (!bDone && (attempt_count < 10))
            {
                Thread.Sleep(sleep_time);

                LOGUtils.Log(TAG, "Write password charact.", AppDef.VerbI, AppDef.LogBLE_State);
                ret = await BLE_Write(charact_pwd, payload_pwd);
                // A failed write or read leaves the loop at once with that error; only the answer
                // checks below lead to another attempt.
                if (ret != ErrorCode.Success) { break; }

                Thread.Sleep(sleep_time);

                LOGUtils.Log(TAG, "Read password charact.", AppDef.VerbI, AppDef.LogBLE_State);
                var ble_Read = await BLE_Read(charact_pwd);
                ret = ble_Read.ret;
                var read_data = ble_Read.data;
                if ((ret != ErrorCode.Success) || (read_data == null)) { break; }


                LOGUtils.Log(TAG, "Login attempt " + attempt_count + ". Readed : " + StringFromBytes(read_data), AppDef.VerbI, AppDef.LogBLE_State);

                // An answer equal to the request means the device has not replaced it yet, so the
                // loop tries again.
                if (CompareBytes(payload_pwd, read_data) == 0)
                {
                    ret = ErrorCode.BLEReadSameAsWrite;
                    LOGUtils.Log(TAG, "Login read too soon. Try again.", AppDef.VerbW, AppDef.LogBLE_State);
                }
                else if (read_data.Length < 6)
                {
                    ret = ErrorCode.BLEInvalidDataLen;
                    LOGUtils.Log(TAG, "Login invalid answer length. Try again.", AppDef.VerbW, AppDef.LogBLE_State);
                }
                else if (read_data[0] == 2)
                {
                    // A first byte of 2 is a final refusal, and the loop ends without further
                    // attempts.
                    ret = ErrorCode.BLEInvalidPassword;
                    bDone = true;
                    LOGUtils.Log(TAG, "Login with invalid password! Exit!", AppDef.VerbW, AppDef.LogBLE_State);
                    break;
                }
                else if ((read_data[0] != 1) || (read_data[1] != 1))
                {
                    // Success needs an answer of at least six bytes starting with 1, 1; anything
                    // else is retried for up to ten attempts, and the last reason stays in ret.
                    ret = ErrorCode.BLENotAuthenticated;
                    LOGUtils.Log(TAG, "Login not authenticated. Try again.", AppDef.VerbW, AppDef.LogBLE_State);
                }
                else
                {
                    bDone = true;
                }

                if(!bDone)
                {
                    attempt_count++;
                    sleep_time += 50;
                }
            }

            // previously connected to devices not manage again this error
            if ((!bDone && (ret == ErrorCode.BLEReadSameAsWrite)) && bWasConnected)
            {
                // For a device that was connected before, an answer that still matched the request
                // after all attempts becomes Success, but the password is not saved because bDone
                // stays false.
                ret = ErrorCode.Success;
                LOGUtils.Log(TAG, "Login not done. Ble return ReadSameAsWrite and flag bWasConnected is true.", AppDef.VerbW, AppDef.LogBLE_State);
            }

            if (bDone && (ret == ErrorCode.Success))
            {
                // The password is saved only after a confirmed login.
                SaveConnectedDevicePassword(password);
            }
            return ret;
        }

        private async Task<ErrorCode> BLE_ChangePassword(UInt16 old_password, UInt16 new_password)
        {
            LOGUtils.Log(TAG, "Change Password", AppDef.VerbD, true);

            if (ConnectedDevice == null) { return ErrorCode.NullObject; }

            var charact_pwd = GetCharacteristic(BLEDef.GetCharPassword(ConnectedDevice.DeviceType));
            if (charact_pwd == null) { return ErrorCode.BLECharactNotFound; }

            // Same layout as the login request, with operation 2 and the new password in the last
            // two bytes: changing 0x1234 to 0xABCD sends {0, 2, 0x12, 0x34, 0xAB, 0xCD}.
            byte[] payload_pwd = new byte[6];
            payload_pwd[0] = 0;
            payload_pwd[1] = 2; // op
            payload_pwd[2] = (byte)((old_password & 0xFF00) >> 8);
            payload_pwd[3] = (byte)((old_password & 0x00FF));
            payload_pwd[4] = (byte)((new_password & 0xFF00) >> 8);
            payload_pwd[5] = (byte)((new_password & 0x00FF));

            LOGUtils.Log(TAG, "Write password charact.", AppDef.VerbI, AppDef.LogBLE_State);
            var ret  = await BLE_Write(charact_pwd, payload_pwd);
            if (ret != ErrorCode.Success) { return ret; }

            int same = 0;
            int read_count = 0;
            byte[] rec = null;
            // Reads repeat, one second apart and at most ten times, while the answer equals the
            // request; a failed read gives null data, which CompareBytes reports as -1, so the
            // loop ends and the read error is returned below.
            while (same==0 && read_count<10)
            {
                LOGUtils.Log(TAG, "Read password charact.", AppDef.VerbI, AppDef.LogBLE_State);
                var ble_Read = await BLE_Read(charact_pwd);
                ret = ble_Read.ret;
                rec = ble_Read.data;

                same = CompareBytes(payload_pwd, rec);
                if (same != 0) { break; }

                Thread.Sleep(1000);
                read_count++;
            }            

            // An answer still equal to the request after 10 reads means the change was never
            // confirmed; a null or short answer is no confirmation either.
            if (ret != ErrorCode.Success) { return ret; }
            if (same == 0) { return ErrorCode.BLEReadSameAsWrite; }
            if (rec == null) { return ErrorCode.NullObject; }
            if (rec.Length<6) { return ErrorCode.BLEInvalidDataLen; }
            // The checks run in order, so the first one that fails decides the code; a confirmed
            // change answers 1, 2 in its first two bytes.
            if (rec[0] == 2) { return ErrorCode.BLEInvalidPassword; }
            if ((rec[0] != 1) || (rec[1] != 2)) { return ErrorCode.BLEInvalidValue; }

            LOGUtils.Log(TAG, "Change Password done.", AppDef.VerbI, true);
            return ret;
        }
        
        private int CompareBytes(byte[] a, byte[] b)
        {
            // Returns 0 only for two arrays of the same length and content; otherwise it returns
            // -1 when either is null, the length difference, or the difference of the first
            // unequal bytes, so {1, 2} against {1, 5} gives -3. Callers here only test for zero.
            if (a == null || b == null) { return -1; } 
            if (a.Length != b.Length) { return (a.Length - b.Length); }
            for(int i=0; i<a.Length; i++) {
                if (a[i] != b[i]) { return (a[i] - b[i]); }
            }
            return 0;
        }

        private async Task<ErrorCode> BLE_RequestCharacteristic2()
        {
            LOGUtils.Log(TAG, "BLE_RequestCharacteristic2", AppDef.VerbD, AppDef.LogBLE_Char2);

            if (ConnectedDevice == null) { return ErrorCode.NullObject; }

            var ret = ErrorCode.Unknown;
            // With AppDef.SIMULATE_BUG_53 set, a fixed byte array is passed to UpdateCharact2 and
            // the device is not read at all.
            if (AppDef.SIMULATE_BUG_53)
            {
                byte[] tmp_val = { 0, 0, 1, 0, 3, 0, 4, 0, 7, 0, 2, 0, 0, 0, 0x13, 0, 0x11 };
                ret = ConnectedDevice.UpdateCharact2(tmp_val);
                return ret;
            }

            // Unlike the password characteristic, this UUID does not depend on the device type.
            var charact_2 = GetCharacteristic(BLEDef.BLE_CHARACT_RW_CONF0);
            if (charact_2 == null) { return ErrorCode.BLECharactNotFound; }

            LOGUtils.Log(TAG, "Read charact 2.", AppDef.VerbI, AppDef.LogBLE_State);
            var ble_Read = await BLE_Read(charact_2);
            ret = ble_Read.ret;
            byte[] data = ble_Read.data;
            if ((ret != ErrorCode.Success) || (data == null)) { return ret; }

            LOGUtils.Log(TAG, "Charact 2 readed : " + StringFromBytes(data), AppDef.VerbI, AppDef.LogBLE_Char2);
            // The code from UpdateCharact2, not the read's, is what the caller gets after a good
            // read.
            ret = ConnectedDevice.UpdateCharact2(data);

            return ret;
        }
        #endregion
        //=========================================================                
    }
}
