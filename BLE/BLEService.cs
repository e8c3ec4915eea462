/*
 * Plain data holders: a service keyed by UUID carrying its characteristics, each characteristic
 * keyed by UUID with its property flags, and an error pairing a numeric id with a description.
 */
namespace BLE
{
    public class BLEService
    {
        public string UUID { get;  }
        public BLECharacteristic[] characteristics { get; set; }
        public BLEService(string uuid,BLECharacteristic[] characteristics)
        {
            this.UUID = uuid;
            // Keeps the caller's array itself, so later edits to that array show here.
            this.characteristics = characteristics;
        }
    }

    public class BLECharacteristic
    {
        public string UUID { get; }
        public BLECharacteristicProps prop;
        public BLECharacteristic(string uuid , BLECharacteristicProps prop)
        {
            this.UUID = uuid;
            this.prop = prop;
        }
    }

    public class BTError
    {
        public int ErrId { get; }
        public string ErrDesc { get; }
        public BTError(int id , string desc)
        {
            ErrId = id;
            ErrDesc = desc;
        }
    }
}
