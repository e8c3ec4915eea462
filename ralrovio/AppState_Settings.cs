/*
 * Saves the settings page to the connected device, cancels that save, leaves the settings page,
 * writes the test-mode byte, and offers UI and device-info helpers on the shared AppState.
 * SaveSettings runs its work on a background task. It builds payloads from settingsVM, sends the
 * device only what it must, reads values back, and posts the outcome to the main thread. There the
 * waiting overlay is hidden and either the previous page or an error message is shown.
 * SaveTaskTokenSource links SaveSettings, OnSaveSettingsCancel and ExitSettingsView: it is
 * non-null while a save runs, which blocks a second save, and it is what a cancel signals. The
 * other methods check a view or view model for null before forwarding to it, or decode firmware,
 * hardware and production values from ConnectedDevice.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using ralrovio.Utils;

namespace ralrovio
{
    /// <summary>
    /// AppState Settings
    /// </summary>
    public partial class AppState
    {
        #region Save settings CANCELLABLE
        /// <summary>
        /// Returns the final ErrorCode of the save. The UI reaction (page switch, error message,
        /// hidden overlay) is posted from inside the task before this value comes back.
        /// CancelledByUser, SaveSettingsAlreadyRunning and NullObject are set in this method; the
        /// other codes come from the device and view-model calls it makes.
        /// </summary>
        public async Task<ErrorCode> SaveSettings()
        {
            ErrorCode ret = ErrorCode.Unknown;
            LOGUtils.Log(TAG, "SaveSettings", AppDef.VerbI, AppDef.LogAppState);

            // Close eventual floating selector 
            HideSelectorView();

            // SaveTaskTokenSource doubles as a busy flag. It is set below before the task starts
            // and cleared in the finally block, so any call in between returns here. The selector
            // has already been hidden even on this early return.
            if (SaveTaskTokenSource != null)
            {
                return ErrorCode.SaveSettingsAlreadyRunning;
            }

            // The waiting overlay is posted after the re-entrancy check, so a second call that
            // returns SaveSettingsAlreadyRunning posts no show request that nothing would hide.
            Device.BeginInvokeOnMainThread(() =>
            {
                // BeginInvokeOnMainThread only queues the call, so the overlay appears when the
                // main thread gets to it, which can be after the background task has begun.
                ShowWaitingView(true, Messages.SavingSettings);
            });

            // A new source is made for each save and disposed in the finally block, and
            // OnSaveSettingsCancel calls Cancel on it. Its token goes to Task.Run and to the BT_
            // calls and SendHourProgram in the SPB_LS branch. The BLE_ calls get no token, so in
            // that branch a cancel is seen only at the explicit IsCancellationRequested checks
            // between steps.
            SaveTaskTokenSource = new CancellationTokenSource();
            CancellationToken ct = SaveTaskTokenSource.Token;
            // Pause in milliseconds, taken with Thread.Sleep on the pool thread rather than the
            // main thread. It follows each BLE write before its read-back, follows a PIN change,
            // and comes before the SPB_LS logger poll.
            int wait_time = 1000;

            // Passing ct to Task.Run means a cancel before the task starts makes the await throw
            // OperationCanceledException. In that case the body never runs, so the catch below
            // hides the overlay posted above and returns CancelledByUser.
            var oTask = Task.Run(async () => 
            {
                // Holds each step's result. A failing step either jumps to Exit or falls out of
                // the nested ifs to it, so the code left here at Exit is what the UI reacts to and
                // what the task returns.
                ErrorCode task_ret = ErrorCode.Unknown;

                #region SPB_LS_BLE
                // Only SPB_LS devices with SPBLSData take this branch. If ConnectedDevice is null
                // the type is Unknown and control goes to the BLE section. If the type is SPB_LS
                // but Data is not an SPBLSData, the branch is skipped and the BLE section runs as
                // well.
                if (GetConnectedDeviceType() == PELSALIADeviceType.SPB_LS)
                {
                    SPBLSData spbls_data = ConnectedDevice.Data as SPBLSData;
                    if (spbls_data != null)
                    {
                        // Cancellation is polled before each costly step. A request becomes
                        // CancelledByUser and leaves the nested chain, which then reaches the goto
                        // Exit after it.
                        if (ct.IsCancellationRequested)
                        {
                            task_ret = ErrorCode.CancelledByUser;
                        }
                        else if (settingsVM == null)
                        {
                            task_ret = ErrorCode.NullObject;
                        }
                        else
                        {
                            LOGUtils.Log(TAG, "SaveSettings - Getting payloads...", AppDef.VerbI, AppDef.LogAppState);
                            
                            if (ct.IsCancellationRequested)
                            {
                                task_ret = ErrorCode.CancelledByUser;
                            }
                            else
                            {
                                byte setup1;
                                // Every value to send is taken from settingsVM before anything is
                                // written, so a failing getter leaves the device untouched. Each
                                // getter returns an ErrorCode, and the chain stops at the first
                                // one that is not Success.
                                task_ret = settingsVM.GetSetup1_SPBLS(out setup1);
                                if (task_ret == ErrorCode.Success)
                                {
                                    byte setup2;
                                    task_ret = settingsVM.GetSetup2_SPBLS(out setup2);
                                    if (task_ret == ErrorCode.Success)
                                    {
                                        // According to the new LS protocol we have to write only 8 active bits on six writings
                                        // This allow user to program any HH/LL program into SPBLS also if not completely consistent
                                        // We have to take care if a single row of the matrix has incosistent bits

                                        // H hour programming
                                        HourFlagByte program_h;
                                        // The second argument picks the H variant with 1 and the L
                                        // variant with 0, as the comments above each call say.
                                        // GetRidotta_SPBLS follows the same rule.
                                        task_ret = settingsVM.GetProgram_SPBLS(out program_h, 1);
                                        if (task_ret == ErrorCode.Success) 
                                        {
                                            // L hour programming
                                            HourFlagByte program_l;
                                            task_ret = settingsVM.GetProgram_SPBLS(out program_l, 0);
                                            if (task_ret == ErrorCode.Success)
                                            {
                                                // Reduced power H hour programming
                                                HourFlagByte ridotta_h;
                                                task_ret = settingsVM.GetRidotta_SPBLS(out ridotta_h, 1);
                                                if (task_ret == ErrorCode.Success)
                                                {
                                                    // Reduced power L hour programming
                                                    HourFlagByte ridotta_l;
                                                    task_ret = settingsVM.GetRidotta_SPBLS(out ridotta_l, 0);
                                                    if (task_ret == ErrorCode.Success)
                                                    {
                                                        if (ct.IsCancellationRequested)
                                                        {
                                                            task_ret = ErrorCode.CancelledByUser;
                                                        }
                                                        else
                                                        {
                                                            // Each value is sent only when it differs from the
                                                            // copy held in spbls_data, so an unchanged field
                                                            // costs no write. For example, if only setup2
                                                            // changed, this write is skipped and the Setup 2
                                                            // write is the first one sent.
                                                            if (spbls_data.Setup1 != setup1)
                                                            {
                                                                LOGUtils.Log(TAG, "SaveSettings - Write Setup 1 " + setup1.ToString(), AppDef.VerbI, AppDef.LogAppState);
                                                                // The numeric arguments go to BT_WriteTriplet as
                                                                // they stand, and the last one is its attempt count.
                                                                // A failed write jumps straight to Exit, so none of
                                                                // the later blocks run.
                                                                task_ret = await BT_WriteTriplet(setup1, 77, 14, ct, 2); // Setup1
                                                                if (task_ret != ErrorCode.Success)
                                                                {
                                                                    goto Exit;
                                                                }
                                                                // A fixed 600 ms pause follows each successful
                                                                // SPB_LS write before the next one starts.
                                                                Thread.Sleep(600);
                                                            }

                                                            if (ct.IsCancellationRequested)
                                                            {
                                                                task_ret = ErrorCode.CancelledByUser;
                                                                goto Exit;
                                                            }
                                                            else
                                                            {
                                                                if (spbls_data.Setup2 != setup2) // Setup 2
                                                                {
                                                                    LOGUtils.Log(TAG, "SaveSettings - Write Setup 2 " + setup2.ToString(), AppDef.VerbI, AppDef.LogAppState);
                                                                    task_ret = await BT_WriteTriplet(setup2, 78, 14, ct, 2); // Setup2
                                                                    if (task_ret != ErrorCode.Success)
                                                                    {
                                                                        goto Exit;
                                                                    }
                                                                    Thread.Sleep(600);
                                                                }
                                                            }

                                                            if (ct.IsCancellationRequested)
                                                            {
                                                                task_ret = ErrorCode.CancelledByUser;
                                                                goto Exit;
                                                            }
                                                            else
                                                            {
                                                                // The program byte and the reduced-power byte of the
                                                                // H block travel together through SendHourProgram
                                                                // when either one differs. SendHourProgram uses the
                                                                // old and new values of both to decide whether the
                                                                // program byte must first go out with some hours
                                                                // cleared.
                                                                if (spbls_data.ProgramH.val != program_h.val ||
                                                                    spbls_data.RidottaH.val != ridotta_h.val)
                                                                {
                                                                    LOGUtils.Log(TAG, "SaveSettings - Write Program H and Ridotta H", AppDef.VerbI, AppDef.LogAppState);
                                                                    task_ret = await SendHourProgram(program_h, spbls_data.ProgramH,
                                                                                                     ridotta_h, spbls_data.RidottaH,
                                                                                                     84,
                                                                                                     110, ct, 3);
                                                                    if (task_ret != ErrorCode.Success)
                                                                    {
                                                                        goto Exit;
                                                                    }
                                                                    Thread.Sleep(600);
                                                                }
                                                            }

                                                            // The L block follows the same rule with its own
                                                            // pair of bytes and its own target numbers.
                                                            if (spbls_data.ProgramL.val != program_l.val ||
                                                                 spbls_data.RidottaL.val != ridotta_l.val)
                                                            {
                                                                LOGUtils.Log(TAG, "SaveSettings - Write Program L and Ridotta L", AppDef.VerbI, AppDef.LogAppState);
                                                                task_ret = await SendHourProgram(program_l, spbls_data.ProgramL,
                                                                                                 ridotta_l, spbls_data.RidottaL,
                                                                                                 85,
                                                                                                 111, ct, 3);
                                                                if (task_ret != ErrorCode.Success)
                                                                {
                                                                    goto Exit;
                                                                }
                                                                Thread.Sleep(600);
                                                            }
                                                            Thread.Sleep(wait_time);
                                                            LOGUtils.Log(TAG, "SaveSettings - Read w logger data", AppDef.VerbI, AppDef.LogAppState);
                                                            
                                                            // Up to five requests, 500 ms apart, and the first
                                                            // Success ends the loop. After five failures
                                                            // task_ret holds the last failure, so the UI shows
                                                            // the save error even though every write before it
                                                            // succeeded.
                                                            int attempt = 0;
                                                            while (attempt < 5)
                                                            {
                                                                task_ret = await BT_RequestWLogger_SPBLS(ct, 1);
                                                                if (task_ret == ErrorCode.Success)
                                                                {
                                                                    break;
                                                                }
                                                                attempt++;
                                                                Thread.Sleep(500);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // Every SPB_LS save that had SPBLSData ends here, so the BLE section below
                        // never runs for those devices.
                        goto Exit;
                    }
                }
                #endregion

                #region SPB20_BLE_WDUALB_BLE
                // Declared outside the chain so the PIN step and the later writes can use them.
                // The two SPB20 payloads stay null for other types and are written only inside the
                // SPB20 branches.
                byte[] payload_2 = null;
                byte[] payload_3_SPB20 = null;
                byte[] payload_4 = null;
                byte[] payload_5_SPB20 = null;
                if (ct.IsCancellationRequested)
                {
                    task_ret = ErrorCode.CancelledByUser;
                }
                else if (settingsVM == null)
                {
                    task_ret = ErrorCode.NullObject;
                }
                else if (ConnectedDevice == null)
                {
                    task_ret = ErrorCode.NullObject;
                }
                else
                {
                    LOGUtils.Log(TAG, "SaveSettings - Getting characters payload...", AppDef.VerbI, AppDef.LogAppState);
                    // Characteristic 4 starts from the device's current bytes, and settingsVM then
                    // edits them in place through ref. Bytes the view model does not set are
                    // written back as the device reported them. Characteristics 3 and 5 follow the
                    // same read-then-edit pattern, while characteristic 2 is built wholly by
                    // settingsVM through out.
                    task_ret = ConnectedDevice.GetCharact4(out payload_4);
                    if (task_ret == ErrorCode.Success)
                    {
                        if (ct.IsCancellationRequested)
                        {
                            task_ret = ErrorCode.CancelledByUser;
                        }
                        else
                        {
                            // A failure here, or in GetChar2Payload below, leaves every payload
                            // unsent and ends the task with that code.
                            task_ret = settingsVM.GetChar4Payload(ref payload_4);
                            if (task_ret == ErrorCode.Success)
                            {
                                if (ct.IsCancellationRequested)
                                {
                                    task_ret = ErrorCode.CancelledByUser;
                                }
                                else
                                {
                                    task_ret = settingsVM.GetChar2Payload(out payload_2);
                                    if (task_ret == ErrorCode.Success)
                                    {
                                        if (ct.IsCancellationRequested)
                                        {
                                            task_ret = ErrorCode.CancelledByUser;
                                        }
                                        else
                                        {
                                            // Only SPB20 prepares characteristics 3 and 5. Every
                                            // other type that reaches this point writes only
                                            // characteristics 2 and 4.
                                            if (ConnectedDevice != null &&
                                               ConnectedDevice.DeviceType == PELSALIADeviceType.SPB20)
                                            {
                                                task_ret = ConnectedDevice.GetCharact3(out payload_3_SPB20);
                                                if (task_ret != ErrorCode.Success)
                                                {
                                                    goto Exit;
                                                }
                                                if (ct.IsCancellationRequested)
                                                {
                                                    task_ret = ErrorCode.CancelledByUser;
                                                    goto Exit;
                                                }
                                                task_ret = settingsVM.GetChar3Payload_SPB20(ref payload_3_SPB20);
                                                if (task_ret != ErrorCode.Success)
                                                {
                                                    goto Exit;
                                                }
                                                if (ct.IsCancellationRequested)
                                                {
                                                    task_ret = ErrorCode.CancelledByUser;
                                                    goto Exit;
                                                }
                                                task_ret = ConnectedDevice.GetCharact5_SPB20(out payload_5_SPB20);
                                                if (task_ret != ErrorCode.Success)
                                                {
                                                    goto Exit;
                                                }
                                                if (ct.IsCancellationRequested)
                                                {
                                                    task_ret = ErrorCode.CancelledByUser;
                                                    goto Exit;
                                                }
                                                task_ret = settingsVM.GetChar5Payload_SPB20(ref payload_5_SPB20);
                                                if (task_ret != ErrorCode.Success)
                                                {
                                                    goto Exit;
                                                }
                                                if (ct.IsCancellationRequested)
                                                {
                                                    task_ret = ErrorCode.CancelledByUser;
                                                    goto Exit;
                                                }
                                            }

                                            // The PIN step runs before any characteristic write,
                                            // so a PIN failure leaves characteristics 2 to 5
                                            // unwritten. GetConnectedDevicePassword returns the
                                            // code and the current PIN as a tuple, and
                                            // BLE_ChangePassword needs that current PIN.
                                            if (settingsVM.IsPasswordChanged())
                                            {
                                                var value_tuple = GetConnectedDevicePassword();
                                                task_ret = value_tuple.Item1;
                                                ushort prev_pass = value_tuple.Item2;
                                                if (task_ret != ErrorCode.Success)
                                                {
                                                    goto Exit;
                                                }
                                                // The new PIN is read only after the current one has
                                                // been fetched. A fetch failure has already ended
                                                // the save, even when the new PIN would have been 0.
                                                ushort new_pass = settingsVM.GetNewPassword();
                                                // A new PIN of 0 means "keep the PIN": the change
                                                // is skipped and characteristics 2 to 5 are still
                                                // written.
                                                if (new_pass == 0) // Do not change the PIN
                                                {
                                                    goto PinDone;
                                                }

                                                if (ct.IsCancellationRequested)
                                                {
                                                    task_ret = ErrorCode.CancelledByUser;
                                                    goto Exit;
                                                }

                                                LOGUtils.Log(TAG, "SaveSettings - Change pin", AppDef.VerbI, AppDef.LogAppState);
                                                // SaveConnectedDevicePassword runs only after
                                                // BLE_ChangePassword succeeds, so a failed change
                                                // leaves the stored PIN as it was and ends the save.
                                                task_ret = await BLE_ChangePassword(prev_pass, new_pass);
                                                if (task_ret != ErrorCode.Success)
                                                {
                                                    goto Exit;
                                                }
                                                SaveConnectedDevicePassword(new_pass);

                                                Thread.Sleep(wait_time);
                                            }

                                        // Reached both after a finished PIN change and when the
                                        // new PIN is 0. From here the order is characteristic 2,
                                        // then 4, then 3 and 5 for SPB20, each write followed by
                                        // wait_time and a read-back.
                                        PinDone:
                                            if (ct.IsCancellationRequested)
                                            {
                                                task_ret = ErrorCode.CancelledByUser;
                                            }
                                            else
                                            {
                                                LOGUtils.Log(TAG, "SaveSettings - Write charact 2", AppDef.VerbI, AppDef.LogAppState);
                                                // A failed write of characteristic 2, or a failed
                                                // read-back, stops the chain with that code before
                                                // characteristic 4 is touched.
                                                task_ret = await BLE_WriteCharacteristic2(payload_2);
                                                if (task_ret == ErrorCode.Success)
                                                {
                                                    Thread.Sleep(wait_time);
                                                    LOGUtils.Log(TAG, "SaveSettings - Read charact 2", AppDef.VerbI, AppDef.LogAppState);
                                                    task_ret = await BLE_RequestCharacteristic2();
                                                    if (task_ret == ErrorCode.Success)
                                                    {
                                                        if (ct.IsCancellationRequested)
                                                        {
                                                            task_ret = ErrorCode.CancelledByUser;
                                                        }
                                                        else
                                                        {
                                                            LOGUtils.Log(TAG, "SaveSettings - Write charact 4", AppDef.VerbI, AppDef.LogAppState);
                                                            // Characteristic 4 is the only BLE write in this
                                                            // method given a retry count.
                                                            task_ret = await BLE_WriteCharacteristic4(payload_4, 3); // retry 3
                                                            if (task_ret == ErrorCode.Success)
                                                            {
                                                                Thread.Sleep(wait_time);
                                                                LOGUtils.Log(TAG, "SaveSettings - Read charact 4", AppDef.VerbI, AppDef.LogAppState);
                                                                // This read-back result is kept in task_ret. For
                                                                // non-SPB20 devices it is the final result. For
                                                                // SPB20 it is replaced by the result of the
                                                                // characteristic 3 write, so a failed read-back of 4
                                                                // does not on its own stop the SPB20 sequence.
                                                                task_ret = await BLE_RequestCharacteristic4();

                                                                if (ConnectedDevice != null &&
                                                                   ConnectedDevice.DeviceType == PELSALIADeviceType.SPB20)
                                                                {
                                                                    if (ct.IsCancellationRequested)
                                                                    {
                                                                        task_ret = ErrorCode.CancelledByUser;
                                                                    }
                                                                    else
                                                                    {
                                                                        LOGUtils.Log(TAG, "SaveSettings - Write charact 3", AppDef.VerbI, AppDef.LogAppState);
                                                                        task_ret = await BLE_WriteCharacteristic3(payload_3_SPB20);
                                                                        if (task_ret == ErrorCode.Success)
                                                                        {
                                                                            Thread.Sleep(wait_time);
                                                                            LOGUtils.Log(TAG, "SaveSettings - Read charact 3", AppDef.VerbI, AppDef.LogAppState);
                                                                            // As with characteristic 4, this read-back result is
                                                                            // replaced by the result of the characteristic 5
                                                                            // write unless a cancel is seen first.
                                                                            task_ret = await BLE_RequestCharacteristic3();

                                                                            if (ct.IsCancellationRequested)
                                                                            {
                                                                                task_ret = ErrorCode.CancelledByUser;
                                                                            }
                                                                            else
                                                                            {
                                                                                LOGUtils.Log(TAG, "SaveSettings - Write charact 5", AppDef.VerbI, AppDef.LogAppState);
                                                                                task_ret = await BLE_WriteCharacteristic5_SPB20(payload_5_SPB20);
                                                                                if (task_ret == ErrorCode.Success)
                                                                                {
                                                                                    Thread.Sleep(wait_time);
                                                                                    LOGUtils.Log(TAG, "SaveSettings - Read charact 5", AppDef.VerbI, AppDef.LogAppState);
                                                                                    // This read-back is the last step, so its result
                                                                                    // becomes the save result for SPB20.
                                                                                    task_ret = await BLE_RequestCharacteristic5_SPB20();
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                #endregion

            // Every path that finishes the body without an exception reaches Exit. The UI work is
            // posted because this code runs on a pool thread. Success returns to the previous
            // page, CancelledByUser shows no message, and any other code shows the error message.
            // The overlay is hidden in all three cases.
            Exit:
                LOGUtils.Log(TAG, "SaveSettings - Done with ret " + task_ret.ToString(), AppDef.VerbI, AppDef.LogAppState);

                Device.BeginInvokeOnMainThread(() =>
                {
                    if (task_ret == ErrorCode.Success)
                    {
                        // If the settings page was opened from Statistical, previousView is
                        // Statistical and that page is shown. If previousView is Unknown, Realtime
                        // is shown instead.
                        ShowView(previousView == PageCode.Unknown ? PageCode.Realtime : previousView, false); // Back to previous View
                    }
                    else if (task_ret != ErrorCode.CancelledByUser)
                    {
                        ShowMessageView(true, Messages.TitleError, Messages.SavingSettingsError, Messages.Ok);
                    }
                    ShowWaitingView(false);
                });
                return task_ret;
            }, ct);

            try 
            {
                // Awaiting yields the body's task_ret. An OperationCanceledException thrown out of
                // the body also lands in the catch; the Exit block was skipped in that case, so
                // the catch hides the overlay itself. Any other exception is not caught and
                // propagates once finally has run.
                ret = await oTask; 
            }
            catch (OperationCanceledException e)
            {
                Console.WriteLine($"OperationCanceledException thrown with message: {e.Message}");
                ret = ErrorCode.CancelledByUser;
                Device.BeginInvokeOnMainThread(() => ShowWaitingView(false));
            }
            finally
            {
                // Disposing before nulling means a concurrent OnSaveSettingsCancel could touch a
                // disposed source between these lines. Both run whatever the save threw.
                SaveTaskTokenSource.Dispose(); 
                SaveTaskTokenSource = null;
            }
            oTask = null;
            return ret;
        }
        /// <summary>
        /// Writes one block's program and reduced-power bytes, where bit i (0 to 7) is one hour. It
        /// keeps its own HourFlagByte copies seeded from the old values, so the SetBitAt calls
        /// below never change the caller's objects. n_attempts is both the loop limit and the retry
        /// count passed to each BT_WriteTriplet, and the method returns the result of the last
        /// write.
        /// </summary>
        private async Task<ErrorCode> SendHourProgram(HourFlagByte new_program, HourFlagByte old_program,
                                                      HourFlagByte new_ridotta, HourFlagByte old_ridotta, 
                                                      byte address_program, byte address_ridotta,
                                                      CancellationToken ct = default(CancellationToken), int n_attempts = 3)
        {
            ErrorCode ret = ErrorCode.Unknown;

            int attempts = 0;
            HourFlagByte current_program = new HourFlagByte();
            current_program.val = old_program.val;
            HourFlagByte current_ridotta = new HourFlagByte();
            current_ridotta.val = old_ridotta.val;

            do
            {
                // True when no hour is marked in bit_filter. In that case both new bytes go out
                // directly.
                bool one_hour_has_no_inconsistent_bit = true; // Only one hour with no inconsistency bits at all allow full programming in once step
                byte[] bit_filter = new byte[8]; // filter to apply bit mask at which, for each hour, painting op mode on or off

                // An hour is marked when it moves from program 1 with reduced power 0 to program 0
                // with reduced power 1. For example, old program 0b00000001, old reduced 0, new
                // program 0 and new reduced 0b00000001 mark bit 0 only.
                for (int i = 0; i< 8; i++)
                {
                    byte old_prog = current_program.GetBitAt(i);
                    byte old_ridu = current_ridotta.GetBitAt(i);
                    byte new_prog = new_program.GetBitAt(i);
                    byte new_ridu = new_ridotta.GetBitAt(i);
                    if (old_prog == 1 && old_ridu == 0 && new_prog == 0 && new_ridu == 1)
                    {
                        bit_filter[i] = 1;
                        one_hour_has_no_inconsistent_bit = false;
                    }
                }
                // Direct path: the new program byte and then the new reduced-power byte, 600 ms
                // apart. A failure or a cancel after either write ends the loop with that write's
                // result; after both writes ret is Success.
                if (one_hour_has_no_inconsistent_bit)
                {
                    // Standard solution
                    ret = await BT_WriteTriplet(new_program.val, address_program, 14, ct, n_attempts);
                    if (ret != ErrorCode.Success || ct.IsCancellationRequested)
                    {
                        break;
                    }
                    Thread.Sleep(600);

                    ret = await BT_WriteTriplet(new_ridotta.val, address_ridotta, 14, ct, n_attempts);
                    if (ret != ErrorCode.Success || ct.IsCancellationRequested)
                    {
                        break;
                    }
                    Thread.Sleep(600);
                    ret = ErrorCode.Success;
                    break;
                }
                // In any other case we will execute step by step
                
                // Remove bit noting that are present any further inconsitent bit (nothing to write out)
                for (int i = 0; i < 8; i++)
                {
                    // Stepped path: each marked hour is cleared in the local copies, and the
                    // resulting program byte is written on its own. Clearing the reduced-power bit
                    // changes nothing, because a marked hour's old reduced-power bit is already 0.
                    // In the example above the program byte goes out as 0, so both bits of hour 0
                    // are 0.
                    if (bit_filter[i] == 1)
                    {
                        current_program.SetBitAt(i, 0);
                        current_ridotta.SetBitAt(i, 0);
                    }
                }
                // Only the program byte is sent here. The reduced-power byte waits for the next
                // pass.
                ret = await BT_WriteTriplet(current_program.val, address_program, 14, ct, n_attempts);
                if (ret != ErrorCode.Success || ct.IsCancellationRequested)
                {
                    break;
                }
                Thread.Sleep(600);

                // On the next pass the marked hours read as old program 0, so no hour is marked
                // and the direct path writes both new bytes and returns. When any hour is marked,
                // n_attempts must be at least 2 for the new bytes to be written; the callers pass
                // 3.
                attempts++;
            } while (attempts < n_attempts);
            
            return ret;
        }
        #endregion

        #region Cancel save settings
        /// <summary>
        /// Requests cancellation and nothing more: it does not wait for the save and does not touch
        /// the UI. With no save running it does nothing.
        /// </summary>
        public void OnSaveSettingsCancel()
        {
            if (SaveTaskTokenSource == null) 
            {
                return;
            }
            // The running save sees this at its next IsCancellationRequested check, or inside a
            // BT_ call holding the token. It then ends with CancelledByUser, hides the overlay and
            // shows no error.
            SaveTaskTokenSource.Cancel();
        }
        #endregion

        #region Exit settings
        // Called when exiting
        public ErrorCode ExitSettingsView(bool backToPrevView)
        {
            // Any running save is asked to stop first. The save is not awaited, so one that has
            // already passed its last cancellation check can still finish and post its own page
            // switch.
            OnSaveSettingsCancel();

            // Close eventual floating selector 
            HideSelectorView();

            if (settingsVM != null)
            {
                settingsVM.IsUserProfileVisible = false;
            }

            if (backToPrevView)
            {
                // Only Realtime and Statistical are restored. Any other recorded page, Unknown
                // included, falls back to Realtime, and previousView is rewritten to Realtime so
                // that currentView below matches the page shown.
                if (previousView == PageCode.Realtime)
                {
                    ShowViewInternal(PageCode.Realtime);
                }
                else if (previousView == PageCode.Statistical)
                {
                    ShowViewInternal(PageCode.Statistical);
                }
                else
                {
                    ShowViewInternal(PageCode.Realtime);
                    previousView = PageCode.Realtime;
                }
            }

            // currentView takes previousView (the page shown when backToPrevView is true); when it
            // is false that may be Unknown, and the caller's ShowView sets the page next.
            currentView = previousView;
            // previousView is cleared, so a later successful SaveSettings with no new previous
            // page returns to Realtime.
            previousView = PageCode.Unknown;
            mainVM.UpdateGUI_NavBar();
            OnPageChanged(currentView);
            // Always Success, because no step in this method reports failure.
            return ErrorCode.Success;
        }
        #endregion

        #region Save test mode
        /// <summary>
        /// Starts the write on a background task and returns Success at once. The real outcome
        /// reaches the user only through the posted UI update, and the task's own return value is
        /// not observed. Unlike SaveSettings, the overlay is shown directly on the calling thread
        /// rather than posted.
        /// </summary>
        public ErrorCode SaveTestModeSetup(byte lamp_level, bool test_mode, bool aux_port)
        {
            LOGUtils.Log(TAG, "SaveTestModeSetup lamp level " + lamp_level.ToString() + " test mode " + test_mode.ToString() + " aux port " + aux_port.ToString(), AppDef.VerbI, AppDef.LogAppState);

            ShowWaitingView(true, Messages.SavingTestMode);

            Task.Run(async () =>
            {
                ErrorCode ret = ErrorCode.Unknown;
                byte[] payloadChar4 = null;

                if (realtimeVM == null)
                {
                    ret = ErrorCode.NullObject;
                }
                else if (ConnectedDevice == null)
                {
                    ret = ErrorCode.NullObject;
                }
                else
                {
                    LOGUtils.Log(TAG, "SaveTestModeSetup - Getting character 4 payload...", AppDef.VerbI, AppDef.LogAppState);
                    // The current characteristic-4 bytes are read from ConnectedDevice so that
                    // only byte 16 changes; every other byte is written back as it was read.
                    ret = ConnectedDevice.GetCharact4(out payloadChar4);

                    // Byte 16 is the last of the 17 expected bytes. A null payload or any other
                    // length skips both the edit and the write.
                    if (ret == ErrorCode.Success && payloadChar4 != null && payloadChar4.Length == 17)
                    {
                        byte cmd = payloadChar4[16];

                        LOGUtils.Log(TAG, "SaveTestModeSetup - CMD readed " + cmd.ToString(), AppDef.VerbI, AppDef.LogAppState);
                        // Each line clears one field and inserts the new value: 0xFD clears bit 1
                        // for test_mode, 0xDF clears bit 5 for aux_port, and 0xE3 clears bits 2 to
                        // 4 for lamp_level, a three-bit field holding 0 to 7. The other bits keep
                        // the device's values. For example, cmd 0x80 with test_mode true, aux_port
                        // false and lamp_level 3 becomes 0x82, then 0x82, then 0x8E.
                        cmd = (byte)((cmd & 0xFD) | ((test_mode ? 1 : 0) << 1));
                        cmd = (byte)((cmd & 0xDF) | ((aux_port ? 1 : 0) << 5));                        
                        cmd = (byte)((cmd & 0xE3) | (lamp_level << 2));

                        payloadChar4[16] = cmd;
                        LOGUtils.Log(TAG, "SaveTestModeSetup - CMD updated " + cmd.ToString(), AppDef.VerbI, AppDef.LogAppState);

                        LOGUtils.Log(TAG, "SaveTestModeSetup - Write charact 4", AppDef.VerbI, AppDef.LogAppState);
                        // Written with 3 attempts, the same count SaveSettings uses for this
                        // characteristic.
                        ret = await BLE_WriteCharacteristic4(payloadChar4, 3);
                    }
                }
                LOGUtils.Log(TAG, "SaveTestModeSetup - Done with ret " + ret.ToString(), AppDef.VerbI, AppDef.LogAppState);

                Device.BeginInvokeOnMainThread(() =>
                {
                    // On the main thread, the error message is shown before the overlay is hidden.
                    if (ret != ErrorCode.Success)
                    {
                        ShowMessageView(true, Messages.TitleError, Messages.SavingTestModeError, Messages.Ok);
                    }
                    ShowWaitingView(false);
                    // On failure the realtime view shows the device's values, not the requested
                    // ones.
                    if (ret == ErrorCode.Success)
                        realtimeVM.UpdateTestMode(lamp_level, test_mode, aux_port);
                    else
                        realtimeVM?.UpdateTestMode(GetTestLampLevel(), IsTestModeEnabled(), IsAuxPortEnabled());
                });
                return ret;
            });            
            return ErrorCode.Success;
        }
        #endregion

        #region Waiting, Message Selector
        /// <summary>
        /// Overlay and message helpers. Each does nothing when its view is missing, so calls made
        /// before the views exist are ignored rather than failing. In this file, background code
        /// reaches them only through Device.BeginInvokeOnMainThread.
        /// </summary>
        public void ShowWaitingView(bool bVis, string total_msg = null, string partial_msg = null, Action cancel_callback = null)
        {
            if (waitingView == null)
            {
                return;
            }
            waitingView.ShowWaitBar(bVis, total_msg, partial_msg, cancel_callback);
        }

        /// <summary>
        /// Changes the texts of an overlay that is already shown without changing its visibility.
        /// Null arguments are passed through to UpdateWaitBar as they are.
        /// </summary>
        public void UpdateWaitingView(string total_msg = null, string partial_msg = null)
        {
            if (waitingView == null)
            {
                return;
            }
            waitingView.UpdateWaitBar(total_msg, partial_msg);
        }

        /// <summary>
        /// Passes every argument to messageView unchanged. The defaults give one button, no
        /// callbacks and bAutoHide true, which is the form both save methods here use.
        /// </summary>
        public void ShowMessageView(bool bVis, string title, string msg, string ok, Action ok_callback = null,
                                    string cancel = null, Action cancel_callback = null, bool bAutoHide = true)
        {
            if (messageView == null)
            {
                return;
            }
            messageView.ShowMessage(bVis, title, msg, ok, ok_callback, cancel, cancel_callback, bAutoHide);
        }

        /// <summary>
        /// Both the view and its view model must exist. The item template and the two background
        /// colours are set on every call just before ShowContent, replacing whatever an earlier
        /// caller left on the shared selectorVM.
        /// </summary>
        public void ShowSettingsSelectorView(string title, System.Collections.Generic.ICollection<SelectorItem> to_show, SelectorItem selected,
                                     Action<SelectorItem> onSelected_Action, Action onSelectionCancelled_Action,
                                     double x, double y, double w, double h)
        {
            if (selectorView == null)
            {
                return;
            }
            if (selectorVM == null)
            {
                return;
            }
            selectorVM.ItemTemplate = new DataTemplate(typeof(SettingsSelectorViewCell));
            selectorVM.OutBackgroundColor = Color.FromHex("#40000000");
            selectorVM.FloatingBackgroundColor = Color.FromHex("#FFFFFF");
            selectorVM.ShowContent(title, to_show, selected, onSelected_Action, onSelectionCancelled_Action, x, y, w, h);
        }

        /// <summary>
        /// Same steps as ShowSettingsSelectorView, with the same SettingsSelectorViewCell template
        /// and colours; only the method name differs.
        /// </summary>
        public void ShowStatisticalSelectorView(string title, System.Collections.Generic.ICollection<SelectorItem> to_show, SelectorItem selected,
                                 Action<SelectorItem> onSelected_Action, Action onSelectionCancelled_Action,
                                 double x, double y, double w, double h)
        {
            if (selectorView == null)
            {
                return;
            }
            if (selectorVM == null)
            {
                return;
            }
            selectorVM.ItemTemplate = new DataTemplate(typeof(SettingsSelectorViewCell));
            selectorVM.OutBackgroundColor = Color.FromHex("#40000000");
            selectorVM.FloatingBackgroundColor = Color.FromHex("#FFFFFF");
            selectorVM.ShowContent(title, to_show, selected, onSelected_Action, onSelectionCancelled_Action, x, y, w, h);
        }

        /// <summary>
        /// Checks settingsView but forwards to settingsVM, so both must exist for anything to
        /// happen.
        /// </summary>
        public void ShowSettingsUserProfileView(SPB20UserProfile userProfile)
        {
            if (settingsView == null)
            {
                return;
            }
            if (settingsVM == null)
            {
                return;
            }
            settingsVM.ShowSettingsUserProfileView(userProfile);
        }

        /// <summary>
        /// Also called at the start of SaveSettings and ExitSettingsView, so any open selector is
        /// closed before saving or leaving the page.
        /// </summary>
        public void HideSelectorView()
        {
            if (selectorView == null)
            {
                return;
            }
            if (selectorVM == null)
            {
                return;
            }
            selectorVM.HideContent();
        }
        #endregion

        #region Refresh
        /// <summary>
        /// Refresh helpers: each runs its view model's update only when both the view and the view
        /// model exist.
        /// </summary>
        private void UpdateGUI_Menu()
        {
            if (mainPage == null)
            {
                return;
            }
            if (mainVM == null)
            {
                return;
            }
            // The menu refresh is the nav-bar update, which ExitSettingsView also calls directly
            // on mainVM.
            mainVM.UpdateGUI_NavBar();
        }

        private void UpdateGUI_Discovery()
        {
            if (discoveryView == null)
            {
                return;
            }
            if (discoveryVM == null)
            {
                return;
            }
            discoveryVM.UpdateGUI();
        }

        private void UpdateGUI_Realtime()
        {
            if (realtimeVM == null)
            {
                return;
            }
            if (realtimeView == null)
            {
                return;
            }
            // The list items are rebuilt before the general refresh, so that refresh sees the
            // current items.
            realtimeVM.UpdateListViewItems();
            realtimeVM.UpdateGUI();
        }

        private void UpdateGUI_Realtime_DeviceType()
        {
            if (realtimeVM == null)
            {
                return;
            }
            if (realtimeView == null)
            {
                return;
            }
            realtimeVM.UpdateGUI_DeviceType();
        }

        /// <summary>
        /// Returns true only when the refresh ran. False means the view or the view model was
        /// missing.
        /// </summary>
        private bool UpdateGUI_Statistical()
        {
            if (statisticalVM == null)
            {
                return false;
            }
            if (statisticalView == null)
            {
                return false;
            }
            statisticalVM.UpdateGUI();
            return true;
        }

        /// <summary>
        /// Same contract as UpdateGUI_Statistical, for the About page.
        /// </summary>
        private bool UpdateGUI_About()
        {
            if (aboutVM == null)
            {
                return false;
            }
            if (aboutView == null)
            {
                return false;
            }
            aboutVM.UpdateGUI();
            return true;
        }
        #endregion

        #region Operative Status On Device Disconnection
        /// <summary>
        /// Clears the data held by the realtime and statistical view models, skipping any that do
        /// not exist. It does not refresh their views.
        /// </summary>
        private void UpdateModelsOnDeviceDisconnected()
        {
            if (realtimeVM != null)
            {
                realtimeVM.ResetDatas();
            }
            if (statisticalVM != null)
            {
                statisticalVM.ResetDatas();
            }
        }
        #endregion


        #region Connected Device Info
        public string GetAppVersion()
        {
            return appInfo.GetAppVersion();
        }
        /// <summary>
        /// Formats the firmware version as major.minor, and the layout differs by type. SPB20 keeps
        /// 16 bits, with major in the high byte and minor in the low byte, so 0x0103 gives "1.3".
        /// SPB_LS keeps one byte: major is bits 2 and 3 plus 1, and minor is bits 0 and 1, so 0x06
        /// gives "2.2". Any other type, no device, or Data of another class gives null.
        /// </summary>
        public string GetFWVersion()
        {
            if (ConnectedDevice == null)
            {
                return null;
            }
            if (ConnectedDevice.DeviceType == PELSALIADeviceType.SPB20)
            {
                SPB20Data spb20_data = ConnectedDevice.Data as SPB20Data;
                if (spb20_data != null)
                {
                    UInt16 bl_version = spb20_data.FWVersion;
                    byte major = (byte)((bl_version & 0xFF00) >> 8);
                    byte minor = (byte)(bl_version & 0x00FF);
                    return major.ToString() + "." + minor.ToString();
                }
            }
            if (ConnectedDevice.DeviceType == PELSALIADeviceType.SPB_LS)
            {
                SPBLSData spbls_data = ConnectedDevice.Data as SPBLSData;
                if (spbls_data != null)
                {
                    byte fw_version = spbls_data.FWVersion;
                    // Convert fw v_HW v_SW
                    byte major = (byte)(1 + ((fw_version & 0x0C) >> 2));
                    // An SPB_LS major therefore always lies between 1 and 4 and a minor between 0
                    // and 3. The top four bits of the byte are ignored.
                    byte minor = (byte)(fw_version & 0x03);
                    return major.ToString() + "." + minor.ToString();
                }
            }
            return null;
        }
        /// <summary>
        /// Numeric major with the same decoding as GetFWVersion. 0 is the fallback; an SPB_LS major
        /// can never be 0, but an SPB20 major can.
        /// </summary>
        public byte GetFWVersionMajor()
        {
            if (ConnectedDevice == null)
            {
                return 0;
            }
            if (ConnectedDevice.DeviceType == PELSALIADeviceType.SPB20)
            {
                SPB20Data spb20_data = ConnectedDevice.Data as SPB20Data;
                if (spb20_data != null)
                {
                    UInt16 bl_version = spb20_data.FWVersion;
                    byte major = (byte)((bl_version & 0xFF00) >> 8);
                    return major;
                }
            }
            if (ConnectedDevice.DeviceType == PELSALIADeviceType.SPB_LS)
            {
                SPBLSData spbls_data = ConnectedDevice.Data as SPBLSData;
                if (spbls_data != null)
                {
                    byte fw_version = spbls_data.FWVersion;
                    // Convert fw v_HW v_SW
                    byte major = (byte)(1 + ((fw_version & 0x0C) >> 2));
                    return major;
                }
            }
            return 0;
        }
        /// <summary>
        /// Numeric minor with the same decoding. 0 is also a valid minor, so on its own it does not
        /// mean that no device is connected.
        /// </summary>
        public byte GetFWVersionMinor()
        {
            if (ConnectedDevice == null)
            {
                return 0;
            }
            if (ConnectedDevice.DeviceType == PELSALIADeviceType.SPB20)
            {
                SPB20Data spb20_data = ConnectedDevice.Data as SPB20Data;
                if (spb20_data != null)
                {
                    UInt16 bl_version = spb20_data.FWVersion;
                    byte minor = (byte)(bl_version & 0x00FF);
                    return minor;
                }
            }
            if (ConnectedDevice.DeviceType == PELSALIADeviceType.SPB_LS)
            {
                SPBLSData spbls_data = ConnectedDevice.Data as SPBLSData;
                if (spbls_data != null)
                {
                    byte fw_version = spbls_data.FWVersion;
                    // Convert fw v_HW v_SW
                    byte minor = (byte)(fw_version & 0x03);
                    return minor;
                }
            }
            return 0;
        }
        /// <summary>
        /// Only SPB20 has a hardware version here. It uses the same high-byte.low-byte layout as
        /// the firmware version, and any other type gets null.
        /// </summary>
        public string GetHWVersion()
        {
            if (ConnectedDevice == null)
            {
                return null;
            }
            if (ConnectedDevice.DeviceType == PELSALIADeviceType.SPB20)
            {
                SPB20Data spb20_data = ConnectedDevice.Data as SPB20Data;
                if (spb20_data != null)
                {
                    UInt16 hw_version = spb20_data.HardwareVersion;
                    byte major = (byte)((hw_version & 0xFF00) >> 8);
                    byte minor = (byte)(hw_version & 0x00FF);
                    return major.ToString() + "." + minor.ToString();
                }
            }
            return null;
        }
        /// <summary>
        /// Same high-byte.low-byte layout, read from BootloaderVersion, for SPB20 only.
        /// </summary>
        public string GetBootloaderVersion()
        {
            if (ConnectedDevice == null)
            {
                return null;
            }
            if (ConnectedDevice.DeviceType == PELSALIADeviceType.SPB20)
            {
                SPB20Data spb20_data = ConnectedDevice.Data as SPB20Data;
                if (spb20_data != null)
                {
                    UInt16 bl_version = spb20_data.BootloaderVersion;
                    byte major = (byte)((bl_version & 0xFF00) >> 8);
                    byte minor = (byte)(bl_version & 0x00FF);
                    return major.ToString() + "." + minor.ToString();
                }
            }
            return null;
        }
        /// <summary>
        /// Unknown also stands for no connected device, so callers such as the SPB_LS check in
        /// SaveSettings need no separate null test.
        /// </summary>
        public PELSALIADeviceType GetConnectedDeviceType()
        {
            if (ConnectedDevice == null)
            {
                return PELSALIADeviceType.Unknown;
            }
            return ConnectedDevice.DeviceType;
        }
        /// <summary>
        /// True only for SPB20 and SPB_LS.
        /// </summary>
        public bool IsConnectedToSPBFamily()
        {
            if (ConnectedDevice == null)
            {
                return false;
            }
            if (ConnectedDevice.DeviceType == PELSALIADeviceType.SPB20)
            {
                return true;
            }
            if (ConnectedDevice.DeviceType == PELSALIADeviceType.SPB_LS)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// SPB_LS is the only type reported as Classic. An Unknown type or no device gives Unknown,
        /// and every other type gives LowEnergy.
        /// </summary>
        public BLE.BluetoothVersion GetConnectedBluetoothType()
        {
            if (ConnectedDevice == null)
            {
                return BLE.BluetoothVersion.Unknown;
            }
            if (ConnectedDevice.DeviceType == PELSALIADeviceType.Unknown)
            {
                return BLE.BluetoothVersion.Unknown;
            }
            if (ConnectedDevice.DeviceType == PELSALIADeviceType.SPB_LS)
            {
                return BLE.BluetoothVersion.Classic;
            }
            return BLE.BluetoothVersion.LowEnergy;
        }
        /// <summary>
        /// Returns null when no device is connected.
        /// </summary>
        public string GetConnectedDeviceMAC()
        {
            if (ConnectedDevice == null)
            {
                return null;
            }
            return ConnectedDevice.MAC;
        }
        /// <summary>
        /// Production power as a fraction of a maximum chosen by device type and SystemType,
        /// clamped to 0 to 1. WDualB and WDualB_E share one pair of maxima. Any other type or
        /// system leaves the maximum at 0, and the method returns 0 instead of dividing. For
        /// example, 126 against a maximum of 252 gives 0.5, and 300 against 252 is clamped to 1.
        /// </summary>
        public float GetProductionPowerPercentValue()
        {
            if (ConnectedDevice == null)
            {
                return 0;
            }

            SystemType system_type = ConnectedDevice.GetSystemType();
            PELSALIADeviceType dev_type = ConnectedDevice.DeviceType;
            float production_ref = 0;
            if (dev_type == PELSALIADeviceType.WDualB || dev_type == PELSALIADeviceType.WDualB_E)
            {
                if (system_type == SystemType.System12)
                {
                    production_ref = ConnectedDevice.MAX_PRODUCTION_POWER_VALUE_SYS12_WDUALB; //Change according to the system type
                }
                else if (system_type == SystemType.System24)
                {
                    production_ref = ConnectedDevice.MAX_PRODUCTION_POWER_VALUE_SYS24_WDUALB; //Change according to the system type
                }
            }
            else if (dev_type == PELSALIADeviceType.SPB20)
            {
                if (system_type == SystemType.System12)
                {
                    production_ref = ConnectedDevice.MAX_PRODUCTION_POWER_VALUE_SYS12_SPB20; //Change according to the system type
                }
                else if (system_type == SystemType.System24)
                {
                    production_ref = ConnectedDevice.MAX_PRODUCTION_POWER_VALUE_SYS24_SPB20; //Change according to the system type
                }
            }
            else if (dev_type == PELSALIADeviceType.SPB_LS)
            {
                if (system_type == SystemType.System12)
                {
                    production_ref = ConnectedDevice.MAX_PRODUCTION_POWER_VALUE_SYS12_SPBLS; //Change according to the system type
                }
                else if (system_type == SystemType.System24)
                {
                    production_ref = ConnectedDevice.MAX_PRODUCTION_POWER_VALUE_SYS24_SPBLS; //Change according to the system type
                }
            }

            if (production_ref <= 0)
            {
                return 0;
            }

            // The clamp also turns a negative product from GetProductionPowerValue into 0.
            float value = GetProductionPowerValue() / production_ref;
            if (value > 1.0f)
            {
                value = 1.0f;
            }
            else if (value < 0)
            {
                value = 0;
            }
            return value;
        }

        /// <summary>
        /// GetConvertedVBat1 multiplied by GetConvertedICharge, both from ConnectedDevice. Returns
        /// 0 when no device is connected.
        /// </summary>
        public float GetProductionPowerValue()
        {
            float my_float = 0;
            if (ConnectedDevice == null)
            {
                return my_float;
            }
            my_float = ConnectedDevice.GetConvertedVBat1() * ConnectedDevice.GetConvertedICharge();

            // When AppDef.SIMULATE_BUG_49 is set, the computed product is replaced by a fixed 252
            // whatever the device reports, and that is the value logged and returned.
            if (AppDef.SIMULATE_BUG_49)
            {
                my_float = 252;
            }
            LOGUtils.Log(TAG, "Production W " + my_float.ToString(), AppDef.VerbD, AppDef.LogRealtimeValues);
            return my_float;
        }

        /// <summary>
        /// Returns GetConvertedVPan unchanged, or 0 when no device is connected.
        /// </summary>
        public float GetProductionVoltageValue()
        {
            float my_float = 0;
            if (ConnectedDevice == null)
            {
                return my_float;
            }
            my_float = ConnectedDevice.GetConvertedVPan();
            LOGUtils.Log(TAG, "Production V " + my_float.ToString(), AppDef.VerbD, AppDef.LogRealtimeValues);
            return my_float;
        }

        /// <summary>
        /// Returns WhPan from the device's Data as stored, with no conversion, or 0 when no device
        /// is connected.
        /// </summary>
        public float GetProductionWH()
        {
            if (ConnectedDevice == null)
            {
                return 0;
            }
            return ConnectedDevice.Data.WhPan;
        }
        #endregion
    }
}
