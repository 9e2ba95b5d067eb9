using System;
using System.Xml.Serialization;
using SolteRex;

namespace SolteRex
{
    /// <summary>
    /// Ключи устройств "Марс" (MirevelDeviceModelConst.GetKeysCount of a Mars type is at most 32).
    /// Layout: version byte, 7 reserved bytes, then 32 eight-byte keys: 264 bytes.
    /// </summary>
    public class DeviceBlockKeysMars : DeviceBlockBase
    {
        const int RESERVED_SIZE = 7;
        public const int KEY_COUNT = 32;

        private byte[] _reserved;
        public byte[] Reserved
        {
            get { return _reserved; }
            set { _reserved = value; }
        }

        private DallasRomId[] _keys;
        public DallasRomId[] Keys
        {
            get { return _keys; }
            set { _keys = value; }
        }

        public DeviceBlockKeysMars()
            : base(DeviceBlockBaseTyp.KeysMars)
        {
            Reserved = new byte[RESERVED_SIZE];
            Keys = new DallasRomId[KEY_COUNT];
            for (int i = 0; i < KEY_COUNT; i++)
                Keys[i] = new DallasRomId();
        }

        protected override void OnFactory()
        {
            Reserved = new byte[RESERVED_SIZE];
            for (int i = 0; i < KEY_COUNT; i++)
                Keys[i].Buffer = new byte[8];
        }

        protected override byte[] OnRead()
        {
            var bl = new ByteList();

            bl.AddByte8(Version);
            bl.AddBufferLimited(Reserved, RESERVED_SIZE);
            for (int i = 0; i < KEY_COUNT; i++)
                bl.AddBufferLimited(Keys[i].Buffer, 8);

            return bl.Buffer;
        }

        protected override bool OnWrite(byte[] buffer)
        {
            var bl = new ByteList(buffer);

            Version = bl.GetByte8();
            Reserved = bl.GetBuffer(RESERVED_SIZE);
            for (int i = 0; i < KEY_COUNT; i++)
                Keys[i].Buffer = bl.GetBuffer(8);

            return true;
        }
    }
}
