/*
 * Describes the device's power supply setup: three source records (primary, secondary, internal)
 * and an inversion mask for the RIP control inputs, converted to and from an 8-byte block.
 * DeviceBlockPowerSource packs its three switches into one flags byte followed by the input type
 * byte. DeviceBlockPower embeds three such records after the version byte. OnFactory resets every
 * source through its own Factory and then turns off control of the internal one.
 * IsEventOnTypeSupported tells, by device type, whether the 220 V input choice applies.
 */
using System;
using System.Xml.Serialization;

namespace SolteRex
{
    //***********************************************************************************
    /// <summary>
    /// Контроль одного источника питания.
    /// Layout: flags byte (bit 0 Control, bit 1 Control1, bit 2 Src12Volt), input type byte of
    /// the 220 V control: 2 bytes.
    /// </summary>
    public class DeviceBlockPowerSource
    {
        /// <summary>
        /// Two bytes per source: the flags byte, then EventOnType.
        /// </summary>
        public const int TOTAL_SIZE = 2;

        private bool _control;
        private bool _control1;
        private bool _src12Volt;
        private byte _eventOnType;
        //-----------------------------------------------------------------------------------
        // Контроль источника включён.
        public bool Control
        {
            get { return _control; }
            set { _control = value; }
        }
        //-----------------------------------------------------------------------------------
        // Контроль второго входа источника.
        public bool Control1
        {
            get { return _control1; }
            set { _control1 = value; }
        }
        //-----------------------------------------------------------------------------------
        // Внутренний источник выдаёт 12 В.
        public bool Src12Volt
        {
            get { return _src12Volt; }
            set { _src12Volt = value; }
        }
        //-----------------------------------------------------------------------------------
        // Вход, по которому контролируется сеть 220 В (0x01, 0x04, 0x05).
        public byte EventOnType
        {
            get { return _eventOnType; }
            set { _eventOnType = value; }
        }
        //-----------------------------------------------------------------------------------
        [XmlIgnore]
        public byte[] Buffer
        {
            // Each get packs the current fields into a new array, and each set unpacks one, so
            // editing the returned bytes changes nothing here.
            get { return Read(); }
            set { Write(value); }
        }
        //-----------------------------------------------------------------------------------
        public DeviceBlockPowerSource()
        {
        }
        //-----------------------------------------------------------------------------------
        public void Factory()
        {
            Control = true;
            Control1 = false;
            Src12Volt = false;
            // A source fresh from Factory packs to flags 0x01 and EventOnType 0x01.
            EventOnType = 0x01;
        }
        //-----------------------------------------------------------------------------------
        private byte[] Read()
        {
            ByteList bl = new ByteList();

            // Flags start at zero, so unset switches and bits 3-7 always go out as 0; for example,
            // Control and Src12Volt on give 0b101 = 0x05.
            byte flags = 0;
            if (Control) flags |= 1 << 0;
            if (Control1) flags |= 1 << 1;
            if (Src12Volt) flags |= 1 << 2;

            bl.AddByte8(flags);
            bl.AddByte8(EventOnType);

            return bl.Buffer;
        }
        //-----------------------------------------------------------------------------------
        private void Write(byte[] buffer)
        {
            ByteList bl = new ByteList(buffer);

            // Both bytes are read in wire order before the flags are decoded. Bits other than 0-2
            // are dropped, so they are not kept for the next Read.
            byte flags = bl.GetByte8();
            EventOnType = bl.GetByte8();

            Control = (flags & (1 << 0)) != 0;
            Control1 = (flags & (1 << 1)) != 0;
            Src12Volt = (flags & (1 << 2)) != 0;
        }
    }

    //***********************************************************************************
    /// <summary>
    /// Питание прибора: основной (сеть), резервный (аккумулятор) и внутренний источники.
    /// Layout: version byte, three 2-byte source records (primary, secondary, internal), RIP
    /// control inversion mask: 8 bytes.
    /// </summary>
    public class DeviceBlockPower : DeviceBlockBase
    {
        private DeviceBlockPowerSource _primary;
        private DeviceBlockPowerSource _secondary;
        private DeviceBlockPowerSource _internal;
        private byte _ripControlInvert;
        //-----------------------------------------------------------------------------------
        public DeviceBlockPowerSource Primary
        {
            get { return _primary; }
            set { _primary = value; }
        }
        //-----------------------------------------------------------------------------------
        public DeviceBlockPowerSource Secondary
        {
            get { return _secondary; }
            set { _secondary = value; }
        }
        //-----------------------------------------------------------------------------------
        public DeviceBlockPowerSource Internal
        {
            get { return _internal; }
            set { _internal = value; }
        }
        //-----------------------------------------------------------------------------------
        // Инверсия входов контроля РИП: bit 0 - первый вход, bit 1 - второй.
        public byte RipControlInvert
        {
            get { return _ripControlInvert; }
            set { _ripControlInvert = value; }
        }
        //-----------------------------------------------------------------------------------
        /// <summary>
        /// Devices whose 220 V control can be taken from a choice of inputs (EventOnType).
        /// </summary>
        [XmlIgnore]
        public bool IsEventOnTypeSupported
        {
            get
            {
                // The answer depends only on the device type: 13 types allow the input choice, and
                // any other type returns false.
                return TypDevice == MirevelDeviceTyp.Ts15Plc ||
                       TypDevice == MirevelDeviceTyp.C5000 ||
                       TypDevice == MirevelDeviceTyp.AjaxDualCurve ||
                       TypDevice == MirevelDeviceTyp.TelekonSimple ||
                       TypDevice == MirevelDeviceTyp.TelekonSmart ||
                       TypDevice == MirevelDeviceTyp.AjaxSingle ||
                       TypDevice == MirevelDeviceTyp.PrometeyPro ||
                       TypDevice == MirevelDeviceTyp.PrometeyUsb ||
                       TypDevice == MirevelDeviceTyp.OhranaPUsb ||
                       TypDevice == MirevelDeviceTyp.RM_1 ||
                       TypDevice == MirevelDeviceTyp.SirenaPro ||
                       TypDevice == MirevelDeviceTyp.SirenaSmart ||
                       TypDevice == MirevelDeviceTyp.Vega;
            }
        }
        //-----------------------------------------------------------------------------------
        public DeviceBlockPower()
            : base(DeviceBlockBaseTyp.Power)
        {
            // Three separate source objects are created here, and OnWrite and OnFactory later
            // change them in place through their members.
            Primary = new DeviceBlockPowerSource();
            Secondary = new DeviceBlockPowerSource();
            Internal = new DeviceBlockPowerSource();
        }
        //-----------------------------------------------------------------------------------
        protected override void OnFactory()
        {
            // Both external sources are watched by default; the internal one gives 5 V.
            Primary.Factory();
            Secondary.Factory();
            Internal.Factory();
            // Has to follow Internal.Factory, which turns Control on; swapping the two lines would
            // leave the internal source watched.
            Internal.Control = false;
            // Zero means neither RIP control input is inverted.
            RipControlInvert = 0;
        }
        //-----------------------------------------------------------------------------------
        protected override byte[] OnRead()
        {
            ByteList bl = new ByteList();

            // The block holds the version, three 2-byte sources in primary, secondary, internal
            // order, then the inversion mask: 1 + 6 + 1 = 8 bytes. OnWrite reads them in the same
            // order.
            bl.AddByte8(Version);
            bl.AddBufferLimited(Primary.Buffer, DeviceBlockPowerSource.TOTAL_SIZE);
            bl.AddBufferLimited(Secondary.Buffer, DeviceBlockPowerSource.TOTAL_SIZE);
            bl.AddBufferLimited(Internal.Buffer, DeviceBlockPowerSource.TOTAL_SIZE);
            bl.AddByte8(RipControlInvert);

            return bl.Buffer;
        }
        //-----------------------------------------------------------------------------------
        protected override bool OnWrite(byte[] buffer)
        {
            ByteList bl = new ByteList(buffer);

            Version = bl.GetByte8();
            // Each source takes the next two bytes through its Buffer setter.
            Primary.Buffer = bl.GetBuffer(DeviceBlockPowerSource.TOTAL_SIZE);
            Secondary.Buffer = bl.GetBuffer(DeviceBlockPowerSource.TOTAL_SIZE);
            Internal.Buffer = bl.GetBuffer(DeviceBlockPowerSource.TOTAL_SIZE);
            RipControlInvert = bl.GetByte8();

            // Reports success without checking the version that was read.
            return true;
        }
    }
}
