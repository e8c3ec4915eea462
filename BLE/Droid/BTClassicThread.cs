/*
 * Runs a Java thread that reads from a connected Bluetooth classic socket and hands each chunk of
 * received bytes to the owning BLEManager, while other threads send bytes through Write. The read
 * loop lasts only while the manager's state stays Ready and the thread is not interrupted, and
 * Cancel is what interrupts it. When the loop ends, or a read throws IOException, Close shuts the
 * input stream, output stream and socket and then calls the manager's OnBTClassicClose. All
 * logging goes through the manager's logger delegate.
 */
using Android.Bluetooth;
using BLE.Droid;
using Java.IO;
using Java.Lang;
using System;
using Stream = System.IO.Stream;
// The socket streams throw .NET's IOException, not Java's.
using IOException = System.IO.IOException;

namespace BLE.Droid
{
    class BTClassicThread : Java.Lang.Thread
    {
        const string TAG = "BTClassicThread";
        BluetoothSocket socket;
        Stream inStream;
        Stream outStream;
        BLEManager handler;

        /// <summary>
        /// Takes over the socket, since Close later shuts it. If the streams can't be obtained, the
        /// fields stay null, so Run reads nothing and Write returns -1.
        /// </summary>
        public BTClassicThread(BluetoothSocket socket, BLEManager handler)
        {
            this.socket = socket;
            this.handler = handler;

            // Sets the Java thread priority to its maximum, so polling reads are scheduled ahead of
            // normal threads.
            Priority = MaxPriority;

            Stream tempIn = null;
            Stream tempOut = null;

            try
            {
                tempIn = socket.InputStream;
                tempOut = socket.OutputStream;

            }
            catch (IOException e)
            {
                handler.logger.Invoke($"BTClassicThread Temp sockets not created {e.Message}");
                return;
            }

            inStream = tempIn;
            outStream = tempOut;
        }

        public override void Run()
        {
            // The state is reread on every pass, so when the manager moves it away from Ready,
            // reading ends and Close runs.
            while (handler.state == BTState.Ready)
            {
                try
                {
                    // Check if thread was killed
                    if (IsInterrupted)
                    {
                        break;
                    }

                    // See if data is available to read
                    if (inStream != null && System.IO.AndroidExtensions.IsDataAvailable(inStream))
                    {
                        // Read is called only after the poll reports waiting bytes, so the loop
                        // does not block and keeps reaching the interrupt and state checks; one
                        // pass reads at most 1024 bytes.
                        byte[] buffer = new byte[1024];

                        int readed = inStream.Read(buffer, 0, buffer.Length);

                        if (readed > 0)
                        {
                            // Only the bytes actually read are copied: a 37-byte read hands the
                            // manager a 37-byte array, not the 1024-byte buffer.
                            byte[] data = new byte[readed];
                            Array.Copy(buffer, 0, data, 0, readed);

                            handler.logger.Invoke($"BTClassicThread Received {data.Length} bytes");
                            handler.OnBTClassicDataReceived(data);
                            data = null;
                        }

                        buffer = null;


                    }
                }
                catch (IOException e)
                {
                    handler.logger.Invoke($"BTClassicThread Disconnected {e.Message}");
                    // Close runs here only: returning skips the Close after the loop, so
                    // OnBTClassicClose fires once.
                    Close();
                    return;
                }
            }

            Close();
        }

        /// <summary>
        /// Sends the whole buffer and flushes it. Returns its length on success, -1 when there is
        /// no output stream or the buffer is null, and -2 when the write or flush throws.
        /// </summary>
        public int Write(byte[] buffer)
        {
            int result = -1;
            try
            {
                // The reader thread's Close may null the field meanwhile: this write keeps its stream.
                Stream stream = outStream;
                if (stream == null) return result;
                if (buffer == null) return result;
             
                stream.Write(buffer, 0, buffer.Length);
                handler.logger.Invoke($"BTClassicThread Wrote {buffer.Length} bytes");
                stream.Flush();
                result = buffer.Length;
            }
            catch (IOException e)
            {
                handler.logger.Invoke($"BTClassicThreadException during write. {e.Message}");
                result = -2;
            }

            return result;
        }

        /// <summary>
        /// Only requests a stop: Run notices the interrupt on its next pass and then closes the
        /// socket.
        /// </summary>
        public void Cancel()
        {
            Interrupt();
        }

        /// <summary>
        /// Each resource has its own try, so a failing close still lets the others close, and the
        /// manager is told of the close whatever failed.
        /// </summary>
        void Close()
        {
            try
            {
                if (inStream != null)
                {
                    inStream.Close();
                    inStream = null;
                }
            }
            catch (IOException e)
            {
                handler.logger.Invoke($"BTClassicThread Close connected socket's inputstream failed.{ e.Message}");
            }

            try
            {
                if (outStream != null)
                {
                    outStream.Close();
                    outStream = null;
                }
            }
            catch (IOException e)
            {
                handler.logger.Invoke($"BTClassicThread Close connected socket's outputstream failed.{ e.Message}");
            }
            try
            {
                if (socket != null)
                {
                    socket.Close();
                    socket = null;
                }

            }
            catch (IOException e)
            {
                handler.logger.Invoke($"BTClassicThread Close of connected socket failed.{ e.Message}");
            }

            handler.OnBTClassicClose();
        }
    }
}
