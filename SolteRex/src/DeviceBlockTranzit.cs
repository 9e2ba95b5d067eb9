/*
 * Converts the transit-server settings between fields and the block image: a version byte, two
 * connection points, a 16-bit connection period written little-endian, and reserved bytes. Each
 * point serializes itself through its Buffer property and is sliced back by
 * DeviceBlockMiPoint.TOTAL_SIZE. The point count and that size together fix where ConnPeriod lands
 * in the image.
 */
using System;

namespace SolteRex
{
    /// <summary>
    /// Транзитный сервер (входящие соединения). Layout: version, две точки подключения по 8 байт
    /// (как у канала TCP/IP), период установки соединения (2 байта, мин.), резерв до 32 байт.
    /// </summary>
    public class DeviceBlockTranzit : DeviceBlockBase
    {
        private const int POINT_COUNT = 2;
        /// <summary>
        /// With 8-byte points, 13 reserved bytes fill the block to 32: 1 + 2 × 8 + 2 + 13 = 32.
        /// </summary>
        private const int RESERVED_SIZE = 13;

        private DeviceBlockMiPoint[] _points;
        private ushort _connPeriod;
        private byte[] _reserved;

        public DeviceBlockMiPoint[] Points
        {
            get { return _points; }
            set { _points = value; }
        }

        public ushort ConnPeriod
        {
            get { return _connPeriod; }
            set { _connPeriod = value; }
        }

        public byte[] Reserved
        {
            get { return _reserved; }
            set { _reserved = value; }
        }

        public DeviceBlockTranzit()
            : base(DeviceBlockBaseTyp.Tranzit)
        {
            // The points are created once here and reused by OnFactory and OnWrite. The array must
            // keep POINT_COUNT filled slots.
            Points = new DeviceBlockMiPoint[POINT_COUNT];
            for (int i = 0; i < POINT_COUNT; i++)
                Points[i] = new DeviceBlockMiPoint();
            Reserved = new byte[RESERVED_SIZE];
        }

        protected override void OnFactory()
        {
            for (int i = 0; i < POINT_COUNT; i++)
                Points[i].Factory();
            // The factory period is 0.
            ConnPeriod = 0;
            Reserved = new byte[RESERVED_SIZE];
        }

        protected override byte[] OnRead()
        {
            var bl = new ByteList();

            bl.AddByte8(Version);
            for (int i = 0; i < POINT_COUNT; i++)
                bl.AddBufferLimited(Points[i].Buffer, DeviceBlockMiPoint.TOTAL_SIZE);
            bl.AddByte16(ConnPeriod, Endianess.Little);
            bl.AddBufferLimited(Reserved, RESERVED_SIZE);

            return bl.Buffer;
        }

        protected override bool OnWrite(byte[] buffer)
        {
            var bl = new ByteList(buffer);

            Version = bl.GetByte8();
            for (int i = 0; i < POINT_COUNT; i++)
                Points[i].Buffer = bl.GetBuffer(DeviceBlockMiPoint.TOTAL_SIZE);
            // With 8-byte points, ConnPeriod is read from offset 1 + 2 × 8 = 17, little-endian as
            // in OnRead.
            ConnPeriod = bl.GetByte16(Endianess.Little);
            Reserved = bl.GetBuffer(RESERVED_SIZE);

            return true;
        }
    }
}
