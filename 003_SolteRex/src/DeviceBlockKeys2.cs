using System;
using System.Xml.Serialization;
using SolteRex;

namespace SolteRex
{
    /// <summary>
    /// Ключи 33..100 (the first 32 are in DeviceBlockKeys).
    /// Layout: version byte, 7 reserved bytes, then 68 eight-byte keys: 552 bytes.
    /// </summary>
    public class DeviceBlockKeys2 : DeviceBlockBase
    {
        const int RESERVED_SIZE = 7;
        public const int KEY_COUNT = 68;

        private byte[] _reserved;
        public byte[] Reserved
        {
            get { return _reserved; }
            set { _reserved = value; }
        }

        private DallasRomId[] _keys2;
        public DallasRomId[] Keys2
        {
            get { return _keys2; }
            set { _keys2 = value; }
        }

        public DeviceBlockKeys2()
            : base(DeviceBlockBaseTyp.Keys2)
        {
            Reserved = new byte[RESERVED_SIZE];
            Keys2 = new DallasRomId[KEY_COUNT];
            for (int i = 0; i < KEY_COUNT; i++)
                Keys2[i] = new DallasRomId();
        }

        protected override void OnFactory()
        {
            Reserved = new byte[RESERVED_SIZE];
            for (int i = 0; i < KEY_COUNT; i++)
                Keys2[i].Buffer = new byte[8];
        }

        protected override byte[] OnRead()
        {
            var bl = new ByteList();

            bl.AddByte8(Version);
            bl.AddBufferLimited(Reserved, RESERVED_SIZE);
            for (int i = 0; i < KEY_COUNT; i++)
                bl.AddBufferLimited(Keys2[i].Buffer, 8);

            return bl.Buffer;
        }

        protected override bool OnWrite(byte[] buffer)
        {
            var bl = new ByteList(buffer);

            Version = bl.GetByte8();
            Reserved = bl.GetBuffer(RESERVED_SIZE);
            for (int i = 0; i < KEY_COUNT; i++)
                Keys2[i].Buffer = bl.GetBuffer(8);

            return true;
        }
    }
}
