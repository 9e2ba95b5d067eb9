/*
 * Models a block of ten DNS host name slots. MirevelDnsPoint encodes one slot as a 64-byte name
 * plus 16 reserved bytes, 80 bytes in all. DeviceBlockDnsBase writes a version byte, 15 reserved
 * bytes and the ten slots in index order, 1 + 15 + 800 = 816 bytes, and OnWrite reads the same
 * sequence back. OnSetVerDevice decides from the device type and firmware version whether the
 * device accepts this block at all.
 */
using System;
using System.Xml.Serialization;
using SolteRex;

namespace SolteRex
{
    /// <summary>
    /// One DNS slot. Buffer encodes or decodes the slot on every access rather than caching bytes.
    /// </summary>
    public class MirevelDnsPoint
    {
        private const int RESERVED_SIZE = 16;

        public const int NAME_SIZE = 64;
        public const int TOTAL_SIZE = NAME_SIZE + RESERVED_SIZE;

        private string _dnsName;
        public string DnsName
        {
            get { return _dnsName; }
            set { _dnsName = value; }
        }

        private byte[] _reserved;
        public byte[] Reserved
        {
            get { return _reserved; }
            set { _reserved = value; }
        }
        
        [XmlIgnore]
        public byte[] Buffer
        {
            get { return this.Read(); }
            set { this.Write(value); }
        }

        /// <summary>
        /// Only Reserved is set here; DnsName stays null until Factory or a Buffer write assigns
        /// it.
        /// </summary>
        public MirevelDnsPoint()
        {
            Reserved = new byte[RESERVED_SIZE];
        }

        public void Factory()
        {
            Reserved = new byte[RESERVED_SIZE];
            DnsName = "";
        }
        
        /// <summary>
        /// Writes the name first, then the reserved bytes, matching the order Write reads them in;
        /// changing either order breaks the round trip.
        /// </summary>
        private byte[] Read()
        {
            var bl = new ByteList();
            bl.AddString(DnsName, NAME_SIZE);
            bl.AddBufferLimited(Reserved, RESERVED_SIZE);
            return bl.Buffer;
        }

        private void Write(byte[] buffer)
        {
            var bl = new ByteList(buffer);
            DnsName = bl.GetString(NAME_SIZE, null);
            Reserved = bl.GetBuffer(RESERVED_SIZE);
        }
    }

    public class DeviceBlockDnsBase : DeviceBlockBase
    {
        private const int RESERVED_SIZE = 15;
        private const int DNS_COUNT = 10;
        
        /// <summary>
        /// These are named slot indexes into Dns. Slots 6 to 9 have no name here but are still
        /// written and read.
        /// </summary>
        public const int DNS_BASE_INDEX_MI1 = 0;
        public const int DNS_BASE_INDEX_MI2 = 1;
        public const int DNS_BASE_INDEX_ETH1 = 2;
        public const int DNS_BASE_INDEX_ETH2 = 3;
        public const int DNS_BASE_INDEX_WIFI1 = 4;
        public const int DNS_BASE_INDEX_WIFI2 = 5;

        private byte[] _reserved;
        public byte[] Reserved
        {
            get { return _reserved; }
            set { _reserved = value; }
        }

        private MirevelDnsPoint[] _dns;
        public MirevelDnsPoint[] Dns
        {
            get { return _dns; }
            set { _dns = value; }
        }

        public DeviceBlockDnsBase(DeviceBlockBaseTyp typ)
            : base(typ)
        {
            Dns = new MirevelDnsPoint[DNS_COUNT];
            for (int i = 0; i < DNS_COUNT; i++)
                Dns[i] = new MirevelDnsPoint();
            Reserved = new byte[RESERVED_SIZE];
        }

        protected override void OnFactory()
        {
            Reserved = new byte[RESERVED_SIZE];
            for (int i = 0; i < DNS_COUNT; i++)
                Dns[i].Factory();
        }

        protected override byte[] OnRead()
        {
            var bl = new ByteList();

            bl.AddByte8(Version);
            bl.AddBufferLimited(Reserved, RESERVED_SIZE);
            for (int i = 0; i < DNS_COUNT; i++)
                bl.AddBufferLimited(Dns[i].Buffer, MirevelDnsPoint.TOTAL_SIZE);

            return bl.Buffer;
        }

        /// <summary>
        /// Reads the fields in the order OnRead writes them. In this layout slot i starts at byte
        /// 16 + 80 * i, so slot 2 starts at byte 176.
        /// </summary>
        protected override bool OnWrite(byte[] buffer)
        {
            var bl = new ByteList(buffer);

            Version = bl.GetByte8();
            Reserved = bl.GetBuffer(RESERVED_SIZE);
            for (int i = 0; i < DNS_COUNT; i++)
                Dns[i].Buffer = bl.GetBuffer(MirevelDnsPoint.TOTAL_SIZE);

            return true;
        }
        
        /// <summary>
        /// Sets IsSupportedByFirmware from TypDevice. Some types need a minimum firmware version, a
        /// fixed group is always supported, and any type not named falls through to unsupported.
        /// For the version-gated types, an unreported 0.0.0 version counts as supported. For
        /// example, a device of the type gated at 1.1.9 that reports 1.1.8 makes IsVerBelow return
        /// true and marks the block unsupported, while 1.1.9 or later keeps it supported.
        /// </summary>
        protected override void OnSetVerDevice()
        {
            if (TypDevice == MirevelDeviceTyp.STEMAX_MX810)
            {
                if (IsVerKnown() && IsVerBelow(1, 5, 3))
                {
                    IsSupportedByFirmware = false;
                }
                else
                {
                    IsSupportedByFirmware = true;
                }
                return;
            }

            if (TypDevice == MirevelDeviceTyp.STEMAX_TX440)
            {
                IsSupportedByFirmware = true;
                return;
            }

            if (TypDevice == MirevelDeviceTyp.STEMAX_ESP)
            {
                IsSupportedByFirmware = true;
                return;
            }

            if (TypDevice == MirevelDeviceTyp.STEMAX_MX820)
            {
                if (IsVerKnown() && IsVerBelow(1, 1, 9))
                {
                    IsSupportedByFirmware = false;
                }
                else
                {
                    IsSupportedByFirmware = true;
                }
                return;
            }

            if (TypDevice == MirevelDeviceTyp.STEMAX_MX830)
            {
                if (IsVerKnown() && IsVerBelow(0, 0, 3))
                {
                    IsSupportedByFirmware = false;
                }
                else
                {
                    IsSupportedByFirmware = true;
                }
                return;
            }

            if (TypDevice == MirevelDeviceTyp.STEMAX_SX410)
            {
                if (IsVerKnown() && IsVerBelow(1, 8, 1))
                {
                    IsSupportedByFirmware = false;
                }
                else
                {
                    IsSupportedByFirmware = true;
                }
                return;
            }

            if (TypDevice == MirevelDeviceTyp.STEMAX_SX810)
            {
                if (IsVerKnown() && IsVerBelow(1, 5, 1))
                {
                    IsSupportedByFirmware = false;
                }
                else
                {
                    IsSupportedByFirmware = true;
                }
                return;
            }

            if (TypDevice == MirevelDeviceTyp.STEMAX_SX812)
            {
                IsSupportedByFirmware = true;
                return;
            }

            if (TypDevice == MirevelDeviceTyp.STEMAX_SX820)
            {
                if (IsVerKnown() && IsVerBelow(1, 4, 1))
                {
                    IsSupportedByFirmware = false;
                }
                else
                {
                    IsSupportedByFirmware = true;
                }
                return;
            }

            if (TypDevice == MirevelDeviceTyp.Mirag_S4)
            {
                if (IsVerKnown() && IsVerBelow(1, 0, 1))
                {
                    IsSupportedByFirmware = false;
                }
                else
                {
                    IsSupportedByFirmware = true;
                }
                return;
            }
            
            if (
                TypDevice == MirevelDeviceTyp.LiviSmartHub ||
                TypDevice == MirevelDeviceTyp.STEMAX_RX410 ||
                TypDevice == MirevelDeviceTyp.Mirag_M8_04 ||
                TypDevice == MirevelDeviceTyp.STEMAX_MX840 ||
                TypDevice == MirevelDeviceTyp.Mirag_DT_03
            )
            {
                IsSupportedByFirmware = true;
                return;
            }

            // Every device type not matched above ends here, including any newly added enum value,
            // which must be listed above to get the DNS block.
            IsSupportedByFirmware = false;
        }


    }
}
