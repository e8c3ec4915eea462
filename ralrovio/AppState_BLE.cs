/*
 * Reads measurement and configuration data from the connected device, mostly over BLE
 * characteristics and in one case through BT_Write and BT_Read. Each method passes the raw bytes
 * to the matching Update method on ConnectedDevice and returns an ErrorCode describing the
 * outcome. Indexed data follows a fixed order: the index is written to the index characteristic
 * first, then the Data0 or Data1 characteristic is read. The two statistical-data methods wrap
 * that exchange in a retry loop with growing pauses, check that the 17-byte answer matches the
 * requested index, and decode it into a StatisticalData. State shared with the rest of AppState is
 * ConnectedDevice, whose DeviceType selects the characteristics, plus IsRegisteringData and
 * realtime_data_idx, which control the lines appended to the realtime data file.
 */
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BLE;
using ralrovio.Utils;
using Xamarin.Forms;

namespace ralrovio
{
    public partial class AppState
    {

        /// <summary>
        /// Reads the characteristic BLEDef.BLE_CHARACT_RW_CONF1 once and stores the bytes through
        /// ConnectedDevice.UpdateCharact3. The result is NullObject without a device and
        /// BLECharactNotFound when the characteristic is missing. When the read fails or yields no
        /// bytes, the read's own code comes back. Otherwise the result is whatever UpdateCharact3
        /// returns.
        /// </summary>
        private async Task<ErrorCode> BLE_RequestCharacteristic3()
        {
            LOGUtils.Log(TAG, "BLE_RequestCharacteristic3", AppDef.VerbD, AppDef.LogBLE_Char3);

            // Checked before the simulation branch, so even simulated data needs a connected
            // device object.
            if (ConnectedDevice == null)
            {
                return ErrorCode.NullObject;
            }

            // Starts as Unknown, but every path below overwrites it before returning.
            ErrorCode retcod = ErrorCode.Unknown;

            // When AppDef.SIMULATE_BUG_53 is set, no BLE traffic happens. The fixed array below
            // goes straight to UpdateCharact3 and its result is returned, skipping logging and the
            // realtime file.
            if (AppDef.SIMULATE_BUG_53)
            {
                byte[] charact_3_data = new byte[]{0x00,0x00, 0x00,/*tbat*/0x03,0xd4, 0x00,/*vbat*/0x00,0x1b,0xee, 0x00,/*vbat2*/0x00,0x18,0x19, 0x00,/*tboard*/0x0d, 0x00,/*tenv*/0x00};
                retcod = ConnectedDevice.UpdateCharact3(charact_3_data);
                return retcod;
            }


            // Lookup happens after the simulation branch, so simulated runs work even when this
            // characteristic is absent.
            BLECharacteristic charact_3 = GetCharacteristic(BLEDef.BLE_CHARACT_RW_CONF1);
            if (charact_3 == null)
            {
                return ErrorCode.BLECharactNotFound;
            }

            LOGUtils.Log(TAG, "Read charact3.", AppDef.VerbI, AppDef.LogBLE_State);
            (ErrorCode, byte[]) ecode_retdata = await BLE_Read(charact_3);
            retcod = ecode_retdata.Item1;
            byte[] retdata = ecode_retdata.Item2;
            // ConnectedDevice is left untouched on this path, and the caller gets the code from
            // BLE_Read unchanged.
            if (retcod != ErrorCode.Success || retdata == null)
            {
                
                return retcod;
            }


            // The same string is used for the log and, below, for the realtime file line, so both
            // show identical content.
            string log_string = StringFromBytes(retdata);
            LOGUtils.Log(TAG, "Charact 3 readed : " + log_string, AppDef.VerbI, AppDef.LogBLE_Char3);


            // The update result becomes the return value; the file append below does not change
            // it.
            retcod = ConnectedDevice.UpdateCharact3(retdata);

            // While data registration is on, one tab-separated line is appended:
            // realtime_data_idx, the tag 3 for this characteristic, then the logged string. For
            // example, with realtime_data_idx 12 the line starts "12", tab, "3", tab. This method
            // only reads realtime_data_idx and never changes it.
            if (IsRegisteringData)
            {
                string str_to_file = String.Format("{0}\t{1}\t{2}\n", realtime_data_idx, 3, log_string);

                FileSystemUtils.AppendString(AppDef.ROOT_SPECIALFOLDER, AppDef.REALTIME_FILENAME, str_to_file, AppDef.DATA_FOLDER_NAME);
            }

            return retcod;

        }

        /// <summary>
        /// Same read-and-update sequence as BLE_RequestCharacteristic3, but for
        /// BLEDef.BLE_CHARACT_RW_CONF2, stored through UpdateCharact4. No realtime file line is
        /// written for this characteristic.
        /// </summary>
        private async Task<ErrorCode> BLE_RequestCharacteristic4()
        {

            LOGUtils.Log(TAG, "BLE_RequestCharacteristic4", AppDef.VerbD, AppDef.LogBLE_Char4);

            if (ConnectedDevice == null)
            {
                return ErrorCode.NullObject;
            }

            ErrorCode retcod = ErrorCode.Unknown;

            if (AppDef.SIMULATE_BUG_53)
            {
                byte[] charact_3_data = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x01, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
                retcod = ConnectedDevice.UpdateCharact3(charact_3_data);
                return retcod;
            }

            // A missing characteristic ends the call before any read.
            BLECharacteristic charact_4 = GetCharacteristic(BLEDef.BLE_CHARACT_RW_CONF2);
            if (charact_4 == null)
            {
                return ErrorCode.BLECharactNotFound;
            }

            LOGUtils.Log(TAG, "Read charact 4.", AppDef.VerbI, AppDef.LogBLE_State);
            (ErrorCode, byte[]) ecode_retdata = await BLE_Read(charact_4);
            retcod = ecode_retdata.Item1;
            byte[] retdata = ecode_retdata.Item2;
            // A failed read or a null buffer returns here and no update is made.
            if (retcod != ErrorCode.Success || retdata == null)
            {
                
                return retcod;
            }


            string log_string = StringFromBytes(retdata);
            LOGUtils.Log(TAG, "Charact 4 readed : " + log_string, AppDef.VerbI, AppDef.LogBLE_Char4);


            // After a successful read, the return value is the result of UpdateCharact4.
            retcod = ConnectedDevice.UpdateCharact4(retdata);

            return retcod;


        }


        /// <summary>
        /// Send a read Data2 SPB20
        /// </summary>
        /// <returns></returns>
        private async Task<ErrorCode> BLE_RequestCharacteristic5_SPB20()
        {
            // The device must exist and be of type SPB20; any other type gets
            // UnsupportedDeviceFeature before a characteristic is looked up. There is no
            // simulation branch and no realtime file line for this read.
            if(ConnectedDevice == null)
            {
                return ErrorCode.NullObject;
            }

            if (ConnectedDevice.DeviceType != PELSALIADeviceType.SPB20)
            {
                return ErrorCode.UnsupportedDeviceFeature;
            }

            LOGUtils.Log(TAG, "BLE_RequestCharacteristic5_SPB20", AppDef.VerbD, AppDef.LogBLE_Char5);

            // Uses BLEDef.BLE_CHARACT_RW_CONF3_SPB20 directly instead of choosing by DeviceType,
            // since only SPB20 gets this far.
            BLECharacteristic charact_5 = GetCharacteristic(BLEDef.BLE_CHARACT_RW_CONF3_SPB20);
            if(charact_5 == null)
            {
                return ErrorCode.BLECharactNotFound;
            }

            LOGUtils.Log(TAG, "Read charact 5 (SPB20 only).", AppDef.VerbI, AppDef.LogBLE_State);
            (ErrorCode, byte[]) ecode_retdata = await BLE_Read(charact_5);
            ErrorCode retcod = ecode_retdata.Item1;
            byte[] retdata = ecode_retdata.Item2;
            if (retcod != ErrorCode.Success || retdata == null)
            {               
                return retcod;
            }

            string log_string = StringFromBytes(retdata);
            LOGUtils.Log(TAG, "Charact 5 readed : " + log_string, AppDef.VerbI, AppDef.LogBLE_Char5);

            // Successful bytes go to UpdateCharact5_SPB20, and its result is returned.
            retcod = ConnectedDevice.UpdateCharact5_SPB20(retdata);

            return retcod;

        }

        /// <summary>
        /// Fetches the Data0 record for a one-byte index. It writes idx to the index
        /// characteristic, then reads the Data0 characteristic; BLEDef picks both from
        /// ConnectedDevice.DeviceType. The answer is stored through UpdateCharactData0. Unlike
        /// BLE_RequestStatisticalData_WDualB it makes a single attempt and does not check that the
        /// answer carries idx. ct is passed to both the write and the read.
        /// </summary>
        private async Task<ErrorCode> BLE_RequestCharacteristicData0_WDualB(byte idx = 0, CancellationToken ct = default)
        {
            if (ConnectedDevice == null)
            {
                return ErrorCode.NullObject;
            }

            LOGUtils.Log(TAG, "BLE_RequestCharacteristic Data 0 - WDualB", AppDef.VerbD, AppDef.LogBLE_CharData0);

            ErrorCode retcod = ErrorCode.Unknown;

            // Runs before the range check, so in simulation idx is ignored and the fixed array is
            // stored whatever index was asked for.
            if (AppDef.SIMULATE_BUG_53)
            {
                byte[] charact_data0_data = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x01,0xb7,0x08,0xdc,0x02, 0x7c, 0x02,0x7e, 0x02,0xbc, 0x05,/*estat*/0x42 };
                retcod = ConnectedDevice.UpdateCharactData0(charact_data0_data);
                return retcod;
            }


            // Accepted indexes are 0 to 143. Since idx is a byte, 144 to 255 are the values that
            // return ValueOutOfRange, and they do so before any BLE traffic.
            if (idx < 0 || idx >= 144){
                return ErrorCode.ValueOutOfRange;
            }


            // Both characteristics are resolved before the write, so a missing Data0
            // characteristic fails without sending a new index to the device.
            BLECharacteristic charact_idx = GetCharacteristic(BLEDef.GetCharDataIdx(ConnectedDevice.DeviceType));
            if (charact_idx == null)
            {
                return ErrorCode.BLECharactNotFound;
            }

            BLECharacteristic charact_6 = GetCharacteristic(BLEDef.GetCharData0(ConnectedDevice.DeviceType));
            if (charact_6 == null)
            {
                return ErrorCode.BLECharactNotFound;
            }

            //write charact_idx
            byte[] payload = new byte[] { idx };
            // The one-byte payload is the index itself; for example, idx 5 sends {0x05} and logs
            // "05".
            LOGUtils.Log(TAG, String.Format("Write charact idx : {0:X2}", idx), AppDef.VerbD, AppDef.LogBLE_CharData0);
            // The write comes first because the read below is meant to return data for the index
            // just written.
            retcod = await BLE_Write(charact_idx, payload, ct, 3);
            // If the index write fails, Data0 is not read, so no data is stored under a failed
            // index selection.
            if (retcod != ErrorCode.Success)
            {
                return retcod;
            }
            //read answer in charact_6
            LOGUtils.Log(TAG, "Read charact Data 0", AppDef.VerbD, AppDef.LogBLE_CharData0);
            (ErrorCode, byte[]) ecode_retdata = await BLE_Read(charact_6, ct);
            retcod = ecode_retdata.Item1;
            byte[] retdata = ecode_retdata.Item2;
            if (retcod != ErrorCode.Success || retdata == null)
            {
                return retcod;
            }


            string log_string = StringFromBytes(retdata);
            LOGUtils.Log(TAG, "Charact Data 0 readed : " + log_string, AppDef.VerbI, AppDef.LogBLE_CharData0);


            // The update result is the return value, independent of the file append.
            retcod = ConnectedDevice.UpdateCharactData0(retdata);

            if (IsRegisteringData)
            {
                // Tag 6 marks Data0 lines in the realtime file; the SPB20 Data0 method uses the
                // same tag.
                string str_to_file = String.Format("{0}\t{1}\t{2}\n", realtime_data_idx, 6, log_string);

                FileSystemUtils.AppendString(AppDef.ROOT_SPECIALFOLDER, AppDef.REALTIME_FILENAME, str_to_file, AppDef.DATA_FOLDER_NAME);
            }

            return retcod;
        }


        /// <summary>
        /// Fetches the Data1 record for a one-byte index, like the Data0 method but through the
        /// Data1 characteristic and UpdateCharactData1. With bWriteIdx false the index write is
        /// skipped and only the Data1 read is done. idx is still range-checked in that case.
        /// </summary>
        private async Task<ErrorCode> BLE_RequestCharacteristicData1_WDualB(byte idx = 0, CancellationToken ct = default, bool bWriteIdx = true)
        {

            LOGUtils.Log(TAG, "BLE_RequestCharacteristic7", AppDef.VerbD, AppDef.LogBLE_CharData1);

            if (ConnectedDevice == null)
            {
                return ErrorCode.NullObject;
            }

            ErrorCode retcod = ErrorCode.Unknown;

            if (AppDef.SIMULATE_BUG_53)
            {
                // As in the Data0 method, simulation bypasses the range check and stores a fixed
                // array.
                byte[] charact_data1_data = new byte[] {0x00, 0x02, 0xcc,0x00,0x01, 0x00, 0x08, 0x00,0x00, 0x00,0x00, 0x00,0x00, 0x00, 0x00, 0x00, 0x00 };
                retcod = ConnectedDevice.UpdateCharactData1(charact_data1_data);
                return retcod;
            }


            if (idx < 0 || idx >= 144)
            {
                return ErrorCode.ValueOutOfRange;
            }


            // The index characteristic is looked up even when bWriteIdx is false, so its absence
            // still fails the call.
            BLECharacteristic charact_idx = GetCharacteristic(BLEDef.GetCharDataIdx(ConnectedDevice.DeviceType));
            if (charact_idx == null)
            {
                return ErrorCode.BLECharactNotFound;
            }

            BLECharacteristic charact_7 = GetCharacteristic(BLEDef.GetCharData1(ConnectedDevice.DeviceType));
            if (charact_7 == null)
            {
                return ErrorCode.BLECharactNotFound;
            }

            //write charact_idx
            if (bWriteIdx)
            {
                // Only reached when bWriteIdx is true; a failed write returns before Data1 is
                // read.
                byte[] payload = new byte[] { idx };
                LOGUtils.Log(TAG, String.Format("Write charact idx : {0:X2}", idx), AppDef.VerbD, AppDef.LogBLE_CharData1);
                retcod = await BLE_Write(charact_idx, payload, ct, 3);
                if (retcod != ErrorCode.Success)
                {
                    return retcod;
                }
            }

            //read answer in charact_7
            LOGUtils.Log(TAG, "Read charact Data 1", AppDef.VerbD, AppDef.LogBLE_CharData1);
            (ErrorCode, byte[]) ecode_retdata = await BLE_Read(charact_7, ct);
            retcod = ecode_retdata.Item1;
            byte[] retdata = ecode_retdata.Item2;
            // No update is made on a failed read or a null buffer.
            if (retcod != ErrorCode.Success || retdata == null)
            {                
                return retcod;
            }


            string log_string = StringFromBytes(retdata);
            LOGUtils.Log(TAG, "Charact Data1 readed : " + log_string, AppDef.VerbI, AppDef.LogBLE_CharData1);


            // The return value is the UpdateCharactData1 result.
            retcod = ConnectedDevice.UpdateCharactData1(retdata);

            if (IsRegisteringData)
            {
                // Tag 7 marks Data1 lines, matching the tag used by the SPB20 Data1 method.
                string str_to_file = String.Format("{0}\t{1}\t{2}\n", realtime_data_idx, 7, log_string);

                FileSystemUtils.AppendString(AppDef.ROOT_SPECIALFOLDER, AppDef.REALTIME_FILENAME, str_to_file, AppDef.DATA_FOLDER_NAME);
            }


            return retcod;
        }


        /// <summary>
        /// Simply sends the request to take one statistical data. This function will return immediately and will complete when the BLE will have been completed the request.
        /// TYPICAL TIMEOUT (if error then ei must be changed to longer):
        /// DUAL-B: ei = 50ms
        /// SPB20: ei = 0
        /// </summary>
        /// <param name="idx">The value can be from 0 to 144. </param>
        /// <returns></returns>
        public async Task<(ErrorCode, StatisticalData)> BLE_RequestStatisticalData_WDualB(byte idx, CancellationToken ct = default)
        {
            // Requests one statistical record and decodes it. Each pass writes idx to the index
            // characteristic, pauses, then reads Data0. The answer is accepted only if it has 17
            // bytes and byte 0 equals idx; otherwise the method pauses and retries, up to 11
            // passes. Cancellation is checked between steps and becomes CancelledByUser. No range
            // check is applied to idx in this method.
            LOGUtils.Log(TAG, "BLE_RequestStatisticalData_WDualB " + idx.ToString(), AppDef.VerbD, AppDef.LogStatisticalValue);

            ErrorCode retcod = ErrorCode.Unknown;

            // Stays null unless a valid answer is decoded; the end of the method also resets it on
            // any non-Success code.
            StatisticalData stat_data = null;


            // The nested checks set retcod instead of returning early, so every path reaches the
            // single log and return at the end.
            if (ConnectedDevice == null)
            {
                retcod = ErrorCode.NullObject;
            }
            else
            {
                BLECharacteristic charact_idx = GetCharacteristic(BLEDef.GetCharDataIdx(ConnectedDevice.DeviceType));
                if (charact_idx == null)
                {
                    retcod = ErrorCode.BLECharactNotFound;
                }
                else
                {
                    BLECharacteristic charact_6 = GetCharacteristic(BLEDef.GetCharData0(ConnectedDevice.DeviceType));
                    if (charact_6 == null)
                    {
                        retcod = ErrorCode.BLECharactNotFound;
                    }
                    else
                    {
                        //write charact_idx
                        byte[] payload = new byte[] { idx };
                        // Counts failed passes; each increment also lengthens the pause.
                        int attempt_count = 0;


                        // Pause used both between write and read and after a failed pass. It
                        // starts at 50 ms and grows by 50 ms per failed pass, so pass n (counted
                        // from 0) waits 50 + 50n ms.
                        int sleep_timeout_ms = 50;
                        bool bDone = false;
                        byte[] answer_data = null;
                        // Stays 0 inside the loop, so answer_data[0] is the echoed index; it is
                        // advanced only during decoding.
                        int idx_offset = 0;

                        // Ends on success, on cancellation, or after 11 passes (attempt_count 0 to
                        // 10). If every pass reaches the read and fails, the pauses total 2 × (50
                        // + 100 + … + 550) = 6600 ms plus BLE time. A pass whose write fails skips
                        // the pre-read pause. When all passes are used up, retcod keeps the code
                        // from the last pass.
                        while (!bDone && attempt_count <= 10)
                        {

                            // Checked at the top so that a cancel requested during the previous
                            // pause stops the loop before another write.
                            if (ct.IsCancellationRequested) // Verify that the operation has been cancelled on the user's request
                            {
                                retcod = ErrorCode.CancelledByUser;
                                break;
                            }

                            LOGUtils.Log(TAG, String.Format("Write charact idx : {0:X2}", idx), AppDef.VerbI, AppDef.LogBLE_CharData0);
                            // The same one-byte payload is written again on every pass, so each
                            // retry selects idx on the device again.
                            retcod = await BLE_Write(charact_idx, payload, ct, 3);

                            if (retcod == ErrorCode.Success)
                            {
                                // verify Cancellation
                                if (ct.IsCancellationRequested) // Verify that the operation has been cancelled on the user's request
                                {
                                    retcod = ErrorCode.CancelledByUser;

                                }
                                else
                                {

                                    // Thread.Sleep blocks the current thread for sleep_timeout_ms,
                                    // giving the gap between selecting the index and reading
                                    // Data0.
                                    Thread.Sleep(sleep_timeout_ms);

                                    // verify Cancellation
                                    if (ct.IsCancellationRequested) // Verify that the operation has been cancelled on the user's request
                                    {
                                        retcod = ErrorCode.CancelledByUser;

                                    }
                                    else
                                    {
                                        //read answer in charact_6
                                        LOGUtils.Log(TAG, String.Format("Read Charact Data 0: {0:X2}", idx), AppDef.VerbI, AppDef.LogBLE_CharData0);
                                        (ErrorCode, byte[]) ecode_retdata = await BLE_Read(charact_6, ct);
                                        // Only a Success code with a non-null buffer goes on to
                                        // validation; any other outcome counts as a failed pass.
                                        retcod = ecode_retdata.Item1;
                                        answer_data = ecode_retdata.Item2;
                                        if (retcod == ErrorCode.Success && answer_data != null)
                                        {
                                            // verify Cancellation
                                            if (ct.IsCancellationRequested) // Verify that the operation has been cancelled on the user's request
                                            {
                                                retcod = ErrorCode.CancelledByUser;

                                            }
                                            else
                                            {

                                                string log_string = StringFromBytes(answer_data);

                                                LOGUtils.Log(TAG, "Charact Data 0 readed : " + log_string, AppDef.VerbI, AppDef.LogBLE_CharData0);

                                                // A Data0 answer must be exactly 17 bytes: byte 0
                                                // holds the index and seven 2-byte values sit at
                                                // offsets 1 to 14. Bytes 15 and 16 are not decoded.
                                                // A wrong length keeps bDone false and triggers
                                                // another pass.
                                                if (answer_data.Length != 17)
                                                {
                                                    retcod = ErrorCode.BLEInvalidDataLen;
                                                    //there could be a communication problem --> retry
                                                }
                                                else if (answer_data[idx_offset] != idx)
                                                {
                                                    // Byte 0 must echo the requested index. For example,
                                                    // asking for 7 and finding 0x06 in byte 0 sets
                                                    // BLEInvalidValue, and the whole pass, index write
                                                    // included, is repeated.
                                                    retcod = ErrorCode.BLEInvalidValue;
                                                    //there could be a communication problem --> retry				
                                                }
                                                else
                                                {
                                                    // This is the only place that ends the loop
                                                    // successfully; retcod is still Success from the
                                                    // read.
                                                    bDone = true;
                                                }

                                            }
                                        }
                                    }
                                }
                            }

                            // Failure branch of a pass. A pending cancel ends the loop with
                            // CancelledByUser; otherwise the thread pauses, attempt_count rises
                            // and the pause grows.
                            if (!bDone)
                            {
                                //se siamo qui non dobbiamo continuare
                                if (ct.IsCancellationRequested) // Verify that the operation has been cancelled on the user's request
                                {
                                    retcod = ErrorCode.CancelledByUser;
                                    break;
                                }

                                Thread.Sleep(sleep_timeout_ms);
                                attempt_count++;
                                // After pass 0 fails the next pass waits 100 ms, and pass 10, the
                                // last, waits 550 ms.
                                sleep_timeout_ms += 50;
                            }
                        }

                        // Decoding runs only after a validated answer, using the buffer kept from
                        // the successful pass.
                        if (bDone)
                        {
                            //create the object StatisticalData and fill it with the data received from the server
                            stat_data = new StatisticalData();

                            if (answer_data == null || answer_data.Length != 17)
                            {
                                retcod = ErrorCode.BLEInvalidDataLen;
                            }
                            else if (answer_data[idx_offset] != idx)
                            {
                                retcod = ErrorCode.BLEInvalidValue;
                            }
                            else
                            {
                                // Skips the echoed index byte, so the values start at offset 1.
                                idx_offset++;

                                // Seven consecutive 2-byte fields, each read by SwapAndGetUInt16:
                                // ICharge at 1, VPan at 3, ILoad at 5, TInt at 7, VBat1 at 9,
                                // VBat2 at 11 and TBat at 13. The order of these assignments is
                                // the field layout, so reordering them changes which bytes land in
                                // every later field.
                                stat_data.ICharge = Utils.BLEConverter.SwapAndGetUInt16(answer_data, idx_offset);
                                idx_offset += 2;

                                stat_data.VPan = Utils.BLEConverter.SwapAndGetUInt16(answer_data, idx_offset);
                                idx_offset += 2;

                                stat_data.ILoad = Utils.BLEConverter.SwapAndGetUInt16(answer_data, idx_offset);
                                idx_offset += 2;

                                stat_data.TInt = Utils.BLEConverter.SwapAndGetUInt16(answer_data, idx_offset);
                                idx_offset += 2;

                                stat_data.VBat1 = Utils.BLEConverter.SwapAndGetUInt16(answer_data, idx_offset);
                                idx_offset += 2;

                                stat_data.VBat2 = Utils.BLEConverter.SwapAndGetUInt16(answer_data, idx_offset);
                                idx_offset += 2;

                                stat_data.TBat = Utils.BLEConverter.SwapAndGetUInt16(answer_data, idx_offset);
                                idx_offset += 2;


                                // This Success is what keeps stat_data from being discarded below.
                                retcod = ErrorCode.Success;
                            }
                        }
                    }
                }
            }



            //==========================================
            if (retcod != ErrorCode.Success)
            {
                // A caller never receives a filled StatisticalData together with an error code.
                stat_data = null;
            }
            LOGUtils.Log(TAG, "BLE_RequestStatisticalData return code " + retcod.ToString(), AppDef.VerbD, AppDef.LogStatisticalValue);

            return (retcod, stat_data);
        }


        //SPB20

        private async Task<ErrorCode> BLE_RequestCharacteristicData0_SPB20(uint idx = 0, CancellationToken ct = default, bool bWriteIdx = true)
        {
            // Fetches the Data0 record for a four-byte index. It optionally writes idx to the
            // index characteristic, then reads Data0 and stores it through UpdateCharactData0.
            // DeviceType is not checked; BLEDef picks the characteristics for whatever type is
            // connected. There is no simulation branch, and with bWriteIdx false only the Data0
            // read is done.
            LOGUtils.Log(TAG, "BLE_RequestCharacteristicData0_SPB20", AppDef.VerbD, AppDef.LogBLE_CharData0);

            if (ConnectedDevice == null)
            {
                return ErrorCode.NullObject;
            }

            // idx is a uint, so only values above 4320 are rejected; 0 to 4320 inclusive are
            // accepted. For example, 4321 returns ValueOutOfRange.
            if (idx < 0 || idx > 4320)
            {
                return ErrorCode.ValueOutOfRange;
            }

            BLECharacteristic charact_idx = GetCharacteristic(BLEDef.GetCharDataIdx(ConnectedDevice.DeviceType));
            if (charact_idx == null)
            {
                return ErrorCode.BLECharactNotFound;
            }

            // Resolved before the write, so a missing Data0 characteristic fails without sending
            // an index.
            BLECharacteristic charact_6 = GetCharacteristic(BLEDef.GetCharData0(ConnectedDevice.DeviceType));
            if (charact_6 == null)
            {
                return ErrorCode.BLECharactNotFound;
            }

            ErrorCode retcod = ErrorCode.Unknown;

            //write charact_idx
            if (bWriteIdx)
            {
                // The index goes out as four bytes, laid out by
                // BLEConverter.GetSwappedBytesFromUInt32 starting at offset 0. For example, 4320
                // is 0x000010E0, and all four of its bytes are sent in that converter's order.
                byte[] payload = new byte[4];
                Utils.BLEConverter.GetSwappedBytesFromUInt32(ref payload, 0, idx);
                // {0:X2} sets only a minimum of two hex digits, so 4320 logs as 10E0.
                LOGUtils.Log(TAG, String.Format("Write charact idx : {0:X2}", idx), AppDef.VerbD, AppDef.LogBLE_CharData0);
                retcod = await BLE_Write(charact_idx, payload, ct, 3);
                // A failed index write returns before Data0 is read.
                if (retcod != ErrorCode.Success)
                {
                    return retcod;
                }
            }

            //read answer in charact_6
            LOGUtils.Log(TAG, "Read charact Data 0", AppDef.VerbD, AppDef.LogBLE_CharData0);
            (ErrorCode, byte[]) ecode_retdata = await BLE_Read(charact_6, ct);
            retcod = ecode_retdata.Item1;
            byte[] retdata = ecode_retdata.Item2;
            if (retcod != ErrorCode.Success || retdata == null)
            {
                
                return retcod;
            }

            string log_string = StringFromBytes(retdata);
            LOGUtils.Log(TAG, "Charact Data0 SPB20 readed : " + log_string, AppDef.VerbI, AppDef.LogBLE_CharData0);

            // Uses the same update and realtime tag 6 as the one-byte-index Data0 method, so both
            // device families share one file format.
            retcod = ConnectedDevice.UpdateCharactData0(retdata);

            if (IsRegisteringData)
            {
                string str_to_file = String.Format("{0}\t{1}\t{2}\n", realtime_data_idx, 6, log_string);

                FileSystemUtils.AppendString(AppDef.ROOT_SPECIALFOLDER, AppDef.REALTIME_FILENAME, str_to_file, AppDef.DATA_FOLDER_NAME);
            }


            return retcod;
        }

        /// <summary>
        /// Fetches the Data1 record for a four-byte index. It always writes idx first, since there
        /// is no bWriteIdx option here, then reads Data1 and stores it through UpdateCharactData1.
        /// The range check runs before the device check, so an out-of-range idx returns
        /// ValueOutOfRange even with no device connected.
        /// </summary>
        private async Task<ErrorCode> BLE_RequestCharacteristicData1_SPB20(uint idx = 0, CancellationToken ct = default)
        {
            LOGUtils.Log(TAG, "BLE_RequestCharacteristicData1_SPB20 " + idx.ToString(), AppDef.VerbD, AppDef.LogBLE_CharData1);

            // Same 0 to 4320 limit as the SPB20 Data0 method.
            if (idx < 0 || idx > 4320){
                return ErrorCode.ValueOutOfRange;
            }


            if (ConnectedDevice == null)
            {
                return ErrorCode.NullObject;
            }


            BLECharacteristic charact_idx = GetCharacteristic(BLEDef.GetCharDataIdx(ConnectedDevice.DeviceType));
            if (charact_idx == null)
            {
                return ErrorCode.BLECharactNotFound;
            }

            BLECharacteristic charact_7 = GetCharacteristic(BLEDef.GetCharData1(ConnectedDevice.DeviceType));
            if (charact_7 == null)
            {
                return ErrorCode.BLECharactNotFound;
            }

            //write charact_idx
            byte[] payload = new byte[4];
            // Same four-byte layout as the Data0 index write.
            Utils.BLEConverter.GetSwappedBytesFromUInt32(ref payload, 0, idx);
            LOGUtils.Log(TAG, String.Format("Write charact idx : {0:X2}", idx), AppDef.VerbD, AppDef.LogBLE_CharData1);
            // Both the write and the read below receive ct.
            ErrorCode retcod = await BLE_Write(charact_idx, payload, ct, 3);
            if (retcod != ErrorCode.Success)
            {
                return retcod;
            }


            //read answer in charact_7
            LOGUtils.Log(TAG, "Read charact Data 1", AppDef.VerbD, AppDef.LogBLE_CharData1);
            (ErrorCode, byte[]) ecode_retdata = await BLE_Read(charact_7, ct);
            retcod = ecode_retdata.Item1;
            byte[] retdata = ecode_retdata.Item2;
            if (retcod != ErrorCode.Success || retdata == null)
            {
                
                return retcod;
            }

            string log_string = StringFromBytes(retdata);
            LOGUtils.Log(TAG, "Charact Data1_SPB20 readed : " + log_string, AppDef.VerbI, AppDef.LogBLE_CharData1);


            // The return value is the UpdateCharactData1 result.
            retcod = ConnectedDevice.UpdateCharactData1(retdata);

            if (IsRegisteringData)
            {
                // Tag 7, as for the one-byte-index Data1 method.
                string str_to_file = String.Format("{0}\t{1}\t{2}\n", realtime_data_idx, 7, log_string);

                FileSystemUtils.AppendString(AppDef.ROOT_SPECIALFOLDER, AppDef.REALTIME_FILENAME, str_to_file, AppDef.DATA_FOLDER_NAME);
            }



            // END OF FUNCTION

            return retcod;
        }




        /// <summary>
        /// Simply sends the request to take one statistical data. This function will return immediately and will complete when the BLE will have been completed the request.
        /// TYPICAL TIMEOUT (if error then ei must be changed to longer):
        /// DUAL-B: ei = 50ms
        /// SPB20: ei = 0
        /// </summary>
        /// <param name="idx">The index of the statistical data to read.</param>
        /// <returns></returns>
        public async Task<(ErrorCode, StatisticalData)> BLE_RequestStatisticalData_SPB20(uint idx, CancellationToken ct = default)
        {
            // Requests one statistical record in three steps per pass. It writes the four-byte
            // idx, reads Data1 and checks that bytes 13 to 16 hold idx, then reads Data0 and
            // decodes it. A pass fails on any bad code, null buffer, wrong length or index
            // mismatch, and is retried up to 11 passes with growing pauses. DeviceType is not
            // checked, and only a Success result carries a StatisticalData.
            LOGUtils.Log(TAG, "BLE_RequestStatisticalData_SPB20 " + idx.ToString(), AppDef.VerbD, AppDef.LogStatisticalValue);

            ErrorCode retcod = ErrorCode.Unknown;

            StatisticalData stat_data = null;


            if (ConnectedDevice == null)
            {
                retcod = ErrorCode.NullObject;
            }
            else
            {
                // Three characteristics are needed: index, Data0 and Data1. If any one is missing,
                // the result is BLECharactNotFound with no BLE traffic.
                BLECharacteristic charact_idx = GetCharacteristic(BLEDef.GetCharDataIdx(ConnectedDevice.DeviceType));
                if (charact_idx == null)
                {
                    retcod = ErrorCode.BLECharactNotFound;
                }
                else
                {
                    BLECharacteristic charact_data0 = GetCharacteristic(BLEDef.GetCharData0(ConnectedDevice.DeviceType));
                    if (charact_data0 == null)
                    {
                        retcod = ErrorCode.BLECharactNotFound;
                    }
                    else
                    {
                        BLECharacteristic charact_data1 = GetCharacteristic(BLEDef.GetCharData1(ConnectedDevice.DeviceType));
                        if (charact_data1 == null)
                        {
                            retcod = ErrorCode.BLECharactNotFound;
                        }
                        else
                        {
                            //write charact_idx
                            byte[] payload = new byte[4];
                            // Built once; the same four bytes are written again on every pass.
                            Utils.BLEConverter.GetSwappedBytesFromUInt32(ref payload, 0, idx);

                            int attempt_count = 0;


                            // Starts at 0, so the first pass runs without pauses; pass n waits 50n
                            // ms at each of its pauses.
                            int sleep_timeout_ms = 0;
                            bool bDone = false;
                            byte[] answer_data = null;
                            // Only used for decoding; the index check below reads a fixed offset
                            // instead.
                            int idx_offset = 0;


                            // Up to 11 passes. Pass n can pause three times for 50n ms each: after
                            // the write, between the two reads, and after a failure. If all 11
                            // passes fail after the Data1 check, the pauses total 3 × (0 + 50 + …
                            // + 500) = 8250 ms plus BLE time.
                            while (!bDone && attempt_count <= 10)
                            {
                                if (ct.IsCancellationRequested) // Verify that the operation has been cancelled on the user's request
                                {
                                    retcod = ErrorCode.CancelledByUser;
                                    break;
                                }

                                // This log is enabled if either the Data0 or the Data1 log flag is
                                // on.
                                LOGUtils.Log(TAG, String.Format("Write charact idx : {0:X2}", idx), AppDef.VerbD, AppDef.LogBLE_CharData0 || AppDef.LogBLE_CharData1);
                                
                                retcod = await BLE_Write(charact_idx, payload, ct, 3);

                                if (retcod == ErrorCode.Success)
                                {
                                    // verify Cancellation
                                    if (ct.IsCancellationRequested) // Verify that the operation has been cancelled on the user's request
                                    {
                                        retcod = ErrorCode.CancelledByUser;

                                    }
                                    else
                                    {
                                        // Gap between selecting the index and reading Data1; it is
                                        // 0 ms on the first pass.
                                        Thread.Sleep(sleep_timeout_ms);

                                        // verify Cancellation
                                        if (ct.IsCancellationRequested) // Verify that the operation has been cancelled on the user's request
                                        {
                                            retcod = ErrorCode.CancelledByUser;

                                        }
                                        else
                                        {

                                            //read answer in charact_7
                                            LOGUtils.Log(TAG, "Read charact Data 1", AppDef.VerbD, AppDef.LogBLE_CharData1);
                                            (ErrorCode, byte[]) ecode_retdata = await BLE_Read(charact_data1, ct);
                                            retcod = ecode_retdata.Item1;
                                            answer_data = ecode_retdata.Item2;

                                            // A failed read or a null buffer leaves bDone false,
                                            // and the pass is retried.
                                            if (retcod == ErrorCode.Success && answer_data != null)
                                            {
                                                string log_string = StringFromBytes(answer_data);

                                                LOGUtils.Log(TAG, "Charact Data 1 readed : " + log_string, AppDef.VerbI, AppDef.LogBLE_CharData1);

                                                // Data1 must also be 17 bytes, since the index is
                                                // taken from its last four bytes.
                                                if (answer_data.Length != 17)
                                                {
                                                    retcod = ErrorCode.BLEInvalidDataLen;
                                                    //there could be a communication problem --> retry
                                                }
                                                else
                                                {
                                                    //read idx = byte4/3/2/1

                                                    uint ret_idx = Utils.BLEConverter.SwapAndGetUInt32(answer_data, 13);

                                                    // The index in the answer comes from bytes 13 to 16
                                                    // of Data1, read with SwapAndGetUInt32. For example,
                                                    // asking for 100 and reading 99 sets
                                                    // BLEInvalidValue, and the whole pass, index write
                                                    // included, is repeated.
                                                    if (ret_idx != idx)
                                                    {
                                                        retcod = ErrorCode.BLEInvalidValue;
                                                        //there could be a communication problem --> retry
                                                        
                                                    }
                                                    else
                                                    {
                                                        // verify Cancellation
                                                        if (ct.IsCancellationRequested) // Verify that the operation has been cancelled on the user's request
                                                        {
                                                            retcod = ErrorCode.CancelledByUser;

                                                        }
                                                        else
                                                        {
                                                            // Cleared so that, if this pass ends before the
                                                            // Data0 read, answer_data no longer holds Data1
                                                            // bytes.
                                                            answer_data = null;

                                                            // Second pause of the pass, between the Data1 check
                                                            // and the Data0 read.
                                                            Thread.Sleep(sleep_timeout_ms);

                                                            // verify Cancellation
                                                            if (ct.IsCancellationRequested) // Verify that the operation has been cancelled on the user's request
                                                            {
                                                                retcod = ErrorCode.CancelledByUser;

                                                            }
                                                            else
                                                            {
                                                                //in the meantime the device should have loaded values (ASPETTARE QUALCHE msec)
                                                                //read answer in charact_6
                                                                LOGUtils.Log(TAG, "Read charact Data 0", AppDef.VerbD, AppDef.LogBLE_CharData0);
                                                                // Data0 is read only after Data1 has confirmed idx;
                                                                // Data0 itself gets no index check in this method.
                                                                ecode_retdata = await BLE_Read(charact_data0, ct);
                                                                retcod = ecode_retdata.Item1;
                                                                answer_data = ecode_retdata.Item2;

                                                                if (retcod == ErrorCode.Success && answer_data != null)
                                                                {
                                                                    log_string = StringFromBytes(answer_data);
                                                                    LOGUtils.Log(TAG, "Charact Data 0 readed : " + log_string, AppDef.VerbI, AppDef.LogBLE_CharData0);

                                                                    // Data0 must be 17 bytes, and its contents are not
                                                                    // otherwise checked before decoding.
                                                                    if (answer_data.Length != 17)
                                                                    {
                                                                        retcod = ErrorCode.BLEInvalidDataLen;
                                                                        //there could be a communication problem --> retry
                                                                       
                                                                    }                                                    
                                                                    else
                                                                    {
                                                                        // Only successful exit from the loop; retcod is
                                                                        // Success from the Data0 read.
                                                                        bDone = true;
                                                                    }
                                                                }
                                                            }

                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    } //cancellation skeep
                                } //retcod == ErrorCode.Success after first BLE communication

                                // Same failure handling as the one-byte-index method: a pending
                                // cancel ends the loop, otherwise the method pauses and counts the
                                // attempt.
                                if (!bDone)
                                {
                                    //se siamo qui non dobbiamo continuare
                                    if (ct.IsCancellationRequested) // Verify that the operation has been cancelled on the user's request
                                    {
                                        retcod = ErrorCode.CancelledByUser;
                                        break;
                                    }

                                    Thread.Sleep(sleep_timeout_ms);
                                    attempt_count++;
                                    // Pauses grow 0, 50, 100 … 500 ms over passes 0 to 10.
                                    sleep_timeout_ms += 50;
                                }
                            }

                            // answer_data holds the Data0 bytes from the successful pass.
                            if (bDone)
                            {
                                //create the object StatisticalData and fill it with the data received from the server
                                stat_data = new StatisticalData();

                                if (answer_data == null || answer_data.Length != 17)
                                {
                                    retcod = ErrorCode.BLEInvalidDataLen;
                                }
                                else
                                {
                                    // Decoding starts at offset 1, and byte 0 of Data0 is not read
                                    // here.
                                    idx_offset = 1;

                                    // Fields are 2-byte values read with SwapAndGetUInt16: ICharge
                                    // at 1, VPan at 3, ILoad at 5, TInt at 7, VBat1 at 9 and TBat
                                    // at 13.
                                    stat_data.ICharge = Utils.BLEConverter.SwapAndGetUInt16(answer_data, idx_offset);
                                    idx_offset += 2;

                                    stat_data.VPan = Utils.BLEConverter.SwapAndGetUInt16(answer_data, idx_offset);
                                    idx_offset += 2;

                                    stat_data.ILoad = Utils.BLEConverter.SwapAndGetUInt16(answer_data, idx_offset);
                                    idx_offset += 2;

                                    stat_data.TInt = Utils.BLEConverter.SwapAndGetUInt16(answer_data, idx_offset);
                                    idx_offset += 2;

                                    stat_data.VBat1 = Utils.BLEConverter.SwapAndGetUInt16(answer_data, idx_offset);
                                    idx_offset += 2;

                                    // The 2-byte field at offset 11 is read into a discarded
                                    // local. VBat2 is therefore not assigned for this method,
                                    // while the offset still advances so TBat is read from 13.
                                    UInt16 dummy = Utils.BLEConverter.SwapAndGetUInt16(answer_data, idx_offset);
                                    idx_offset += 2;

                                    stat_data.TBat = Utils.BLEConverter.SwapAndGetUInt16(answer_data, idx_offset);
                                    idx_offset += 2;


                                    retcod = ErrorCode.Success;
                                }
                            }
                        }
                    }
                }
            }



            //==========================================

            if (retcod != ErrorCode.Success)
            {
                // Discards any decoded object when the outcome is not Success.
                stat_data = null;
            }
            LOGUtils.Log(TAG, "BLE_RequestStatisticalData return code " + retcod.ToString(), AppDef.VerbD, AppDef.LogStatisticalValue);

            return (retcod, stat_data);
        }



        /// <summary>
        /// Sends a fixed 17-byte sequence through BLE_WriteCharacteristic4 with a second argument
        /// of 1 and returns its code. It returns NullObject without a device and CancelledByUser if
        /// ct is already cancelled. ct is checked only before the write and is not passed on, so a
        /// later cancel does not stop the write. Logging follows the statistical-value log flag.
        /// </summary>
        public async Task<ErrorCode> BLE_EnterFWUpgradeMode(CancellationToken ct = default)
        {
            LOGUtils.Log(TAG, "BLE_EnterFWUpgradeMode", AppDef.VerbD, AppDef.LogStatisticalValue);

            ErrorCode retcod = ErrorCode.Unknown;




            if (ConnectedDevice == null)
            {
                retcod = ErrorCode.NullObject;
            }
            else
            {

                // The bytes are a constant literal; nothing in this method derives or varies them.
                byte[] auth_bytes = new byte[] { 17, 16, 15, 14, 13, 12, 11, 10, 9, 8, 7, 6, 5, 4, 3, 2, 1 };


                if (ct.IsCancellationRequested) // Verify that the operation has been cancelled on the user's request
                {
                    retcod = ErrorCode.CancelledByUser;

                }
                else
                {
                    //write charact_idx
                    retcod = await BLE_WriteCharacteristic4(auth_bytes, 1);
                }
            }




            //==========================================
            LOGUtils.Log(TAG, "BLE_EnterFWUpgradeMode return code " + retcod.ToString(), AppDef.VerbD, AppDef.LogStatisticalValue);

            // Returns the code from BLE_WriteCharacteristic4, or the earlier NullObject or
            // CancelledByUser.
            return retcod;

        }



        /// <summary>
        /// Work only with sw 3.9 of SPB_LS
        /// </summary>
        private async Task<ErrorCode> BT_RequestWLogger_SPBLS(CancellationToken ct = default, int n_attempts = 3)
        {
            // Requires an SPB_LS device; other types get UnsupportedDeviceFeature. It writes an
            // ASCII text request with BT_Write, then reads BLEDef.SPBLS_WLOGGER_LEN bytes with
            // BT_Read and stores them through UpdateWLogger_SPBLS. n_attempts and ct are handed to
            // both the write and the read, and no realtime file line is written.
            if (ConnectedDevice == null)
            {
                return ErrorCode.NullObject;
            }
            
            if (ConnectedDevice.DeviceType != PELSALIADeviceType.SPB_LS)
            {
                return ErrorCode.UnsupportedDeviceFeature;
            }


            // Simulation needs both AppDef.SIMULATED_DEVICE and AppDef.SIMULATE_BUG_58. The fixed
            // array then goes straight to UpdateWLogger_SPBLS without any BT traffic.
            if (AppDef.SIMULATED_DEVICE && AppDef.SIMULATE_BUG_58)
            {
                byte[] charact_w =new byte[]{0xF0,0x00,0x00,0x00,0x00, 0x00,0x00,0x00,0x00,0x00, 0x00,0x00,0x00,0x00,0x00, 0x00,0x00,0x00,0x00,0x00, 0x00,0x00,0x00,0x00,0x00, 0x00,0x00,0x00,0x00,0x00,
                    0x00,0x00,0x00,0x00,0x00, 0x00,0x00,0x00,0x00,0x00, 0x00,0x00,0x00,0x00,0x00, 0x00,0x00,0x00,0x00,0x00, 0x00,0x00,0x00,0x00,0x00, 0x00,0x00,0x00,0x00,0x00,
                    0x00,0x00 };
                ErrorCode sim_retcod = ConnectedDevice.UpdateWLogger_SPBLS(charact_w);
                return sim_retcod;
            }

            // The request is plain text ending in a carriage return and a line feed.
            string reg_text = ":RD0x0240,62\r\n";

            // Encoding.ASCII turns the request into one byte per character.
            byte[] reg_text_bytes = System.Text.Encoding.ASCII.GetBytes(reg_text);

            LOGUtils.Log(TAG, "Write WLogger (SPB_LS only).", AppDef.VerbI, AppDef.LogBT_WLogger);
            // A failed write returns before any read is attempted.
            ErrorCode retcod = await BT_Write(reg_text_bytes, ct, n_attempts);
            if (retcod != ErrorCode.Success)
            {
                return retcod;
            }

            LOGUtils.Log(TAG, "Read WLogger (SPB_LS only).", AppDef.VerbI, AppDef.LogBT_WLogger);
            (ErrorCode, byte[]) ecode_retdata = await BT_Read(BLEDef.SPBLS_WLOGGER_LEN, ct, n_attempts);
            retcod = ecode_retdata.Item1;
            byte[] retdata = ecode_retdata.Item2;
            // A failed read or a null buffer returns here without updating ConnectedDevice.
            if (retcod != ErrorCode.Success || retdata == null)
            {
                return retcod;
            }


            string log_string = StringFromBytes(retdata);
            LOGUtils.Log(TAG, "WLogger readed : " + log_string, AppDef.VerbI, AppDef.LogBT_WLogger);

            // The return value is the UpdateWLogger_SPBLS result.
            retcod = ConnectedDevice.UpdateWLogger_SPBLS(retdata);


            return retcod;
        }


    }
}
