/*
 * Converts a level-monitoring block of four analog channels to and from its byte image.
 * DeviceBlockSmkuChannel turns its own fields into an 18-byte record through its Buffer property.
 * DeviceBlockSmku writes the version byte and the general-enable byte, then asks each channel for
 * its record in array order, and reads them back in that same order. The channel array is built
 * once in the constructor and its elements are reused by OnFactory and OnWrite, so a caller
 * holding a channel reference sees the new values after the block is filled from a buffer.
 */
using System;
using System.Xml.Serialization;

namespace SolteRex
{
    //***********************************************************************************
    /// <summary>
    /// Один канал СМКУ.
    /// Layout: mode byte, flags byte (bit 0 Enable, bit 1 Event), then four 32-bit floats:
    /// factor K, factor B, high and low thresholds: 18 bytes.
    /// </summary>
    public class DeviceBlockSmkuChannel
    {
        /// <summary>
        /// The record is 1 mode byte + 1 flags byte + 4 floats × 4 bytes = 18. The outer block
        /// slices its buffer by this value, so it must change together with Read and Write.
        /// </summary>
        public const int TOTAL_SIZE = 18;

        /// <summary>
        /// Stored as one byte in the image: cast to byte in Read and back in Write. A byte with no
        /// named enum value still casts without error, so an unknown mode is kept and written back
        /// as read.
        /// </summary>
        private MirevelChannelModeSmku _mode;
        private bool _enable;
        private bool _event;
        private float _factorK;
        private float _factorB;
        private float _high;
        private float _low;
        //-----------------------------------------------------------------------------------
        public MirevelChannelModeSmku Mode
        {
            get { return _mode; }
            set { _mode = value; }
        }
        //-----------------------------------------------------------------------------------
        public bool Enable
        {
            get { return _enable; }
            set { _enable = value; }
        }
        //-----------------------------------------------------------------------------------
        // Формировать событие при выходе за пороги.
        public bool Event
        {
            get { return _event; }
            set { _event = value; }
        }
        //-----------------------------------------------------------------------------------
        // Значение = K * отсчёт + B.
        public float FactorK
        {
            get { return _factorK; }
            set { _factorK = value; }
        }
        //-----------------------------------------------------------------------------------
        public float FactorB
        {
            get { return _factorB; }
            set { _factorB = value; }
        }
        //-----------------------------------------------------------------------------------
        public float High
        {
            get { return _high; }
            set { _high = value; }
        }
        //-----------------------------------------------------------------------------------
        public float Low
        {
            get { return _low; }
            set { _low = value; }
        }
        //-----------------------------------------------------------------------------------
        [XmlIgnore]
        public byte[] Buffer
        {
            // Each get builds a new array from the current fields, and each set parses the array
            // it is given. The property converts rather than stores data. XmlIgnore keeps it out
            // of XML, where the separate fields are serialized instead.
            get { return Read(); }
            set { Write(value); }
        }
        //-----------------------------------------------------------------------------------
        public DeviceBlockSmkuChannel()
        {
        }
        //-----------------------------------------------------------------------------------
        public void Factory()
        {
            // With K = 1 and B = 0 the value equals the raw count, since value = K * count + B.
            // For example, count 250 gives 1 * 250 + 0 = 250. The thresholds start at zero.
            Mode = MirevelChannelModeSmku.Unipolar;
            Enable = false;
            Event = false;
            FactorK = 1.0f;
            FactorB = 0.0f;
            High = 0.0f;
            Low = 0.0f;
        }
        //-----------------------------------------------------------------------------------
        private byte[] Read()
        {
            ByteList bl = new ByteList();

            byte flags = 0;
            // Enable goes to bit 0 and Event to bit 1. With both set, flags is 3; with only Event
            // set, it is 2. All other bits stay zero.
            if (Enable) flags |= 1 << 0;
            if (Event) flags |= 1 << 1;

            bl.AddByte8((byte)Mode);
            bl.AddByte8(flags);
            bl.AddFloat(FactorK);
            bl.AddFloat(FactorB);
            bl.AddFloat(High);
            bl.AddFloat(Low);

            return bl.Buffer;
        }
        //-----------------------------------------------------------------------------------
        private void Write(byte[] buffer)
        {
            ByteList bl = new ByteList(buffer);

            // Fields are taken in the order Read writes them. The flags byte is held in a local
            // and decoded after the floats. Bits other than 0 and 1 from the device are dropped
            // and become zero on the next Read.
            Mode = (MirevelChannelModeSmku)bl.GetByte8();
            byte flags = bl.GetByte8();
            FactorK = bl.GetFloat();
            FactorB = bl.GetFloat();
            High = bl.GetFloat();
            Low = bl.GetFloat();

            Enable = (flags & (1 << 0)) != 0;
            Event = (flags & (1 << 1)) != 0;
        }
    }

    //***********************************************************************************
    /// <summary>
    /// Станция мониторинга и контроля уровней (СМКУ): общий флаг и четыре канала.
    /// Layout: version byte, general enable byte, then CHANNELS_COUNT channel records of 18
    /// bytes: 74 bytes.
    /// </summary>
    public class DeviceBlockSmku : DeviceBlockBase
    {
        public const int CHANNELS_COUNT = 4;

        private bool _gEnable;
        private DeviceBlockSmkuChannel[] _channels;
        //-----------------------------------------------------------------------------------
        public bool GEnable
        {
            get { return _gEnable; }
            set { _gEnable = value; }
        }
        //-----------------------------------------------------------------------------------
        public DeviceBlockSmkuChannel[] Channels
        {
            get { return _channels; }
            set { _channels = value; }
        }
        //-----------------------------------------------------------------------------------
        public DeviceBlockSmku()
            : base(DeviceBlockBaseTyp.Smku)
        {
            // Every slot is filled here, so OnFactory, OnRead and OnWrite can index all
            // CHANNELS_COUNT entries without null checks. An array later assigned through the
            // setter must keep that length.
            Channels = new DeviceBlockSmkuChannel[CHANNELS_COUNT];
            for (int i = 0; i < CHANNELS_COUNT; i++)
                Channels[i] = new DeviceBlockSmkuChannel();
        }
        //-----------------------------------------------------------------------------------
        protected override void OnFactory()
        {
            GEnable = false;
            for (int i = 0; i < CHANNELS_COUNT; i++)
                Channels[i].Factory();
        }
        //-----------------------------------------------------------------------------------
        protected override byte[] OnRead()
        {
            ByteList bl = new ByteList();

            // The image is 1 + 1 + 4 × 18 = 74 bytes.
            bl.AddByte8(Version);
            // GEnable is written as 0 or 1. On read, any nonzero byte counts as true.
            bl.AddByte8((byte)(GEnable ? 1 : 0));
            for (int i = 0; i < CHANNELS_COUNT; i++)
                bl.AddBufferLimited(Channels[i].Buffer, DeviceBlockSmkuChannel.TOTAL_SIZE);

            return bl.Buffer;
        }
        //-----------------------------------------------------------------------------------
        protected override bool OnWrite(byte[] buffer)
        {
            ByteList bl = new ByteList(buffer);

            // Bytes are consumed in OnRead's order. Channel i gets the 18-byte slice starting at
            // offset 2 + 18 × i; for example, channel 3 starts at 56.
            Version = bl.GetByte8();
            GEnable = bl.GetByte8() != 0;
            for (int i = 0; i < CHANNELS_COUNT; i++)
                Channels[i].Buffer = bl.GetBuffer(DeviceBlockSmkuChannel.TOTAL_SIZE);

            // Reports success whatever the content; the version byte is stored as read and not
            // checked.
            return true;
        }
    }
}
