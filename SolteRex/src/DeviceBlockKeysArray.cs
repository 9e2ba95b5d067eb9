/*
 * Encodes a key block as a version byte, 7 reserved bytes and a fixed number of eight-byte keys,
 * with the count supplied by the derived class. OnRead and OnWrite walk the fields in the same
 * order with the same count. With 32 keys the image is 1 + 7 + 32 × 8 = 264 bytes, and with 68
 * keys it is 552.
 */
using System;
using System.Xml.Serialization;
using SolteRex;

namespace SolteRex
{
    /// <summary>
    /// Блок ключей: version byte, 7 reserved bytes, then the eight-byte keys of the derived
    /// block's key table (its property gives the XML name).
    /// </summary>
    public abstract class DeviceBlockKeysArray : DeviceBlockBase
    {
        const int RESERVED_SIZE = 7;

        /// <summary>
        /// The loops use this count, not _keys.Length, so an array set through a derived property
        /// must hold at least this many non-null keys.
        /// </summary>
        private readonly int _count;

        private byte[] _reserved;
        public byte[] Reserved
        {
            get { return _reserved; }
            set { _reserved = value; }
        }

        protected DallasRomId[] _keys;

        protected DeviceBlockKeysArray(DeviceBlockBaseTyp typ, int count)
            : base(typ)
        {
            _count = count;
            Reserved = new byte[RESERVED_SIZE];
            _keys = new DallasRomId[count];
            for (int i = 0; i < count; i++)
                _keys[i] = new DallasRomId();
        }

        protected override void OnFactory()
        {
            Reserved = new byte[RESERVED_SIZE];
            // The key objects are kept; each one only gets a new zeroed eight-byte buffer.
            for (int i = 0; i < _count; i++)
                _keys[i].Buffer = new byte[8];
        }

        protected override byte[] OnRead()
        {
            var bl = new ByteList();

            bl.AddByte8(Version);
            bl.AddBufferLimited(Reserved, RESERVED_SIZE);
            for (int i = 0; i < _count; i++)
                bl.AddBufferLimited(_keys[i].Buffer, 8);

            return bl.Buffer;
        }

        protected override bool OnWrite(byte[] buffer)
        {
            var bl = new ByteList(buffer);

            Version = bl.GetByte8();
            Reserved = bl.GetBuffer(RESERVED_SIZE);
            for (int i = 0; i < _count; i++)
                _keys[i].Buffer = bl.GetBuffer(8);

            return true;
        }
    }
}
