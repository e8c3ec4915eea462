/*
 * Extends AppState with the device-data side of the app. It reads a connected device's BLE
 * characteristics in a fixed order, loads per-period statistical records from a local cache or
 * from the device, stores a password per device, checks a date-based passphrase, exports log and
 * data files, and parses simulated realtime data. Statistical loads run as background tasks
 * tracked in UpdateStatQueue; each new request first cancels and waits for the queued ones, and a
 * failed task puts stat_curr_period back. The devices file holds one DES-encrypted, Base64 line
 * per device. GUI changes made from background code are posted to the main thread with
 * Device.BeginInvokeOnMainThread.
 */
using ralrovio.Utils;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Globalization;
using System.Security.Cryptography;
using System.IO;
using System.Text;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using BLE;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;
using LTest;
using ralrovio.Interfaces;

namespace ralrovio
{
    public partial class AppState
    {
        #region Device data

        /// <summary>
        /// Reads the connected device's characteristics in a fixed order and returns the first
        /// failing ErrorCode, or Success once every step for that device type has passed. The
        /// device-specific base requests come first; SPB_LS stops after its single request, while
        /// SPB20 and every other known type go on to the shared steps below.
        /// </summary>
        private async Task<ErrorCode> ReadAllCharacteristics()
        {
            ErrorCode ret = ErrorCode.Unknown;

            if (ConnectedDevice == null) {
                ret = ErrorCode.NullObject;
            } else if (ConnectedDevice.DeviceType == PELSALIADeviceType.Unknown) {
                ret = ErrorCode.UnknownDevice;
            } else if (ConnectedDevice.DeviceType == PELSALIADeviceType.SPB_LS) {
                // SPB_LS jumps to exit on both success and failure, so none of the shared steps
                // below run for it and its result is that of this one request.
                ret = await BT_RequestWLogger_SPBLS();
                if (ret != ErrorCode.Success) {
                    goto exit;
                } else {
                    goto exit;
                }
            } else if (ConnectedDevice.DeviceType == PELSALIADeviceType.SPB20) {
                // SPB20 requests data 1 (with argument 0) before data 0, the reverse of the order
                // used in the branch for other device types.
                ret = await BLE_RequestCharacteristicData1_SPB20(0);
                if (ret != ErrorCode.Success)
                    goto exit;
                ret = await BLE_RequestCharacteristicData0_SPB20();
                if (ret != ErrorCode.Success)
                    goto exit;
            } else {
                // Any known type other than SPB_LS and SPB20 takes this branch.
                ret = await BLE_RequestCharacteristicData0_WDualB();
                if (ret != ErrorCode.Success)
                    goto exit;
                ret = await BLE_RequestCharacteristicData1_WDualB();
                if (ret != ErrorCode.Success)
                    goto exit;
            }

            // The config-index characteristic must be found and written with a single zero byte
            // before characteristics 2 to 4 are requested; a missing characteristic or a failed
            // write returns at once with that code.
            BLECharacteristic bcfgidx = GetCharacteristic(BLEDef.BLE_CHARACT_RW_CONFIDX);
            if (bcfgidx == null) {
                return ErrorCode.BLECharactNotFound;
            }
            ret = await BLE_Write(bcfgidx, new byte[] { 0x00 });
            if (ret != ErrorCode.Success) {
                return ret;
            }

            ret = await BLE_RequestCharacteristic2();
            if (ret != ErrorCode.Success)
                goto exit;

            ret = await BLE_RequestCharacteristic3();
            if (ret != ErrorCode.Success)
                goto exit;

            ret = await BLE_RequestCharacteristic4();
            if (ret != ErrorCode.Success)
                goto exit;

            // Characteristic 5 is requested only for SPB20, after the shared characteristics 2 to
            // 4.
            if (ConnectedDevice.DeviceType == PELSALIADeviceType.SPB20) {
                ret = await BLE_RequestCharacteristic5_SPB20();
                if (ret != ErrorCode.Success)
                    goto exit;
            }
        // Every goto lands here with ret holding the code of the step that stopped the sequence.
        exit:
            return ret;
        }

        #endregion

        #region Statistical Data

        /// <summary>
        /// Takes a removed UpdateStatContext and does nothing with it.
        /// </summary>
        public void OnUpdateStatRemoved(UpdateStatContext ctx)
        {
        }

        /// <summary>
        /// Loads the statistical records for one period and hands them to statisticalVM, returning
        /// Success, CancelledByUser or the first error. It first tries the cache file for the
        /// connected MAC and period; every failed cache check jumps to end, where the records are
        /// fetched from the device and, on success, written back to the cache with the current
        /// time. A token already cancelled on entry returns Success without touching the GUI.
        /// </summary>
        public async Task<ErrorCode> UpdateStatisticalData(int period, CancellationToken ct)
        {
            PELSALIADeviceType device_type = GetConnectedDeviceType();
            if (device_type == PELSALIADeviceType.Unknown)
                return ErrorCode.UnknownDevice;
            // Periods other than 0 exist only on SPB20, so other types are refused before any GUI
            // change.
            if (device_type != PELSALIADeviceType.SPB20 && period != 0)
                return ErrorCode.StatisticalPeriodNotPermitted;

            if (ct.IsCancellationRequested) {
                return ErrorCode.Success;
            }

            // Posted to the main thread, so stat_curr_period changes and the wait bar appears
            // after this method has moved on; cancelling from the wait bar calls
            // OnUpdateStatisticalDataCancelled.
            Device.BeginInvokeOnMainThread(() => {
                stat_curr_period = period;
                this.statisticalVM.UpdateGUI_Period();
                this.statisticalVM.ShowWaitBar(true, Messages.LoadingStatData, null, OnUpdateStatisticalDataCancelled);
            });
            LOGUtils.Log(TAG, "UpdateStatisticalData executing task for period " + period, AppDef.VerbD, AppDef.LogStatisticalValue);

            // already_loaded becomes true only after the whole cache file has been parsed;
            // together with internal_ret it decides at end whether the device must be asked.
            bool already_loaded = false;
            StatisticalData[] datas = null;
            ErrorCode internal_ret = ErrorCode.Unknown;
            string dev_mac = null;
            string filename = null;

            if (ct.IsCancellationRequested) {
                goto end;
            }

            dev_mac = GetConnectedDeviceMAC();
            if (dev_mac == null)
                goto end;
            // One cache file per device MAC and period, so periods and devices never share a file.
            filename = String.Format(AppDef.STATISTICAL_FILENAME_FMT, dev_mac, period);
            if (filename == null)
                goto end;

            string stat_data_update_dev = null;
            // The cache is used only if preferences record that this period was last saved for the
            // same MAC and also record a save time.
            if (PreferencesMan.HasStatDataUpdateDevice(period))
                stat_data_update_dev = PreferencesMan.GetStatDataUpdateDevice(period);

            if (stat_data_update_dev == null)
                goto end;

            LOGUtils.Log(TAG, "UpdateStatisticalData for device " + dev_mac, AppDef.VerbD, AppDef.LogStatisticalValue);

            if (ct.IsCancellationRequested) {
                goto end;
            }

            if (dev_mac.CompareTo(stat_data_update_dev) != 0)
                goto end;

            if (!PreferencesMan.HasStatDataUpdateTime(period))
                goto end;
            LOGUtils.Log(TAG, "UpdateStatisticalData found saved data", AppDef.VerbD, AppDef.LogStatisticalValue);

            DateTime now = DateTime.Now;
            DateTime then = PreferencesMan.GetStatDataUpdateTime(period);

            // Saved data at least AppDef.STATISTICAL_DATA_EXPIREDTIME milliseconds old counts as
            // missing, so the device is asked again.
            if ((now - then).TotalMilliseconds >= AppDef.STATISTICAL_DATA_EXPIREDTIME)
                goto end;
            LOGUtils.Log(TAG, "UpdateStatisticalData saved data not expired. Use them.", AppDef.VerbD, AppDef.LogStatisticalValue);

            if (ct.IsCancellationRequested) {
                goto end;
            }

            if (!FileSystemUtils.FileExists(AppDef.ROOT_SPECIALFOLDER, filename, AppDef.STATS_FOLDER_NAME))
                goto end;

            if (ct.IsCancellationRequested) {
                goto end;
            }

            byte[] file_data = FileSystemUtils.ReadFileBytes(AppDef.ROOT_SPECIALFOLDER, filename, AppDef.STATS_FOLDER_NAME);
            // Each record takes 14 bytes, so a file whose length is not a multiple of 14 is
            // treated as unusable; for example 2016 bytes give 144 records, while 2017 bytes fall
            // back to the device.
            if (file_data == null || file_data.Length == 0 || (file_data.Length % 14) != 0)
                goto end;

            int data_count = file_data.Length / 14;
            if (data_count == 0)
                goto end;

            datas = new StatisticalData[data_count];

            int offset = 0;
            for (int i = 0; i < data_count; i++) {
                datas[i] = new StatisticalData();
                // LoadFromData reads at offset and advances it, so records are read back to back;
                // a record that fails leaves internal_ret non-Success, which makes end fetch
                // everything from the device.
                internal_ret = datas[i].LoadFromData(file_data, ref offset);
                if (internal_ret != ErrorCode.Success) {
                    goto end;
                }
            }

            already_loaded = true;

        // Reached from every cache path. Cancellation wins; otherwise a cache that was not fully
        // loaded makes the code fetch 144 records from the device, and a good cache skips straight
        // to done.
        end:
            if (ct.IsCancellationRequested) {
                internal_ret = ErrorCode.CancelledByUser;
            } else if (!already_loaded || internal_ret != ErrorCode.Success) {
                LOGUtils.Log(TAG, "UpdateStatisticalData getting data from device...", AppDef.VerbD, AppDef.LogStatisticalValue);

                // The loop fills the array backwards from the device's index: idx runs 144 down to
                // 1 and the record lands at 144 - idx, so the first request (idx 144) fills slot 0
                // and the last (idx 1) fills slot 143.
                datas = new StatisticalData[144];
                if (!AppDef.SIMULATE_BLE_STATISTICAL_DATA) {
                    for (byte idx = 144; idx > 0; idx--) {
                        if (ct.IsCancellationRequested) {
                            internal_ret = ErrorCode.CancelledByUser;
                            break;
                        }

                        // The loop variable is copied so the posted lambda sees this pass's value;
                        // progress runs from 0 percent at idx 144 to about 99.3 percent at idx 1,
                        // and idx 72 shows 50 percent.
                        byte progress_idx = idx;
                        Device.BeginInvokeOnMainThread(() => {
                            string progress = string.Format(Messages.LoadingStatDataPercFormat, (144 - progress_idx) * 100f / 144f);
                            this.statisticalVM.UpdateWaitBar(progress, null);
                        });

                        StatisticalData data = null;
                        if (ConnectedDevice != null) {
                            // SPB20 numbers records across all periods with 144 per period, so
                            // period 2 and idx 144 request 144 * 2 + 143 = 431; other devices have
                            // a single period and get only idx - 1. With no connected device
                            // internal_ret keeps its value and data stays null.
                            if (ConnectedDevice.DeviceType == PELSALIADeviceType.SPB20) {
                                (ErrorCode _ret, StatisticalData _data) = await BLE_RequestStatisticalData_SPB20((uint)(144 * period + idx - 1), ct);
                                internal_ret = _ret;
                                data = _data;
                            } else {
                                (ErrorCode _ret, StatisticalData _data) = await BLE_RequestStatisticalData_WDualB((byte)(idx - 1), ct);
                                internal_ret = _ret;
                                data = _data;
                            }
                        }
                        // A failure stops the loop with the unfilled slots left null; since
                        // internal_ret is then not Success, nothing is cached and no data is
                        // shown.
                        if (internal_ret != ErrorCode.Success || data == null) {
                            // No record (no device any more) is a failed load, not a saved one.
                            if (internal_ret == ErrorCode.Success)
                                internal_ret = ErrorCode.NullObject;
                            break;
                        }
                        datas[144 - idx] = data;
                    }
                }

                // A cancel seen inside the loop or after it skips the simulation and the cache
                // write.
                if (ct.IsCancellationRequested) {
                    internal_ret = ErrorCode.CancelledByUser;
                    goto done;
                }

                //TEST SIMULATIONS:
                if (AppDef.SIMULATE_BLE_STATISTICAL_DATA) {
                    // With AppDef.SIMULATE_BLE_STATISTICAL_DATA set, the device loop is skipped
                    // and the records come from an embedded resource parsed with the same 14-byte
                    // layout as the cache; its record count replaces the 144 slots.
                    Stream in_stream = typeof(StatisticalVM).GetTypeInfo().Assembly.GetManifestResourceStream("ralrovio.Simulations.statistical_data.dat");
                    byte[] dt = null;
                    using (var memoryStream = new MemoryStream()) {
                        in_stream.CopyTo(memoryStream);
                        dt = memoryStream.ToArray();
                    }
                    if (dt == null || dt.Length == 0 || (dt.Length % 14) != 0)
                        goto done;
                    int sim_count = dt.Length / 14;
                    if (sim_count == 0)
                        goto done;
                    datas = new StatisticalData[sim_count];
                    int sim_offset = 0;
                    for (int i = 0; i < sim_count; i++) {
                        datas[i] = new StatisticalData();
                        internal_ret = datas[i].LoadFromData(dt, ref sim_offset);
                        if (internal_ret != ErrorCode.Success) {
                            break;
                        }
                    }
                }

                // Only a full Success is cached: the old file is deleted, a new one created, all
                // records joined into one buffer of 14 bytes each, and then the device and time
                // preferences are set so the next call within the expiry window reads the file.
                if (filename != null && internal_ret == ErrorCode.Success) {
                    LOGUtils.Log(TAG, "UpdateStatisticalData saving data to local store for future use to " + filename, AppDef.VerbD, AppDef.LogStatisticalValue);
                    if (FileSystemUtils.FileExists(AppDef.ROOT_SPECIALFOLDER, filename, AppDef.STATS_FOLDER_NAME))
                        FileSystemUtils.DeleteFileInDirectory(AppDef.ROOT_SPECIALFOLDER, AppDef.STATS_FOLDER_NAME, filename);
                    FileSystemUtils.NewFile(AppDef.ROOT_SPECIALFOLDER, filename, AppDef.STATS_FOLDER_NAME, true);
                    if (FileSystemUtils.FileExists(AppDef.ROOT_SPECIALFOLDER, filename, AppDef.STATS_FOLDER_NAME)) {
                        byte[] save_data = new byte[14 * datas.Length];
                        int save_data_offset = 0;
                        for (int i = 0; i < datas.Length; i++) {
                            byte[] item_data = datas[i].GetData();
                            // Copying stops at the first record whose GetData returns null; the
                            // buffer keeps its full length either way.
                            if (item_data == null) {
                                break;
                            }
                            Array.Copy(item_data, 0, save_data, save_data_offset, 14);
                            save_data_offset += 14;
                        }
                        FileSystemUtils.AppendContent(AppDef.ROOT_SPECIALFOLDER, filename, save_data, AppDef.STATS_FOLDER_NAME);
                        PreferencesMan.SetStatDataUpdateDevice(dev_mac, period);
                        PreferencesMan.SetStatDataUpdateTime(DateTime.Now, period);
                    }
                }
            }
        // Final GUI step for every path: the wait bar is hidden, records are shown only on
        // Success, and an error message appears for any other result except a user cancel.
        done:
            LOGUtils.Log(TAG, "UpdateStatisticalData done with ret " + internal_ret + ". Will update graphics.", AppDef.VerbD, AppDef.LogStatisticalValue);

            Device.BeginInvokeOnMainThread(() => {
                this.statisticalVM.ShowWaitBar(false, null, null, null);
                if (internal_ret == ErrorCode.Success) {
                    this.statisticalVM.UpdateStatisticalDatas(datas);
                } else if (internal_ret != ErrorCode.CancelledByUser) {
                    ShowMessageView(true,
                        Messages.TitleError,
                        Messages.LoadingStatDataError,
                        Messages.Ok,
                        null,
                        null,
                        null,
                        true
                    );
                }
            });
            return internal_ret;
        }

        /// <summary>
        /// Callback given to the wait bar; it cancels and waits for every queued statistical
        /// update.
        /// </summary>
        private void OnUpdateStatisticalDataCancelled()
        {
            this.CancelStatisticalUpdate();
        }

        /// <summary>
        /// Drains UpdateStatQueue, cancelling each popped context's token and blocking until its
        /// task finishes, holding the queue lock around each pop. It returns true in every case,
        /// and at once when the queue is already empty.
        /// </summary>
        private bool CancelStatisticalUpdate()
        {
            // IsEmpty is checked outside the lock, so Pop may find nothing; that pass just unlocks
            // and checks again.
            while (!UpdateStatQueue.IsEmpty()) {
                UpdateStatQueue.Lock();
                bool ret = UpdateStatQueue.Pop(out UpdateStatContext ctx);
                if (ret) {
                    LOGUtils.Log(TAG, "CancelStatisticalUpdate pop context of period " + ctx.period, AppDef.VerbD, AppDef.LogStatisticalValue);
                    ctx.UpdStatTokenSource.Cancel();
                    // A task cancelled before it ran, or one that failed, ends the wait too.
                    try {
                        ctx.UpdStatTask.Wait();
                    } catch (AggregateException) {
                    }
                }
                UpdateStatQueue.Unlock();
            }
            return true;
        }

        /// <summary>
        /// Turns a chart position into a clock time, taking value as a count of 10-minute steps
        /// from the saved update time of the current period; value -6 gives the time one hour
        /// before that save. Without a saved time it returns the value with one decimal, so 2.5
        /// gives 2.5.
        /// </summary>
        public string GetStatCurrDataUpdTimeForValue(float value)
        {
            if (State.PreferencesMan.HasStatDataUpdateTime(this.stat_curr_period)) {
                DateTime now = State.PreferencesMan.GetStatDataUpdateTime(stat_curr_period);
                now = now.AddMinutes(value * 10.0f);
                return now.ToString("HH:mm");
            }
            return String.Format("{0:0.0}", value);
        }

        /// <summary>
        /// Same conversion counted from the current time, so value 3 gives the time 30 minutes from
        /// now.
        /// </summary>
        public string GetStatCurrTimeForValue(float value)
        {
            DateTime now = DateTime.Now;
            now = now.AddMinutes(value * 10.0f);
            return now.ToString("HH:mm");
        }

        /// <summary>
        /// Starts a statistical load for new_context.period after cancelling and waiting for every
        /// queued one. If UpdateStatisticalData does not return Success, the task puts
        /// stat_curr_period back to the context's previous period and refreshes the statistical
        /// GUI, undoing the early change UpdateStatisticalData posts. The context is pushed so a
        /// later request or the wait bar's cancel can stop it.
        /// </summary>
        private void HandleLoadStatPeriod(UpdateStatContext new_context)
        {
            CancelStatisticalUpdate();
            int prev = new_context.prev_period;
            int next = new_context.period;

            CancellationTokenSource cts = new CancellationTokenSource();
            new_context.UpdStatTokenSource = cts;
            // The same token goes to Task.Run and to UpdateStatisticalData, so cancelling it both
            // stops a task that has not started and makes a running one end early.
            new_context.UpdStatTask = Task.Run(async () => {
                ErrorCode result = await UpdateStatisticalData(next, cts.Token);
                if (result != ErrorCode.Success) {
                    stat_curr_period = prev;
                    UpdateGUI_Statistical();
                }
            }, cts.Token);

            bool ret = UpdateStatQueue.Push(new_context);
            if (ret) {
                LOGUtils.Log(TAG, "HandleLoadStatPeriod push context of period " + new_context.period, AppDef.VerbD, AppDef.LogStatisticalValue);
                // This extra task only awaits the update task; the caller returns without waiting
                // for the load.
                Task.Run(async () => {
                    await new_context.UpdStatTask;
                });
            }
        }

        /// <summary>
        /// A higher period number lies further back in time (GetDayFromNow subtracts period days),
        /// so previous means period + 1, up to AppDef.STATISTICAL_DATA_MAX_PERIOD_WLAMP - 1. Only
        /// SPB20 devices move between periods.
        /// </summary>
        public void LoadPreviousStatPeriod()
        {
            if (GetConnectedDeviceType() != PELSALIADeviceType.SPB20)
                return; //not supported
            if (stat_curr_period == AppDef.STATISTICAL_DATA_MAX_PERIOD_WLAMP - 1)
                return; //is max

            UpdateStatContext ctx = new UpdateStatContext(this.stat_curr_period + 1, this.stat_curr_period);
            HandleLoadStatPeriod(ctx);
        }

        /// <summary>
        /// Moves one period toward today, stopping at period 0.
        /// </summary>
        public void LoadNextStatPeriod()
        {
            if (GetConnectedDeviceType() != PELSALIADeviceType.SPB20)
                return; //not supported
            if (stat_curr_period == 0)
                return; //is zero

            UpdateStatContext ctx = new UpdateStatContext(this.stat_curr_period - 1, this.stat_curr_period);
            HandleLoadStatPeriod(ctx);
        }

        /// <summary>
        /// Loads any period from 0 to AppDef.STATISTICAL_DATA_MAX_PERIOD_WLAMP - 1 on SPB20; other
        /// values and other device types are ignored without error.
        /// </summary>
        public void LoadStatPeriod(int period)
        {
            if (GetConnectedDeviceType() != PELSALIADeviceType.SPB20)
                return; //not supported
            if (period < 0 || period > AppDef.STATISTICAL_DATA_MAX_PERIOD_WLAMP - 1) {
                return; //invalid periods
            }

            UpdateStatContext ctx = new UpdateStatContext(period, this.stat_curr_period);
            HandleLoadStatPeriod(ctx);
        }

        /// <summary>
        /// Mirrors the guards of LoadPreviousStatPeriod so the GUI can enable its control; it does
        /// not check whether a load is running.
        /// </summary>
        public bool CanLoadPreviousStatPeriod()
        {
            if (GetConnectedDeviceType() != PELSALIADeviceType.SPB20)
                return false; //not supported
            if (stat_curr_period == AppDef.STATISTICAL_DATA_MAX_PERIOD_WLAMP - 1)
                return false; //is max
            return true;
        }

        /// <summary>
        /// Mirrors the guards of LoadNextStatPeriod.
        /// </summary>
        public bool CanLoadNextStatPeriod()
        {
            if (GetConnectedDeviceType() != PELSALIADeviceType.SPB20)
                return false; //not supported
            if (stat_curr_period == 0)
                return false; //is zero
            return true;
        }

        public int GetStatCurrPeriod()
        {
            return stat_curr_period;
        }

        /// <summary>
        /// Gives the date period days before now in the given format; period 3 gives the date three
        /// days ago.
        /// </summary>
        public string GetDayFromNow(int period, string format)
        {
            DateTime dayToSubtract = DateTime.Now;
            return dayToSubtract.AddDays(-period).ToString(format);
        }

        #endregion

        #region Device Preferences Store

        /*
		 * Returns ErrorCode.Success and the password typed by the user or saved in file for the device
		 * Returns ErrorCode.Success and the default password if no password is found
		 * Returns ErrorCode.NullObject if ConnectedDevice is null
		 */
        public (ErrorCode ret, ushort password) GetConnectedDevicePassword()
        {
            (ErrorCode, ushort) ret = (ErrorCode.Unknown, 0);
            // Looks in three places in order: a valid password just typed in the discovery view,
            // then the devices file matched on both name and MAC, then the fixed default 1234.
            if (ConnectedDevice == null || ConnectedDevice.Name == null || ConnectedDevice.MAC == null) {
                ret.Item1 = ErrorCode.NullObject;
                return ret;
            }
            bool found = false;

            // A typed password is used once: PasswordText is cleared whether or not it parsed, so
            // a later call falls back to the file.
            if (this.discoveryVM.PasswordText != null) {
                if (this.discoveryVM.IsPasswordValid()) {
                    if (UInt16.TryParse(this.discoveryVM.PasswordText, out ushort pwd)) {
                        ret.Item1 = ErrorCode.Success;
                        ret.Item2 = pwd;
                        found = true;
                    }
                }
                this.discoveryVM.PasswordText = null;
            }

            if (found)
                return ret;

            bool exists = FileSystemUtils.FileExists(AppDef.ROOT_SPECIALFOLDER, AppDef.DEVICES_FILENAME, AppDef.DATA_FOLDER_NAME);

            if (!exists) {
                goto exit;
            }

            string[] lines = FileSystemUtils.ReadFileLines(AppDef.ROOT_SPECIALFOLDER, AppDef.DEVICES_FILENAME, AppDef.DATA_FOLDER_NAME);

            if (lines == null) {
                goto exit;
            }

            // Lines that fail to decrypt or split are skipped; the first line whose name and MAC
            // both match supplies the password.
            foreach (string line in lines) {
                if (line == null)
                    continue;

                ret.Item1 = ErrorCode.Unknown;
                string name = null;
                string mac = null;
                UInt16 pass = 0;

                ret.Item1 = DecryptLine(line, out name, out mac, out pass);
                // A zero password counts as no entry, so such a line is passed over like an
                // unreadable one.
                if (ret.Item1 == ErrorCode.Success && name != null && mac != null && pass != 0) {
                    if (name.CompareTo(ConnectedDevice.Name) == 0 && mac.CompareTo(ConnectedDevice.MAC) == 0) {
                        found = true;
                        ret.Item2 = pass;
                        break;
                    }
                }
            }

        // Any miss, including a missing or unreadable file, ends as Success with the default, so
        // callers never see a file error here.
        exit:
            if (!found) {
                ret.Item1 = ErrorCode.Success;
                ret.Item2 = 1234;
            }

            return ret;
        }

        /// <summary>
        /// Decrypts one devices-file line and splits its text
        /// name&lt;TAB&gt;mac&lt;TAB&gt;password. Name and MAC must be non-empty, since no tab or a
        /// tab at position 0 ends with Unknown. The password text must be at least four characters
        /// and parse as UInt16: Lamp&lt;TAB&gt;AA:BB&lt;TAB&gt;1234 gives pass 1234, a password
        /// text of 123 gives Unknown and 70000 gives InvalidData. On failure, name or mac may
        /// already hold what was split before the failing step.
        /// </summary>
        private ErrorCode DecryptLine(string line, out string name, out string mac, out UInt16 pass)
        {
            ErrorCode ret = ErrorCode.Unknown;

            name = null;
            mac = null;
            pass = 0;

            int first_tab_idx;
            string decrypted_line = DecryptString(line, AppDef.SecretKey);

            if (decrypted_line == null)
                goto exit;
            first_tab_idx = decrypted_line.IndexOf("\t");
            if (first_tab_idx <= 0)
                goto exit;
            name = decrypted_line.Substring(0, first_tab_idx);
            if (name == null || decrypted_line.Length < 2)
                goto exit;
            decrypted_line = decrypted_line.Substring(first_tab_idx + 1);
            first_tab_idx = decrypted_line.IndexOf("\t");
            if (first_tab_idx <= 0)
                goto exit;
            mac = decrypted_line.Substring(0, first_tab_idx);
            if (mac == null)
                goto exit;
            decrypted_line = decrypted_line.Substring(first_tab_idx + 1);
            if (decrypted_line.Length < 4)
                goto exit;
            if (!UInt16.TryParse(decrypted_line, out ushort _pwd)) {
                ret = ErrorCode.InvalidData;
                goto exit;
            }
            pass = _pwd;

            ret = ErrorCode.Success;
        exit:
            return ret;
        }

        /*
		 * Saves the pass on file verifying if file not exists, device not present, or device present and updating its pass
		 */
        public ErrorCode SaveConnectedDevicePassword(UInt16 password)
        {
            // Rewrites the whole devices file with this device's new encrypted line first,
            // followed by the lines of every other device. Existing lines that fail to decrypt or
            // lack a name, MAC or non-zero password are dropped, as is the old line for this name
            // and MAC. The returned code is that of creating the new file.
            ErrorCode ret = ErrorCode.Unknown;
            if (ConnectedDevice == null || ConnectedDevice.Name == null || ConnectedDevice.MAC == null) {
                ret = ErrorCode.NullObject;
                return ret;
            }
            // Name, MAC and password separated by tabs is the layout DecryptLine splits; the
            // password is written without zero padding.
            string txt = string.Format("{0}\t{1}\t{2}", ConnectedDevice.Name, ConnectedDevice.MAC, password);
            if (txt == null)
                return ret;

            string encrypted_txt = EncryptString(txt, AppDef.SecretKey);
            if (encrypted_txt == null)
                return ret;

            string[] lines = null;
            List<string> to_save = new List<string>();
            to_save.Add(encrypted_txt);
            if (FileSystemUtils.FileExists(AppDef.ROOT_SPECIALFOLDER, AppDef.DEVICES_FILENAME, AppDef.DATA_FOLDER_NAME)) {
                lines = FileSystemUtils.ReadFileLines(AppDef.ROOT_SPECIALFOLDER, AppDef.DEVICES_FILENAME, AppDef.DATA_FOLDER_NAME);
                if (lines != null) {
                    for (int i = 0; i < lines.Length; i++) {
                        string line = lines[i];

                        ret = DecryptLine(line, out string name, out string mac, out UInt16 pass);
                        if (ret == ErrorCode.Success && name != null && mac != null && pass != 0) {
                            if (ConnectedDevice.Name.CompareTo(name) != 0 || ConnectedDevice.MAC.CompareTo(mac) != 0) {
                                to_save.Add(line);
                            }
                        }
                    }
                }
                // The old file is deleted even when reading its lines returned null, and then only
                // the new entry remains.
                FileSystemUtils.DeleteFileInDirectory(AppDef.ROOT_SPECIALFOLDER, AppDef.DEVICES_FILENAME, AppDef.DATA_FOLDER_NAME);
            }

            ret = FileSystemUtils.NewFile(AppDef.ROOT_SPECIALFOLDER, AppDef.DEVICES_FILENAME, AppDef.DATA_FOLDER_NAME, true);
            if (to_save != null) {
                FileSystemUtils.AppendAllLines(AppDef.ROOT_SPECIALFOLDER, AppDef.DEVICES_FILENAME, to_save, AppDef.DATA_FOLDER_NAME);
            }

            return ret;
        }

        #endregion

        #region Security

        /// <summary>
        /// Accepts a 10-character passphrase only if it decodes to today's date as dd/MM/yyyy.
        /// Positions 2 and 5 are not read and become '/'; every other character is looked up in
        /// codes and shifted back by the coding entry for its position, so index 20 at position 0
        /// gives 20 - 15 = 5 and decodes to codes[5].
        /// </summary>
        public bool CheckPassphraseSPB20(String passphrase)
        {
            int[] coding = { 15, 23, 7, 18, 22, 20, 10, 8, 19, 25, 16 };
            string codes = "abcdefghilmnopqrstuvz0123456789ABCDEFGHILMNOPQRSTUVZ#?!%&";

            bool found = false;

            if (passphrase == null)
                goto end;
            if (passphrase.Length != 10)
                goto end;

            string dec_str = string.Empty;
            int i = 0;
            bool done = false;
            while (!done) {
                if (i == 2 || i == 5) {
                    dec_str += "/";
                } else {
                    char c = passphrase[i];
                    int code_idx = codes.IndexOf(c);
                    if (code_idx < 0)
                        break;
                    // C# % keeps the sign, so a character whose index is below its shift gives a
                    // negative value; that, or a character outside codes, breaks the loop with
                    // done still false.
                    int code_val = (code_idx - coding[i]) % codes.Length;
                    if (code_val < 0 || code_val >= codes.Length)
                        break;
                    dec_str += codes[code_val];
                }
                i++;
                if (i >= 10) {
                    done = true;
                    break;
                }
            }
            if (!done)
                goto end;
            if (passphrase.Length != 10)
                goto end;

            // InvariantCulture keeps the '/' separators on every device locale, matching the '/'
            // inserted while decoding.
            string today_str = DateTime.Now.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
            if (today_str != null && today_str.Length == 10) {
                found = String.Compare(today_str, dec_str) == 0;
            }

        end:
            return found;
        }

        /// <summary>
        /// Encrypts data plus a trailing newline with DES, using the ASCII bytes of sKey as both
        /// key and IV, and returns the ciphertext as Base64. DES takes an 8-byte key and IV, so
        /// sKey must give exactly 8 ASCII bytes or the setter throws. The newline from WriteLine is
        /// where DecryptString's ReadLine stops.
        /// </summary>
        private string EncryptString(string data, string sKey)
        {
            MemoryStream memoryStream = new MemoryStream();

            DESCryptoServiceProvider desCryptoProvider = new DESCryptoServiceProvider();
            desCryptoProvider.Key = ASCIIEncoding.ASCII.GetBytes(sKey);
            desCryptoProvider.IV = ASCIIEncoding.ASCII.GetBytes(sKey);
            ICryptoTransform transform = desCryptoProvider.CreateEncryptor();
            CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write);

            StreamWriter sw = new StreamWriter(cryptoStream);
            sw.WriteLine(data);
            // Closing the writer flushes it and closes the crypto stream, which writes the final
            // padded block; MemoryStream.ToArray still works after that close.
            sw.Close();
            cryptoStream.Close();

            return Convert.ToBase64String(memoryStream.ToArray());
        }

        /// <summary>
        /// Reverses EncryptString with the same key and IV and returns the first line of the plain
        /// text; input that is not valid Base64 returns null instead of throwing, while a wrong key
        /// or damaged ciphertext can still throw from the crypto stream.
        /// </summary>
        private string DecryptString(string data, string sKey)
        {
            if (!IsBase64(data))
                return null;

            DESCryptoServiceProvider desCryptoProvider = new DESCryptoServiceProvider();
            desCryptoProvider.Key = ASCIIEncoding.ASCII.GetBytes(sKey);
            desCryptoProvider.IV = ASCIIEncoding.ASCII.GetBytes(sKey);

            MemoryStream memoryStream = new MemoryStream(Convert.FromBase64String(data));
            CryptoStream cryptoStream = new CryptoStream(memoryStream, desCryptoProvider.CreateDecryptor(), CryptoStreamMode.Read);

            StreamReader sReader = new StreamReader(cryptoStream);
            string val = sReader.ReadLine();
            sReader.Close();
            cryptoStream.Close();
            memoryStream.Close();

            return val;
        }

        /// <summary>
        /// Cheap checks first: null or empty, a length not a multiple of 4, or any space, tab or
        /// line break fail at once; otherwise a real decode decides, so ab=c passes the length test
        /// but fails the decode.
        /// </summary>
        private bool IsBase64(string base64String)
        {
            if (string.IsNullOrEmpty(base64String) || base64String.Length % 4 != 0
               || base64String.Contains(" ") || base64String.Contains("\t") || base64String.Contains("\r") || base64String.Contains("\n"))
                return false;
            try {
                Convert.FromBase64String(base64String);
                return true;
            } catch (Exception) {
            }
            return false;
        }

        //Return 0 OK
        //Return >0 if waiting permission
        //Retunr <0 if error
        public async Task<int> ExportLogFile(
            bool bSendEmail
        )
        {
            // The permission service is fetched once and kept in wfp; a null service returns -1.
            if (this.wfp == null)
                this.wfp = DependencyService.Get<IWriteExtFilePermission>();
            if (this.wfp == null) {
                return -1;
            }
            // Removing the handler before adding it leaves exactly one subscription however often
            // this is called.
            this.wfp.WriteExtFilePermissionChanged -= this.WriteExtFilePermissionChanged;
            this.wfp.WriteExtFilePermissionChanged += this.WriteExtFilePermissionChanged;
            // Without permission, the pending request and the email choice are stored in
            // log_file_requested and b_send_email and 1 is returned; log_file_requested is false
            // when the request could not be made.
            if (!this.wfp.CheckWriteExtFilePermission()) {
                bool ret = this.wfp.RequestWriteExtFilePermission();
                if (!ret) {
                    LOGUtils.Log(TAG, "Can't request write permission", AppDef.VerbE, true);
                }
                this.log_file_requested = ret;
                this.b_send_email = bSendEmail;
                return 1;
            }

            // With permission already granted the log is copied now, and 0 or -1 reports the
            // outcome.
            return await this.SaveLogFile(bSendEmail) ? 0 : -1;
        }

        /// <summary>
        /// Copies the log into the external write directory and, when asked, emails the copy; true
        /// only if the copy exists and either no email was wanted or SendLogEmail returned true.
        /// </summary>
        private async Task<bool> SaveLogFile(bool b_send_email)
        {
            string wdir = this.wfp.GetWriteExtDirectoryPath();
            if (wdir == null)
                return false;
            string target_file = LOGUtils.CopyLogFile(wdir);
            if (target_file == null)
                return false;
            if (!b_send_email || await SendLogEmail(new List<string> { "support@vendor.example" }, target_file)) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Starts recording realtime data by creating the realtime file; IsRegisteringData and the
        /// menu change only when the file was created.
        /// </summary>
        public void StartRegisterData()
        {
            ErrorCode ecode = FileSystemUtils.NewFile(AppDef.ROOT_SPECIALFOLDER, AppDef.REALTIME_FILENAME, AppDef.DATA_FOLDER_NAME, true);
            if (ecode == ErrorCode.Success) {
                this.IsRegisteringData = true;
                this.UpdateGUI_Menu();
            }
        }

        /// <summary>
        /// Same permission flow as ExportLogFile, keeping the pending request in
        /// data_file_requested; with permission it exports and always shows a message saying
        /// whether saving worked.
        /// </summary>
        public async void ExportDataFile()
        {
            if (this.wfp == null)
                this.wfp = DependencyService.Get<IWriteExtFilePermission>();
            if (this.wfp == null) {
                return;
            }
            this.wfp.WriteExtFilePermissionChanged -= this.WriteExtFilePermissionChanged;
            this.wfp.WriteExtFilePermissionChanged += this.WriteExtFilePermissionChanged;
            if (!this.wfp.CheckWriteExtFilePermission()) {
                bool ret = this.wfp.RequestWriteExtFilePermission();
                if (!ret) {
                    LOGUtils.Log(TAG, "Can't request write permission", AppDef.VerbE, true);
                }
                this.data_file_requested = ret;
                return;
            }

            bool saved = await SaveDataFile();
            ShowMessageView(true,
                Messages.Title,
                saved ? Messages.DataSaved : Messages.DataSaveError,
                Messages.Ok,
                null,
                null,
                null,
                true
            );

        }

        /// <summary>
        /// Recording is switched off first, then both files are copied and emailed; either
        /// attachment may be null when its source file is missing, and the menu is refreshed
        /// afterwards.
        /// </summary>
        private async Task<bool> SaveDataFile()
        {
            this.IsRegisteringData = false;
            string real_attach = SaveRealtimeDataFile();
            string stat_attach = SaveStatisticalDataFile();
            bool saved = await SendRegisterDataEmail(new List<string> { "analyst@lab.example" }, real_attach, stat_attach);
            this.UpdateGUI_Menu();

            return saved;
        }

        /// <summary>
        /// Copies the app's realtime data file into the export folder of the external directory,
        /// overwriting an earlier copy, and returns the copy's path; null when the directory is
        /// unknown or the source does not exist. The export folder is created even when there is
        /// nothing to copy.
        /// </summary>
        private string SaveRealtimeDataFile()
        {
            string wdir = this.wfp.GetWriteExtDirectoryPath();
            if (wdir == null)
                return null;
            wdir = Path.Combine(wdir, AppDef.EXPORT_FOLDER_NAME);
            if (!Directory.Exists(wdir)) {
                Directory.CreateDirectory(wdir);
            }
            string target_file = Path.Combine(wdir, AppDef.REALTIME_FILENAME);
            if (target_file == null)
                return null;
            string appdir = Environment.GetFolderPath(AppDef.ROOT_SPECIALFOLDER);
            if (appdir == null)
                return null;
            appdir = Path.Combine(appdir, AppDef.DATA_FOLDER_NAME);
            if (appdir == null)
                return null;
            string source_file = Path.Combine(appdir, AppDef.REALTIME_FILENAME);
            if (source_file == null)
                return null;
            if (!File.Exists(source_file))
                return null;
            File.Copy(source_file, target_file, true);

            return target_file;
        }

        /// <summary>
        /// Same as SaveRealtimeDataFile for the file named AppDef.STATISTICAL_FILENAME in the stats
        /// folder.
        /// </summary>
        private string SaveStatisticalDataFile()
        {
            string wdir = this.wfp.GetWriteExtDirectoryPath();
            if (wdir == null)
                return null;
            wdir = Path.Combine(wdir, AppDef.EXPORT_FOLDER_NAME);
            if (!Directory.Exists(wdir)) {
                Directory.CreateDirectory(wdir);
            }
            string target_file = Path.Combine(wdir, AppDef.STATISTICAL_FILENAME);
            if (target_file == null)
                return null;
            string appdir = Environment.GetFolderPath(AppDef.ROOT_SPECIALFOLDER);
            if (appdir == null)
                return null;
            appdir = Path.Combine(appdir, AppDef.STATS_FOLDER_NAME);
            if (appdir == null)
                return null;
            string source_file = Path.Combine(appdir, AppDef.STATISTICAL_FILENAME);
            if (source_file == null)
                return null;
            if (!File.Exists(source_file))
                return null;
            File.Copy(source_file, target_file, true);

            return target_file;
        }

        /// <summary>
        /// Builds a name of the form realtime_data_YYYY-MM-DD_HH-mm.txt with zero-padded fields, so
        /// month 3 is written as 03; each field reads DateTime.Now on its own.
        /// </summary>
        private static string GenerateCharacteristicsDataFilename()
        {
            string ret;

            int tmp = DateTime.Now.Year;
            string txt = string.Format("{0:D4}", tmp);
            ret = "realtime_data_" + txt + "-";
            tmp = DateTime.Now.Month;
            txt = string.Format("{0:D2}", tmp);
            ret += txt + "-";
            tmp = DateTime.Now.Day;
            txt = string.Format("{0:D2}", tmp);
            ret += txt + "_";
            tmp = DateTime.Now.Hour;
            txt = string.Format("{0:D2}", tmp);
            ret += txt + "-";
            tmp = DateTime.Now.Minute;
            txt = string.Format("{0:D2}", tmp);
            ret += txt + ".txt";

            return ret;
        }
        #endregion

        #region Simulations

        /// <summary>
        /// Fills realtime_simulated_datas from an embedded resource, one record per line of
        /// tab-separated fields: an integer index, an integer characteristic and a hex string
        /// passed to SetDataFromHexString. A record is added only after all three fields parse; a
        /// line with fewer fields or a bad field is skipped. A line of 3, 7 and a valid hex string
        /// gives idx 3 and charact 7.
        /// </summary>
        private void LoadRealtimeSimulatedData()
        {
            var assembly = typeof(StatisticalVM).GetTypeInfo().Assembly;
            Stream stream = assembly.GetManifestResourceStream("ralrovio.Simulations.realtime_data.dat");
            using (var reader = new StreamReader(stream)) {
                this.realtime_simulated_datas = new List<RealtimeSimulatedData>();
                string line;
                while ((line = reader.ReadLine()) != null) {
                    bool done = false;
                    int stage = 0;
                    RealtimeSimulatedData data = new RealtimeSimulatedData();
                    while (!done) {
                        // A tab at position 0 is not taken as a separator, so the rest of the line
                        // becomes the current field.
                        int idx = line.IndexOf("\t");
                        string val = null;
                        if (idx > 0) {
                            val = line.Substring(0, idx);
                            line = line.Substring(idx + 1);
                        } else {
                            val = line;
                            done = true;
                        }
                        bool has_error = false;
                        if (val != null) {
                            if (stage == 0) {
                                has_error = !Int32.TryParse(val, out int _idx);
                                if (!has_error)
                                    data.idx = _idx;
                                else
                                    break;
                            } else if (stage == 1) {
                                has_error = !Int32.TryParse(val, out int _ch);
                                if (!has_error)
                                    data.charact = _ch;
                                else
                                    break;
                            } else if (stage == 2) {
                                has_error = !data.SetDataFromHexString(val);
                                if (has_error)
                                    break;
                            }
                        }
                        // The record is added as soon as the third field parses, which ends the
                        // line and ignores any fields after it.
                        if (!has_error && stage == 2) {
                            this.realtime_simulated_datas.Add(data);
                            break;
                        }

                        stage++;
                        if (stage > 2) {
                            break;
                        }
                    }
                }
            }
        }

        #endregion
    }
}
