/*
 * Reads and writes big-endian integers at an offset in a byte array, with the most significant
 * byte first. The Swap readers assemble a value from consecutive bytes. They return 0 when the
 * array is null or too short, which a caller cannot tell apart from a real zero. The
 * GetSwappedBytes writers split a value into bytes in place. When the array cannot hold the value,
 * they write nothing and report ErrorCode.BLEWrongConversion.
 */
using System;

namespace ralrovio.Utils
{
	public class BLEConverter
	{
        /// <summary>
        /// For data {0x12, 0x34} at offset 0 the result is 0x1234, that is 4660.
        /// </summary>
        public static ushort SwapAndGetUInt16(byte[] data, int offset)
        {
            if (data == null || data.Length < 2 + offset)
                return 0;

            return (ushort)(((data[offset + 0]) << 8) +
                             (data[offset + 1]));
        }

        /// <summary>
        /// The sum is computed as an int and the cast wraps it, so {0xFF, 0xFE} gives 0xFFFE, which
        /// becomes -2.
        /// </summary>
        public static short SwapAndGetInt16(byte[] data, int offset)
        {
            if (data == null || data.Length < 2 + offset)
                return 0;

            return (short)(((data[offset + 0]) << 8) +
                             (data[offset + 1]));
        }

        /// <summary>
        /// The shifts are done in int arithmetic, so a first byte of 0x80 or above sets the sign
        /// bit; {0xFF, 0xFF, 0xFF, 0xFF} gives -1.
        /// </summary>
        public static int SwapAndGetInt32(byte[] data, int offset)
        {
            if (data == null || data.Length < (4 + offset))
                return 0;

            return ((data[offset + 0]) << 24) +
                    ((data[offset + 1]) << 16) +
                    ((data[offset + 2]) << 8) +
                    (data[offset + 3]);
        }

        public static uint SwapAndGetUInt32(byte[] data, int offset)
        {
            if (data == null || data.Length < 4 + offset)
                return 0;

            return ((uint)((data[offset + 0]) << 24) +
                    ((uint)(data[offset + 1]) << 16) +
                    ((uint)(data[offset + 2]) << 8) +
                    ((uint)(data[offset + 3])));
        }

        /// <summary>
        /// Each byte is widened to ulong before shifting, because an int shift count is taken
        /// modulo 32 and a shift by 56 would act as 24.
        /// </summary>
        public static ulong SwapAndGetUInt64(byte[] data, int offset)
        {
            if (data == null || data.Length < 8 + offset)
                return 0;

            return ((ulong)(data[offset + 0]) << 56) +
                    ((ulong)(data[offset + 1]) << 48) +
                    ((ulong)(data[offset + 2]) << 40) +
                    ((ulong)(data[offset + 3]) << 32) +
                    ((ulong)(data[offset + 4]) << 24) +
                    ((ulong)(data[offset + 5]) << 16) +
                    ((ulong)(data[offset + 6]) << 8) +
                    ((ulong)(data[offset + 7]));
        }

        /// <summary>
        /// Writes the high byte first, so 0x1234 stores 0x12 at offset and 0x34 at offset + 1.
        /// Bytes outside those two positions are left as they were.
        /// </summary>
        public static ErrorCode GetSwappedBytesFromUInt16(ref byte[] data, int offset, ushort val)
        {
            if (data == null || data.Length < 2 + offset)
                return ErrorCode.BLEWrongConversion;

            data[offset + 0] = (byte)((val & 0xFF00) >> 8);
            data[offset + 1] = (byte)((val & 0x00FF));

            return ErrorCode.Success;
        }

        /// <summary>
        /// A negative value is stored as its two's-complement bits, so -2 becomes 0xFF, 0xFE.
        /// </summary>
        public static ErrorCode GetSwappedBytesFromInt16(ref byte[] data, int offset, Int16 val)
        {
            if (data == null || data.Length < 2 + offset)
                return ErrorCode.BLEWrongConversion;

            data[offset + 0] = (byte)((val & 0xFF00) >> 8);
            data[offset + 1] = (byte)((val & 0x00FF));

            return ErrorCode.Success;
        }

        /// <summary>
        /// The uint masks promote the expression to long, so only the masked bits reach each byte;
        /// -1 writes 0xFF four times.
        /// </summary>
        public static ErrorCode GetSwappedBytesFromInt32(ref byte[] data, int offset, Int32 val)
        {
            if (data == null || data.Length < 4 + offset)
                return ErrorCode.BLEWrongConversion;

            data[offset + 0] = (byte)((val & 0xFF000000) >> 24);
            data[offset + 1] = (byte)((val & 0x00FF0000) >> 16);
            data[offset + 2] = (byte)((val & 0x0000FF00) >> 8);
            data[offset + 3] = (byte)((val & 0x000000FF));

            return ErrorCode.Success;
        }

        public static ErrorCode GetSwappedBytesFromUInt32(ref byte[] data, int offset, UInt32 val)
        {
            if (data == null || data.Length < 4 + offset)
                return ErrorCode.BLEWrongConversion;

            data[offset + 0] = (byte)((val & 0xFF000000) >> 24);
            data[offset + 1] = (byte)((val & 0x00FF0000) >> 16);
            data[offset + 2] = (byte)((val & 0x0000FF00) >> 8);
            data[offset + 3] = (byte)((val & 0x000000FF));

            return ErrorCode.Success;
        }

        /// <summary>
        /// Writes eight bytes from high to low, and needs offset + 8 to fit inside data.
        /// </summary>
        public static ErrorCode GetSwappedBytesFromUInt64(ref byte[] data, int offset, UInt64 val)
        {
            if (data == null || data.Length < 8 + offset)
                return ErrorCode.BLEWrongConversion;


            data[offset + 0] = (byte)((val & 0xFF00000000000000) >> 56);
            data[offset + 1] = (byte)((val & 0x00FF000000000000) >> 48);
            data[offset + 2] = (byte)((val & 0x0000FF0000000000) >> 40);
            data[offset + 3] = (byte)((val & 0x000000FF00000000) >> 32);
            data[offset + 4] = (byte)((val & 0x00000000FF000000) >> 24);
            data[offset + 5] = (byte)((val & 0x0000000000FF0000) >> 16);
            data[offset + 6] = (byte)((val & 0x000000000000FF00) >> 8);
            data[offset + 7] = (byte)((val & 0x00000000000000FF));

            return ErrorCode.Success;
        }
    }
}
