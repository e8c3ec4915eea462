/*
 * Handles the result of a storage-write permission request by saving whichever file was pending,
 * and shows a success or error message afterwards. It also opens the platform email composer,
 * through Xamarin.Essentials, with log or data files attached. The flags log_file_requested and
 * data_file_requested are shared state that the permission handler reads. The log request wins
 * when both flags are set, and both flags are cleared once the handler finishes, whether
 * permission was granted or not. The email methods catch every exception and return false instead.
 * A helper turns a byte array into hex text, and a small holder class turns a hex string back into
 * bytes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using LTest;
using ralrovio.Interfaces;
using ralrovio.Utils;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ralrovio
{
    public partial class AppState
    {
        /*
         *  Write external file permission changed
         */
        private async void WriteExtFilePermissionChanged(object sender, bool e)
        {
            // Nothing is saved when permission is denied, but the pending flags below are still
            // cleared.
            if (e)
            {
                // Save file after permission acquired
                if (log_file_requested)
                {
                    bool ret = await SaveLogFile(b_send_email);
                    if (ret == true)
                    {
                        ShowMessageView(true, Messages.Title, Messages.LOGSaved, Messages.Ok);
                    }
                    else
                    {
                        ShowMessageView(true, Messages.Title, Messages.LOGSaveError, Messages.Ok);
                    }
                }
                else if (data_file_requested)
                {
                    bool ret = await SaveDataFile();
                    if (ret == true)
                    {
                        // The data-file path reports its result with the same LOGSaved and
                        // LOGSaveError messages as the log path.
                        ShowMessageView(true, Messages.Title, Messages.LOGSaved, Messages.Ok);
                    }
                    else
                    {
                        ShowMessageView(true, Messages.Title, Messages.LOGSaveError, Messages.Ok);
                    }
                }
            }
            // Clearing both flags after the awaited save means a denied or finished request does
            // not carry over to a later permission grant.
            data_file_requested = false;
            log_file_requested = false;
        }

        /// <summary>
        /// Builds a message with a fixed subject and body and a single attachment. It returns true
        /// once ComposeAsync completes without throwing. The attachment path is passed through
        /// without checking that the file exists.
        /// </summary>
        public async Task<bool> SendLogEmail(List<string> recipients, string attachment_path)
        {
            try
            {
                var message = new EmailMessage
                {
                    Subject = "Device Monitor Feedback",
                    Body = "Please tell us what's the problem and keep the Log file attacched to help us to investigate the problem!",
                    To = recipients,
                    Attachments =
                    {
                        new EmailAttachment(attachment_path)
                    }
                };
                // A true result only means the composer was shown without error.
                await Email.ComposeAsync(message);
            }
            catch (FeatureNotSupportedException)
            {
                // Email is not supported on this device
                return false;
            }
            catch (Exception)
            {
                // Some other exception occurred
                return false;
            }
            return true;
        }

        public async Task<bool> SendRegisterDataEmail(List<string> recipients, string attachment_realtimepath, string attachment_statisticalpath)
        {
            // Returns false only when both paths are null. Paths given for files that don't exist
            // are skipped below, so the composer can still open with one attachment or none.
            if ((attachment_realtimepath == null) && (attachment_statisticalpath == null))
            {
                return false;
            }
            try
            {
                var message = new EmailMessage
                {
                    Subject = "Data report",
                    Body = "Realtime and Statistical file attached",
                    To = recipients
                };
                if (attachment_realtimepath != null)
                {
                    // A missing file is left out quietly rather than failing the whole email.
                    if (File.Exists(attachment_realtimepath))
                    {
                        message.Attachments.Add(new EmailAttachment(attachment_realtimepath));
                    }
                }
                if (attachment_statisticalpath != null)
                {
                    if (File.Exists(attachment_statisticalpath))
                    {
                        message.Attachments.Add(new EmailAttachment(attachment_statisticalpath));
                    }
                }
                await Email.ComposeAsync(message);
            }
            catch (FeatureNotSupportedException)
            {
                // Email is not supported on this device
                return false;
            }
            catch (Exception)
            {
                // Some other exception occurred
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes two uppercase hex digits per byte, so {0x0A, 0xFF} gives "0AFF". A null or empty
        /// array gives "".
        /// </summary>
        private string StringFromBytes(byte[] data)
        {
            // Return a string representing the bytes as Hex bytes
            string s_ret = "";
            if ((data != null) && (data.Length > 0))
            {
                for (int i = 0; i < data.Length; i++)
                {
                    s_ret += $"{data[i]:X2}";
                }
            }
            return s_ret;
        }
    }

    /// <summary>
    /// Holds two integer fields and a byte payload; only data is filled in by this class.
    /// </summary>
    class RealtimeSimulatedData
    {
        public int idx;
        public int charact;
        public byte[] data;

        public bool SetDataFromHexString(string hexString)
        {
            // Each byte needs two characters, so an odd length is rejected before any parsing and
            // data is left unchanged.
            if (hexString.Length % 2 != 0)
            {
                // Invalid hex string length
                return false;
            }

            byte[] dataArray = new byte[hexString.Length / 2];
            for (int i = 0; i < dataArray.Length; i++)
            {
                string hexByte = hexString.Substring(i * 2, 2);
                // Reads each pair as one byte, so "1AFF" gives {0x1A, 0xFF}. A non-hex pair makes
                // byte.Parse throw instead of returning false.
                dataArray[i] = byte.Parse(hexByte, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            }
            // data is replaced only after every pair has parsed.
            data = dataArray;
            return true;
        }
    }
}
