/*
 * Maps the voice-channel settings block to and from its 80-byte device image through the
 * OnFactory, OnRead and OnWrite overrides of DeviceBlockBase. The two endpoints are objects
 * created once in the constructor and kept for the block's life: factory reset and parsing only
 * reset them or refill their Buffer. OnRead and OnWrite walk the fields in the same order, so a
 * change to one must be mirrored in the other.
 */
using System;
using System.Xml.Serialization;
using SolteRex;

namespace SolteRex
{
    /// <summary>
    /// Голосовой канал.
    /// Layout: version byte, flag (1 - channel on), call time in seconds (16 bits), 12 reserved
    /// bytes, two 32-byte endpoints: 80 bytes.
    /// </summary>
    public class DeviceBlockVoice : DeviceBlockBase
    {
        const int RESERVED_SIZE = 12;
        const int ENDPOINT_COUNT = 2;
        // Five minutes of calling before the device gives up.
        const ushort TIME_DEFAULT = 300;

        private byte _flag;
        public byte Flag
        {
            get { return _flag; }
            set { _flag = value; }
        }

        private ushort _time;
        public ushort Time
        {
            get { return _time; }
            set { _time = value; }
        }

        private byte[] _reserved;
        public byte[] Reserved
        {
            get { return _reserved; }
            set { _reserved = value; }
        }

        private DeviceBlockEndPoint[] _points;
        public DeviceBlockEndPoint[] Points
        {
            get { return _points; }
            set { _points = value; }
        }

        /// <summary>
        /// Reserved and both endpoints are allocated here because OnFactory and OnWrite index
        /// Points[i] directly and would throw on a null slot.
        /// </summary>
        public DeviceBlockVoice()
            : base(DeviceBlockBaseTyp.Voice)
        {
            Reserved = new byte[RESERVED_SIZE];
            Points = new DeviceBlockEndPoint[ENDPOINT_COUNT];
            for (int i = 0; i < ENDPOINT_COUNT; i++)
                Points[i] = new DeviceBlockEndPoint();
        }

        protected override void OnFactory()
        {
            Flag = 0;
            Time = TIME_DEFAULT;
            Reserved = new byte[RESERVED_SIZE];
            for (int i = 0; i < ENDPOINT_COUNT; i++)
                Points[i].Factory();
        }

        protected override byte[] OnRead()
        {
            var bl = new ByteList();

            // Offsets follow the layout: version 0, flag 1, time 2-3, reserved 4-15, first
            // endpoint 16-47, second endpoint 48-79, 80 bytes in total.
            bl.AddByte8(Version);
            bl.AddByte8(Flag);
            bl.AddByte16(Time);
            bl.AddBufferLimited(Reserved, RESERVED_SIZE);
            for (int i = 0; i < ENDPOINT_COUNT; i++)
                bl.AddBuffer(Points[i].Buffer);

            return bl.Buffer;
        }

        protected override bool OnWrite(byte[] buffer)
        {
            var bl = new ByteList(buffer);

            Version = bl.GetByte8();
            Flag = bl.GetByte8();
            Time = bl.GetByte16();
            Reserved = bl.GetBuffer(RESERVED_SIZE);
            // Each endpoint takes the next DeviceBlockEndPoint.TOTAL_SIZE bytes in turn, and the
            // existing endpoint objects are refilled rather than replaced.
            for (int i = 0; i < ENDPOINT_COUNT; i++)
                Points[i].Buffer = bl.GetBuffer(DeviceBlockEndPoint.TOTAL_SIZE);

            return true;
        }
    }
}
