/*
 * Holds one 14-byte record of seven unsigned 16-bit fields and converts it to and from bytes
 * through BLEConverter. The fields sit in declaration order, ICharge, VPan, ILoad, TInt, VBat1,
 * VBat2, TBat, at offsets 0, 2, … 12, each in BLEConverter's swapped byte order. GetData and
 * LoadFromData must keep that same order.
 */
#region Using Directives


using ralrovio.Utils;

#endregion

namespace ralrovio {
    public class StatisticalData {
        public ushort ICharge;
        public ushort VPan;
        public ushort ILoad;
        public ushort TInt;
        public ushort VBat1;
        public ushort VBat2;
        public ushort TBat;

        /// <summary>
        /// Fills a fresh 14-byte array field by field and returns null as soon as any conversion
        /// does not report Success, never a partly filled array.
        /// </summary>
        public byte[] GetData() // 14 bytes
        {
            byte[] data = new byte[14];
            int offset  = 0;

            if(BLEConverter.GetSwappedBytesFromUInt16(ref data, offset, ICharge) != ErrorCode.Success)
                return null;
            offset += 2;
            if(BLEConverter.GetSwappedBytesFromUInt16(ref data, offset, VPan) != ErrorCode.Success)
                return null;
            offset += 2;
            if(BLEConverter.GetSwappedBytesFromUInt16(ref data, offset, ILoad) != ErrorCode.Success)
                return null;
            offset += 2;
            if(BLEConverter.GetSwappedBytesFromUInt16(ref data, offset, TInt) != ErrorCode.Success)
                return null;
            offset += 2;
            if(BLEConverter.GetSwappedBytesFromUInt16(ref data, offset, VBat1) != ErrorCode.Success)
                return null;
            offset += 2;
            if(BLEConverter.GetSwappedBytesFromUInt16(ref data, offset, VBat2) != ErrorCode.Success)
                return null;
            offset += 2;
            if(BLEConverter.GetSwappedBytesFromUInt16(ref data, offset, TBat) != ErrorCode.Success)
                return null;
            offset += 2;

            return data;
        }

        /// <summary>
        /// Null and length are checked before anything is read, so offset is unchanged on failure.
        /// On success offset moves forward by 14, which lets a caller parse consecutive records: in
        /// a 28-byte buffer, reads at 0 and 14 succeed, and a third, needing 42 bytes, returns
        /// BLEInvalidDataLen.
        /// </summary>
        public ErrorCode LoadFromData(byte[] data, ref int offset) {
            if(data == null)
                return ErrorCode.NullObject;
            if(data.Length < offset + 14)
                return ErrorCode.BLEInvalidDataLen;

            ICharge = BLEConverter.SwapAndGetUInt16(data, offset);
            offset += 2;

            VPan = BLEConverter.SwapAndGetUInt16(data, offset);
            offset += 2;

            ILoad = BLEConverter.SwapAndGetUInt16(data, offset);
            offset += 2;

            TInt = BLEConverter.SwapAndGetUInt16(data, offset);
            offset += 2;

            VBat1 = BLEConverter.SwapAndGetUInt16(data, offset);
            offset += 2;

            VBat2 = BLEConverter.SwapAndGetUInt16(data, offset);
            offset += 2;

            TBat = BLEConverter.SwapAndGetUInt16(data, offset);
            offset += 2;

            return ErrorCode.Success;
        }
    }
}
