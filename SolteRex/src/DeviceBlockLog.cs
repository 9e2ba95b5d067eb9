using System;
using System.Xml.Serialization;
using SolteRex;

namespace SolteRex
{
    /// <summary>
    /// Уровни сервисного журнала по модулям устройства, one level per MirevelBlock value.
    /// Layout: version byte, 15 reserved bytes, 64 level bytes indexed by (byte)MirevelBlock:
    /// 80 bytes.
    /// </summary>
    public class DeviceBlockLog : DeviceBlockBase
    {
        const int RESERVED_SIZE = 15;
        public const int MOD_COUNT = 64;

        private byte[] _reserved;
        public byte[] Reserved
        {
            get { return _reserved; }
            set { _reserved = value; }
        }

        private MirevelDeviceLogLevel[] _mods;
        public MirevelDeviceLogLevel[] Mods
        {
            get { return _mods; }
            set { _mods = value; }
        }

        public DeviceBlockLog()
            : base(DeviceBlockBaseTyp.Log)
        {
            Reserved = new byte[RESERVED_SIZE];
            Mods = new MirevelDeviceLogLevel[MOD_COUNT];
        }

        protected override void OnFactory()
        {
            Reserved = new byte[RESERVED_SIZE];
            // Every module logs nothing until the service log dialog turns it on.
            for (int i = 0; i < MOD_COUNT; i++)
                Mods[i] = MirevelDeviceLogLevel.Druid;
        }

        /// <summary>
        /// Takes the levels chosen in the service log dialog; the version and reserved bytes read
        /// from the device stay.
        /// </summary>
        public void CopyConfig(DeviceBlockLog blockLog)
        {
            for (int i = 0; i < MOD_COUNT; i++)
                Mods[i] = blockLog.Mods[i];
            IsDirty = true;
        }

        protected override byte[] OnRead()
        {
            var bl = new ByteList();

            bl.AddByte8(Version);
            bl.AddBufferLimited(Reserved, RESERVED_SIZE);
            for (int i = 0; i < MOD_COUNT; i++)
                bl.AddByte8((byte)Mods[i]);

            return bl.Buffer;
        }

        protected override bool OnWrite(byte[] buffer)
        {
            var bl = new ByteList(buffer);

            Version = bl.GetByte8();
            Reserved = bl.GetBuffer(RESERVED_SIZE);
            for (int i = 0; i < MOD_COUNT; i++)
                Mods[i] = (MirevelDeviceLogLevel)bl.GetByte8();

            return true;
        }
    }
}
