using System;
using System.Xml.Serialization;
using SolteRex;

namespace SolteRex
{
    /// <summary>
    /// Одна запись таблицы RS-485: адрес, раздел, признак мастера, тип устройства (16 бит), 5 байт.
    /// </summary>
    public class DeviceBlockRs485Device
    {
        public const int TOTAL_SIZE = 5;

        private byte _adr;
        public byte Adr
        {
            get { return _adr; }
            set { _adr = value; }
        }

        private byte _razdel;
        public byte Razdel
        {
            get { return _razdel; }
            set { _razdel = value; }
        }

        private byte _master;
        public byte Master
        {
            get { return _master; }
            set { _master = value; }
        }

        private MirevelDeviceTyp _code;
        public MirevelDeviceTyp Code
        {
            get { return _code; }
            set { _code = value; }
        }

        [XmlIgnore]
        public byte[] Buffer
        {
            get { return this.Read(); }
            set { this.Write(value); }
        }

        public void Factory()
        {
            Adr = 0;
            Razdel = 0;
            Master = 0;
            Code = 0;
        }

        private byte[] Read()
        {
            var bl = new ByteList();
            bl.AddByte8(Adr);
            bl.AddByte8(Razdel);
            bl.AddByte8(Master);
            bl.AddByte16((UInt16)Code);
            return bl.Buffer;
        }

        private void Write(byte[] buffer)
        {
            var bl = new ByteList(buffer);
            Adr = bl.GetByte8();
            Razdel = bl.GetByte8();
            Master = bl.GetByte8();
            Code = (MirevelDeviceTyp)bl.GetByte16();
        }
    }

    /// <summary>
    /// Таблица устройств на линии RS-485.
    /// Layout: version byte, 7 reserved bytes, then 32 five-byte entries: 168 bytes. Entry 0 is the
    /// panel itself; an all-zero entry ends the table. The block is sent at the length OnRead
    /// gives, and a shorter answer from the device fills only the entries it holds.
    /// </summary>
    public class DeviceBlockRs485 : DeviceBlockBase
    {
        const int RESERVED_SIZE = 7;
        public const int DEVICE_COUNT = 32;

        private byte[] _reserved;
        public byte[] Reserved
        {
            get { return _reserved; }
            set { _reserved = value; }
        }

        private DeviceBlockRs485Device[] _devices;
        public DeviceBlockRs485Device[] Devices
        {
            get { return _devices; }
            set { _devices = value; }
        }

        public DeviceBlockRs485()
            : base(DeviceBlockBaseTyp.Rs485)
        {
            Reserved = new byte[RESERVED_SIZE];
            Devices = new DeviceBlockRs485Device[DEVICE_COUNT];
            for (int i = 0; i < DEVICE_COUNT; i++)
                Devices[i] = new DeviceBlockRs485Device();
        }

        protected override void OnFactory()
        {
            Reserved = new byte[RESERVED_SIZE];
            for (int i = 0; i < DEVICE_COUNT; i++)
                Devices[i].Factory();
        }

        protected override byte[] OnRead()
        {
            var bl = new ByteList();

            bl.AddByte8(Version);
            bl.AddBufferLimited(Reserved, RESERVED_SIZE);
            for (int i = 0; i < DEVICE_COUNT; i++)
                bl.AddBuffer(Devices[i].Buffer);

            return bl.Buffer;
        }

        protected override bool OnWrite(byte[] buffer)
        {
            if (buffer.Length < 1 + RESERVED_SIZE)
                return false;

            var bl = new ByteList(buffer);

            Version = bl.GetByte8();
            Reserved = bl.GetBuffer(RESERVED_SIZE);
            // Entries the answer does not carry are cleared, as the device has none there.
            int count = (buffer.Length - 1 - RESERVED_SIZE) / DeviceBlockRs485Device.TOTAL_SIZE;
            for (int i = 0; i < DEVICE_COUNT; i++)
            {
                if (i < count)
                    Devices[i].Buffer = bl.GetBuffer(DeviceBlockRs485Device.TOTAL_SIZE);
                else
                    Devices[i].Factory();
            }

            return true;
        }
    }
}
