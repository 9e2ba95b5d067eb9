/*
 * Holds eight DallasRomId entries for a device block. They are serialized as a version byte, seven
 * reserved bytes and eight 8-byte ROM buffers, 72 bytes in all, and OnWrite reads the same fields
 * back in the same order. OnFactory zeroes the reserved area and every ROM, while the base Factory
 * restores Version.
 */
using System;
using System.Xml.Serialization;
using SolteRex;

namespace SolteRex
{
    public class DeviceBlockDallas : DeviceBlockBase
    {
        const int RESERVED_SIZE = 7;
        
        private byte[] _reserved;
        public byte[] Reserved
        {
            get { return _reserved; }
            set { _reserved = value; }
        }

        private DallasRomId[] _roms;
        public DallasRomId[] Roms
        {
            get { return _roms; }
            set { _roms = value; }
        }

        public DeviceBlockDallas()
            : base(DeviceBlockBaseTyp.Dallas)
        {
            Reserved = new byte[RESERVED_SIZE];
            // The count 8 is repeated as a literal in every loop of this class, so changing the
            // number of ROMs means changing each loop too.
            Roms = new DallasRomId[8];
            for (int i = 0; i < 8; i++)
                Roms[i] = new DallasRomId();
        }

        protected override void OnFactory()
        {
            Reserved = new byte[RESERVED_SIZE];
            for (int i = 0; i < 8; i++)
                Roms[i].Buffer = new byte[8];
        }

        protected override byte[] OnRead()
        {
            var bl = new ByteList();

            bl.AddByte8(Version);
            bl.AddBuffer(Reserved);
            for (int i = 0; i < 8; i++)
                bl.AddBuffer(Roms[i].Buffer);

            return bl.Buffer;
        }

        protected override bool OnWrite(byte[] buffer)
        {
            var bl = new ByteList(buffer);

            Version = bl.GetByte8();
            Reserved = bl.GetBuffer(RESERVED_SIZE);
            for (int i = 0; i < 8; i++)
                Roms[i].Buffer = bl.GetBuffer(8);

            return true;
        }
    }
}
