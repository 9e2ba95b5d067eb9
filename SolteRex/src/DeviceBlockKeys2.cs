using System;
using System.Xml.Serialization;
using SolteRex;

namespace SolteRex
{
    /// <summary>
    /// Ключи 33..100 (the first 32 are in DeviceBlockKeys).
    /// Layout: version byte, 7 reserved bytes, then 68 eight-byte keys: 552 bytes.
    /// </summary>
    public class DeviceBlockKeys2 : DeviceBlockKeysArray
    {
        public const int KEY_COUNT = 68;

        public DallasRomId[] Keys2
        {
            get { return _keys; }
            set { _keys = value; }
        }

        public DeviceBlockKeys2()
            : base(DeviceBlockBaseTyp.Keys2, KEY_COUNT)
        {
        }
    }
}
