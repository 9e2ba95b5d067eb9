using System;
using System.Xml.Serialization;
using SolteRex;

namespace SolteRex
{
    /// <summary>
    /// Ключи устройств "Марс" (MirevelDeviceModelConst.GetKeysCount of a Mars type is at most 32).
    /// Layout: version byte, 7 reserved bytes, then 32 eight-byte keys: 264 bytes.
    /// </summary>
    public class DeviceBlockKeysMars : DeviceBlockKeysArray
    {
        public const int KEY_COUNT = 32;

        public DallasRomId[] Keys
        {
            get { return _keys; }
            set { _keys = value; }
        }

        public DeviceBlockKeysMars()
            : base(DeviceBlockBaseTyp.KeysMars, KEY_COUNT)
        {
        }
    }
}
