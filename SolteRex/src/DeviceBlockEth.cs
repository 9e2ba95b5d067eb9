/*
 * Packs the Ethernet channel settings into the device's 64-byte block and unpacks them again.
 * DeviceBlockEth writes its header fields, then each connection point's buffer, then the adaptor's
 * 16 bytes and the reserve, and OnWrite reads them back in the same order. The adaptor keeps its
 * four addresses in IpAddr objects created once in its constructor and only ever changes their
 * Value.
 */
using System;
using System.Xml.Serialization;

namespace SolteRex
{
    /// <summary>
    /// Параметры сетевого адаптера: локальный адрес, маска, шлюз и DNS-сервер, по 4 байта little-
    /// endian, 16 байт. При DhcpEnable адреса выдаёт сеть.
    /// </summary>
    public class DeviceBlockEthAdaptor
    {
        public const int TOTAL_SIZE = 16;

        private IpAddr _local;
        private IpAddr _mask;
        private IpAddr _gateway;
        private IpAddr _dns;

        public IpAddr Local
        {
            get { return _local; }
            set { _local = value; }
        }

        public IpAddr Mask
        {
            get { return _mask; }
            set { _mask = value; }
        }

        public IpAddr Gateway
        {
            get { return _gateway; }
            set { _gateway = value; }
        }

        public IpAddr Dns
        {
            get { return _dns; }
            set { _dns = value; }
        }

        [XmlIgnore]
        public byte[] Buffer
        {
            // The getter serializes on every access; the setter overwrites the existing IpAddr
            // objects instead of replacing them.
            get { return this.Read(); }
            set { this.Write(value); }
        }

        public DeviceBlockEthAdaptor()
        {
            // The addresses must exist before Factory or Write is called, since both set Value on
            // them.
            Local = new IpAddr();
            Mask = new IpAddr();
            Gateway = new IpAddr();
            Dns = new IpAddr();
        }

        public void Factory()
        {
            Local.Value = 0;
            Mask.Value = 0;
            Gateway.Value = 0;
            Dns.Value = 0;
        }

        private byte[] Read()
        {
            var bl = new ByteList();
            bl.AddByte32(Local.Value, Endianess.Little);
            bl.AddByte32(Mask.Value, Endianess.Little);
            bl.AddByte32(Gateway.Value, Endianess.Little);
            bl.AddByte32(Dns.Value, Endianess.Little);
            return bl.Buffer;
        }

        private void Write(byte[] buffer)
        {
            // Needs at least 16 bytes; a shorter buffer makes GetByte32 throw.
            var bl = new ByteList(buffer);
            Local.Value = bl.GetByte32(Endianess.Little);
            Mask.Value = bl.GetByte32(Endianess.Little);
            Gateway.Value = bl.GetByte32(Endianess.Little);
            Dns.Value = bl.GetByte32(Endianess.Little);
        }
    }

    /// <summary>
    /// Канал Ethernet. Layout: version, flag (канал включён), DHCP, период передачи (2 байта,
    /// сек.), две точки подключения по 8 байт (как у канала TCP/IP), адаптер 16 байт, резерв до 64
    /// байт.
    /// </summary>
    public class DeviceBlockEth : DeviceBlockBase
    {
        private const int POINT_COUNT = 2;
        /// <summary>
        /// Reserve that fills the block to 64 bytes: 5 header bytes + 2 × 8 point bytes + 16
        /// adaptor bytes = 37, and 64 - 37 = 27.
        /// </summary>
        private const int RESERVED_SIZE = 27;
        /// <summary>
        /// Default sending period in seconds, used by OnFactory.
        /// </summary>
        private const ushort TIME_DEFAULT = 60;

        private byte _flag;
        private byte _dhcpEnable;
        private ushort _time;
        private DeviceBlockMiPoint[] _points;
        private DeviceBlockEthAdaptor _adaptor;
        private byte[] _reserved;

        public byte Flag
        {
            get { return _flag; }
            set { _flag = value; }
        }

        /// <summary>
        /// 1 - адреса адаптера выдаёт DHCP, 0 - заданы вручную.
        /// </summary>
        public byte DhcpEnable
        {
            get { return _dhcpEnable; }
            set { _dhcpEnable = value; }
        }

        public ushort Time
        {
            get { return _time; }
            set { _time = value; }
        }

        public DeviceBlockMiPoint[] Points
        {
            get { return _points; }
            set { _points = value; }
        }

        public DeviceBlockEthAdaptor Adaptor
        {
            get { return _adaptor; }
            set { _adaptor = value; }
        }

        public byte[] Reserved
        {
            get { return _reserved; }
            set { _reserved = value; }
        }

        /// <summary>
        /// Прошивка принимает DhcpEnable; без неё адаптер задаётся только вручную.
        /// </summary>
        [XmlIgnore]
        public bool IsDhcpSupported
        {
            // No firmware without it is known, so every device with the block takes it.
            get { return true; }
        }

        public DeviceBlockEth()
            : this(DeviceBlockBaseTyp.Eth)
        {
        }

        /// <summary>
        /// Lets a subclass reuse this layout under another block type; it builds every part so that
        /// OnFactory and OnWrite can fill them in place.
        /// </summary>
        protected DeviceBlockEth(DeviceBlockBaseTyp typ)
            : base(typ)
        {
            Points = new DeviceBlockMiPoint[POINT_COUNT];
            for (int i = 0; i < POINT_COUNT; i++)
                Points[i] = new DeviceBlockMiPoint();
            Adaptor = new DeviceBlockEthAdaptor();
            Reserved = new byte[RESERVED_SIZE];
        }

        protected override void OnFactory()
        {
            Flag = 0;
            // Factory settings: channel off, DHCP on, period of 60 seconds, points and adaptor
            // reset, reserve zeroed.
            DhcpEnable = 1;
            Time = TIME_DEFAULT;
            for (int i = 0; i < POINT_COUNT; i++)
                Points[i].Factory();
            Adaptor.Factory();
            Reserved = new byte[RESERVED_SIZE];
        }

        protected override byte[] OnRead()
        {
            var bl = new ByteList();

            bl.AddByte8(Version);
            bl.AddByte8(Flag);
            bl.AddByte8(DhcpEnable);
            bl.AddByte16(Time, Endianess.Little);
            // AddBufferLimited pads or cuts each part to its fixed size, so later fields keep
            // their offsets even if a part's buffer has the wrong length.
            for (int i = 0; i < POINT_COUNT; i++)
                bl.AddBufferLimited(Points[i].Buffer, DeviceBlockMiPoint.TOTAL_SIZE);
            bl.AddBufferLimited(Adaptor.Buffer, DeviceBlockEthAdaptor.TOTAL_SIZE);
            bl.AddBufferLimited(Reserved, RESERVED_SIZE);

            return bl.Buffer;
        }

        protected override bool OnWrite(byte[] buffer)
        {
            var bl = new ByteList(buffer);

            // Fields are read in the exact order OnRead writes them; a buffer shorter than the
            // layout makes GetBuffer throw.
            Version = bl.GetByte8();
            Flag = bl.GetByte8();
            DhcpEnable = bl.GetByte8();
            Time = bl.GetByte16(Endianess.Little);
            for (int i = 0; i < POINT_COUNT; i++)
                Points[i].Buffer = bl.GetBuffer(DeviceBlockMiPoint.TOTAL_SIZE);
            Adaptor.Buffer = bl.GetBuffer(DeviceBlockEthAdaptor.TOTAL_SIZE);
            // Reserve bytes are kept as received, so OnRead sends them back unchanged.
            Reserved = bl.GetBuffer(RESERVED_SIZE);

            // Reports success for any buffer long enough to read; a short one throws before
            // reaching this line.
            return true;
        }
    }
}
