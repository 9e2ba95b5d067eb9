/*
 * Holds the Mars TCP/IP channel settings and converts them to and from the device block bytes.
 * OnRead packs the properties into a ByteList in layout order, OnWrite reads them back in the same
 * order, and OnFactory resets them. The Ip, Isp and Provider arrays are indexed 0 and 1, and the
 * constructor sizes each of them to SIM_COUNT.
 */
using System;
using System.Xml.Serialization;

namespace SolteRex
{
    /// <summary>
    /// Канал TCP/IP модулей "Марс": два сервера с общим диапазоном портов и две SIM-карты
    /// (оператор связи и точка доступа).
    /// Layout: version byte, flag (1 - channel on), first and last port (16 bits each), 2 reserved
    /// bytes, two 32-bit server addresses, two 128-byte SIM access points, two 32-byte operator
    /// names: 336 bytes.
    /// </summary>
    public class DeviceBlockMiMars : DeviceBlockBase
    {
        const int RESERVED_SIZE = 2;
        const int SIM_COUNT = 2;
        const int PROVIDER_SIZE = 32;

        public byte Flag { get; set; }
        public ushort PortStart { get; set; }
        public ushort PortEnd { get; set; }
        public byte[] Reserved { get; set; }
        public IpAddr[] Ip { get; set; }
        public DeviceBlockMiIsp[] Isp { get; set; }
        public string[] Provider { get; set; }

        public DeviceBlockMiMars()
            : base(DeviceBlockBaseTyp.MiMars)
        {
            Reserved = new byte[RESERVED_SIZE];
            Ip = new IpAddr[SIM_COUNT];
            Isp = new DeviceBlockMiIsp[SIM_COUNT];
            Provider = new string[SIM_COUNT];
            // Every slot gets an object or an empty string, so OnRead and OnFactory, which
            // dereference each element, find none of them null.
            for (int i = 0; i < SIM_COUNT; i++)
            {
                Ip[i] = new IpAddr();
                Isp[i] = new DeviceBlockMiIsp();
                Provider[i] = "";
            }
        }

        protected override void OnFactory()
        {
            Flag = 0;
            PortStart = 0;
            PortEnd = 0;
            Reserved = new byte[RESERVED_SIZE];
            // Isp entries are reset in place through their own Factory, while Ip entries are
            // replaced with new objects.
            for (int i = 0; i < SIM_COUNT; i++)
            {
                Ip[i] = new IpAddr();
                Isp[i].Factory();
                Provider[i] = "";
            }
        }

        protected override byte[] OnRead()
        {
            var bl = new ByteList();

            bl.AddByte8(Version);
            bl.AddByte8(Flag);
            bl.AddByte16(PortStart);
            bl.AddByte16(PortEnd);
            bl.AddBufferLimited(Reserved, RESERVED_SIZE);
            // Groups are written across both indexes, not per SIM. Both addresses come first,
            // starting at offset 8 after the version, flag, ports and reserved bytes. Both access
            // points follow, then both operator names, as the layout gives.
            for (int i = 0; i < SIM_COUNT; i++)
                bl.AddByte32(Ip[i].Value);
            for (int i = 0; i < SIM_COUNT; i++)
                bl.AddBuffer(Isp[i].Buffer);
            for (int i = 0; i < SIM_COUNT; i++)
                bl.AddString(Provider[i], PROVIDER_SIZE);

            return bl.Buffer;
        }

        protected override bool OnWrite(byte[] buffer)
        {
            var bl = new ByteList(buffer);

            // Reads in exactly the order OnRead writes, so a change to one must be mirrored in the
            // other.
            Version = bl.GetByte8();
            Flag = bl.GetByte8();
            PortStart = bl.GetByte16();
            PortEnd = bl.GetByte16();
            Reserved = bl.GetBuffer(RESERVED_SIZE);
            for (int i = 0; i < SIM_COUNT; i++)
                Ip[i] = new IpAddr { Value = bl.GetByte32() };
            for (int i = 0; i < SIM_COUNT; i++)
                Isp[i].Buffer = bl.GetBuffer(DeviceBlockMiIsp.TOTAL_SIZE);
            for (int i = 0; i < SIM_COUNT; i++)
                Provider[i] = bl.GetString(PROVIDER_SIZE, null);

            return true;
        }
    }
}
