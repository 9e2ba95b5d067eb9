/*
 * Maps the relays of a control group to and from their device blocks. DeviceBlockRelays owns a
 * fixed array of 32 relay records. Its OnRead writes the version byte and then asks each record's
 * Buffer for 3 bytes; its OnWrite hands each record its 3-byte slice in turn. DeviceBlockRelays2
 * reuses the same array and layout through the protected constructor and only supplies a different
 * block type.
 */
using System;
using System.Xml.Serialization;

namespace SolteRex
{
    //***********************************************************************************
    /// <summary>
    /// Одно реле группы управления: глобальный номер и выход прибора, который он включает.
    /// Layout: global number (0 or 255 - not assigned, else 1..64), device address, local output
    /// number: 3 bytes.
    /// </summary>
    public class DeviceBlockRelay
    {
        /// <summary>
        /// Three single-byte fields; DeviceBlockRelays uses this width to slice its buffer.
        /// </summary>
        public const int TOTAL_SIZE = 3;

        private int _global;
        private int _adr;
        private int _local;
        //-----------------------------------------------------------------------------------
        public int Global
        {
            get { return _global; }
            set { _global = value; }
        }
        //-----------------------------------------------------------------------------------
        public int Adr
        {
            get { return _adr; }
            set { _adr = value; }
        }
        //-----------------------------------------------------------------------------------
        public int Local
        {
            get { return _local; }
            set { _local = value; }
        }
        //-----------------------------------------------------------------------------------
        [XmlIgnore]
        public byte[] Buffer
        {
            get { return Read(); }
            set { Write(value); }
        }
        //-----------------------------------------------------------------------------------
        public DeviceBlockRelay()
        {
        }
        //-----------------------------------------------------------------------------------
        public void Factory()
        {
            Global = 0;
            Adr = 0;
            Local = 0;
        }
        //-----------------------------------------------------------------------------------
        private byte[] Read()
        {
            ByteList bl = new ByteList();

            // Each int is cast to a byte, so only its low 8 bits are kept. Values must stay within
            // 0..255, for example 255 for an unassigned relay, to come back unchanged after a
            // round trip.
            bl.AddByte8((byte)Global);
            bl.AddByte8((byte)Adr);
            bl.AddByte8((byte)Local);

            return bl.Buffer;
        }
        //-----------------------------------------------------------------------------------
        private void Write(byte[] buffer)
        {
            ByteList bl = new ByteList(buffer);

            // The bytes come back as ints from 0 to 255, in the order Read wrote them.
            Global = bl.GetByte8();
            Adr = bl.GetByte8();
            Local = bl.GetByte8();
        }
    }

    //***********************************************************************************
    /// <summary>
    /// Группа управления, реле 1..32.
    /// Layout: version byte, then RELAYS_COUNT relay records of 3 bytes: 97 bytes.
    /// </summary>
    public class DeviceBlockRelays : DeviceBlockBase
    {
        /// <summary>
        /// Each block carries a fixed 32 records; the second block type covers the next 32 relays
        /// with the same count.
        /// </summary>
        public const int RELAYS_COUNT = 32;

        private DeviceBlockRelay[] _relays;
        //-----------------------------------------------------------------------------------
        public DeviceBlockRelay[] Relays
        {
            get { return _relays; }
            set { _relays = value; }
        }
        //-----------------------------------------------------------------------------------
        public DeviceBlockRelays()
            : this(DeviceBlockBaseTyp.Relays)
        {
        }
        //-----------------------------------------------------------------------------------
        protected DeviceBlockRelays(DeviceBlockBaseTyp typ)
            : base(typ)
        {
            // Every slot gets its own record here, because OnFactory, OnRead and OnWrite call
            // members on each element and never create one.
            Relays = new DeviceBlockRelay[RELAYS_COUNT];
            for (int i = 0; i < RELAYS_COUNT; i++)
                Relays[i] = new DeviceBlockRelay();
        }
        //-----------------------------------------------------------------------------------
        protected override void OnFactory()
        {
            for (int i = 0; i < RELAYS_COUNT; i++)
                Relays[i].Factory();
        }
        //-----------------------------------------------------------------------------------
        protected override byte[] OnRead()
        {
            ByteList bl = new ByteList();

            bl.AddByte8(Version);
            // Relay i starts at byte 1 + 3 × i: the first at byte 1 and the last (i = 31) at bytes
            // 94..96, which gives 97 bytes.
            for (int i = 0; i < RELAYS_COUNT; i++)
                bl.AddBufferLimited(Relays[i].Buffer, DeviceBlockRelay.TOTAL_SIZE);

            return bl.Buffer;
        }
        //-----------------------------------------------------------------------------------
        protected override bool OnWrite(byte[] buffer)
        {
            ByteList bl = new ByteList(buffer);

            Version = bl.GetByte8();
            // Each record receives the next 3-byte slice through its Buffer setter, in the same
            // order that OnRead wrote them.
            for (int i = 0; i < RELAYS_COUNT; i++)
                Relays[i].Buffer = bl.GetBuffer(DeviceBlockRelay.TOTAL_SIZE);

            return true;
        }
    }

    //***********************************************************************************
    /// <summary>
    /// Группа управления, реле 33..64: the DeviceBlockRelays layout under its own block type and
    /// commands.
    /// </summary>
    public class DeviceBlockRelays2 : DeviceBlockRelays
    {
        /// <summary>
        /// Same array, count and layout as the base class; only the block type passed to
        /// DeviceBlockBase differs.
        /// </summary>
        public DeviceBlockRelays2()
            : base(DeviceBlockBaseTyp.Relays2)
        {
        }
    }
}
