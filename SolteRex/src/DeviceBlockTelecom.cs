/*
 * Converts the voice-module settings between fields and the block image: single bytes for version,
 * flag and protocol, a 16-bit DTMF duration, a 32-bit object number, two fixed-width phone fields
 * and reserved bytes. Both multi-byte numbers are written and read explicitly as little-endian.
 * OnWrite reads the fields in exactly the order OnRead writes them.
 */
using System;

namespace SolteRex
{
    /// <summary>
    /// Голосовой модуль (линия ГТС). Layout: version, flag (канал включён), протокол, длительность
    /// DTMF (2 байта, мс: 50, 70 или 100), номер объекта (4 байта), два телефона по 24 байта,
    /// резерв до 64 байт.
    /// </summary>
    public class DeviceBlockTelecom : DeviceBlockBase
    {
        private const int PHONE_COUNT = 2;
        private const int PHONE_SIZE = 24;
        /// <summary>
        /// The reserved area brings the total to 64: 1 + 1 + 1 + 2 + 4 + 2 × 24 + 7 = 64.
        /// </summary>
        private const int RESERVED_SIZE = 7;

        private byte _flag;
        private MirevelProto _proto;
        private ushort _dtmfTime;
        private uint _objectId;
        private string[] _phones;
        private byte[] _reserved;

        public byte Flag
        {
            get { return _flag; }
            set { _flag = value; }
        }

        public MirevelProto Proto
        {
            get { return _proto; }
            set { _proto = value; }
        }

        public ushort DtmfTime
        {
            get { return _dtmfTime; }
            set { _dtmfTime = value; }
        }

        public uint ObjectId
        {
            get { return _objectId; }
            set { _objectId = value; }
        }

        public string[] Phones
        {
            get { return _phones; }
            set { _phones = value; }
        }

        public byte[] Reserved
        {
            get { return _reserved; }
            set { _reserved = value; }
        }

        public DeviceBlockTelecom()
            : base(DeviceBlockBaseTyp.Telecom)
        {
            // Phones start as empty strings, so OnRead before any factory reset or read still has
            // string values to write.
            Phones = new string[PHONE_COUNT];
            for (int i = 0; i < PHONE_COUNT; i++)
                Phones[i] = "";
            Reserved = new byte[RESERVED_SIZE];
        }

        protected override void OnFactory()
        {
            Flag = 0;
            // The factory protocol is TP_ASTRO_A251.
            Proto = MirevelProto.TP_ASTRO_A251;
            // 50 ms is the shortest of the durations the block lists.
            DtmfTime = 50;
            ObjectId = 0;
            for (int i = 0; i < PHONE_COUNT; i++)
                Phones[i] = "";
            Reserved = new byte[RESERVED_SIZE];
        }

        protected override byte[] OnRead()
        {
            var bl = new ByteList();

            bl.AddByte8(Version);
            bl.AddByte8(Flag);
            bl.AddByte8((byte)Proto);
            // Written little-endian; for example, DtmfTime 100 goes out as bytes 0x64, 0x00.
            bl.AddByte16(DtmfTime, Endianess.Little);
            bl.AddByte32(ObjectId, Endianess.Little);
            for (int i = 0; i < PHONE_COUNT; i++)
                bl.AddString(Phones[i], PHONE_SIZE);
            bl.AddBufferLimited(Reserved, RESERVED_SIZE);

            return bl.Buffer;
        }

        protected override bool OnWrite(byte[] buffer)
        {
            var bl = new ByteList(buffer);

            Version = bl.GetByte8();
            Flag = bl.GetByte8();
            // The protocol byte is cast without a range check, so an unknown value is kept and
            // written back as read.
            Proto = (MirevelProto)bl.GetByte8();
            DtmfTime = bl.GetByte16(Endianess.Little);
            ObjectId = bl.GetByte32(Endianess.Little);
            for (int i = 0; i < PHONE_COUNT; i++)
                Phones[i] = bl.GetString(PHONE_SIZE, null);
            Reserved = bl.GetBuffer(RESERVED_SIZE);

            return true;
        }
    }
}
