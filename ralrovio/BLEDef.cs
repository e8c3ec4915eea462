/*
 * Collects the Bluetooth name strings and the UUID strings for the supported device types, and
 * maps a device type to the matching characteristic UUID. The four Get methods share one three-way
 * split on the type. WDualB and WDualB_E map to one set, SPB20 maps to another, and anything else
 * yields null.
 */
using LTest;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace ralrovio
{
    public class BLEDef
    {
        public static string BLE_WDUALB_NAME            = "WDualB";
        public static string BLE_WDUALBE_NAME           = "WDualB-E";
        public static string PREFIX_BLE_SPB20_NAME      = "";
       public  static string ACCESSGEN_BLE_SPB20_NAME   = "WSTBLE";
       public static string PREFIX_BT_SPBLS_NAME        = "WESTERN";

        /// <summary>
        /// Static fields initialize in textual order, so the array receives the values the name
        /// fields hold at type initialization; reassigning a name field later does not change the
        /// array.
        /// </summary>
        public static string [] BT_DEVICE_PREFIX_NAMES =
        {
            BLE_WDUALB_NAME,
            BLE_WDUALBE_NAME,
            PREFIX_BLE_SPB20_NAME,
            PREFIX_BT_SPBLS_NAME
        };

       
        public static string BLE_WESTERN_SERVICE_UUID   = "01000000-0000-55F8-0840-5404A6B91B26";
        public static string BLE_1800_SERVICE_UUID      = "00001800-0000-1000-8000-00805f9b34fb"; // this service has always this uuid
       

        public static string BLE_CHARACT_RW_CONFIDX     = "01010000-0000-55F8-0840-5404A6B91B26";
        public static string BLE_CHARACT_RW_CONF0       = "01020000-0000-55F8-0840-5404A6B91B26";
        public static string BLE_CHARACT_RW_CONF1       = "01030000-0000-55F8-0840-5404A6B91B26";
        public static string BLE_CHARACT_RW_CONF2       = "01040000-0000-55F8-0840-5404A6B91B26";
        public static string BLE_CHARACT_RW_DATAIDX_WDUALB   = "01050000-0000-55F8-0840-5404A6B91B26";
        public static string BLE_CHARACT_R_DATA0_WDUALB       = "01060000-0000-55F8-0840-5404A6B91B26";
        public static string BLE_CHARACT_R_DATA1_WDUALB        = "01070000-0000-55F8-0840-5404A6B91B26";
        public static string BLE_CHARACT_RW_PASSWORD_WDUALB    = "01080000-0000-55F8-0840-5404A6B91B26";

        /// <summary>
        /// This reuses the UUID of BLE_CHARACT_RW_DATAIDX_WDUALB, and each SPB20 index, data and
        /// password UUID equals the UUID of a different WDualB role. The device type must be known
        /// before a characteristic is chosen by UUID.
        /// </summary>
        public static string BLE_CHARACT_RW_CONF3_SPB20     = "01050000-0000-55F8-0840-5404A6B91B26";
        public static string BLE_CHARACT_RW_DATAIDX_SPB20   = "01060000-0000-55F8-0840-5404A6B91B26";
        public static string BLE_CHARACT_R_DATA0_SPB20      = "01070000-0000-55F8-0840-5404A6B91B26";
        public static string BLE_CHARACT_R_DATA1_SPB20      = "01080000-0000-55F8-0840-5404A6B91B26";
        public static string BLE_CHARACT_RW_PASSWORD_SPB20  = "01090000-0000-55F8-0840-5404A6B91B26";

        /// <summary>
        /// WDualB and WDualB_E share one password UUID and SPB20 has its own; any other type gets
        /// null, which callers must check before using the result as a UUID.
        /// </summary>
        public static string GetCharPassword(PELSALIADeviceType dev_type)
        {
            if (dev_type == PELSALIADeviceType.WDualB || dev_type == PELSALIADeviceType.WDualB_E)
                return BLEDef.BLE_CHARACT_RW_PASSWORD_WDUALB;
            else if (dev_type == PELSALIADeviceType.SPB20)
                return BLE_CHARACT_RW_PASSWORD_SPB20;

            return null;
        }

        /// <summary>
        /// This uses the same type split as GetCharPassword: WDualB_E reuses the WDualB
        /// characteristic, and other types give null.
        /// </summary>
        public static string GetCharDataIdx(PELSALIADeviceType dev_type)
        {
            if(dev_type == PELSALIADeviceType.WDualB || dev_type == PELSALIADeviceType.WDualB_E)
                return BLE_CHARACT_RW_DATAIDX_WDUALB;
            else if (dev_type == PELSALIADeviceType.SPB20)
                return BLE_CHARACT_RW_DATAIDX_SPB20;

            return null;
        }

        /// <summary>
        /// This follows the same three-way split, returning null for any type other than WDualB,
        /// WDualB_E and SPB20.
        /// </summary>
        public static string GetCharData0(PELSALIADeviceType dev_type)
        {
            if (dev_type == PELSALIADeviceType.WDualB || dev_type == PELSALIADeviceType.WDualB_E)
                return BLE_CHARACT_R_DATA0_WDUALB;
            else if (dev_type == PELSALIADeviceType.SPB20)
                return BLE_CHARACT_R_DATA0_SPB20;

            return null;
        }

        public static string GetCharData1(PELSALIADeviceType dev_type)
        {
            if (dev_type == PELSALIADeviceType.WDualB || dev_type == PELSALIADeviceType.WDualB_E)
                return BLE_CHARACT_R_DATA1_WDUALB;
            else if (dev_type == PELSALIADeviceType.SPB20)
                return BLE_CHARACT_R_DATA1_SPB20;

            return null;
        }


        // BT Classic SPP Western
        public static int SPBLS_WLOGGER_LEN = 62;
    }
}
