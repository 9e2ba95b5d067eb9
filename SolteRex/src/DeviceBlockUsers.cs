/*
 * Converts the device's user table between objects and a 336-byte image. Each DeviceBlockUser
 * packs its phone, password, masks and flags into a 40-byte record through its Buffer property.
 * DeviceBlockUsers writes the version and 15 reserved bytes, appends the eight records in order,
 * and slices them back from the same offsets. OnSetVerDevice derives two XML-ignored flags from
 * the device firmware version; these tell callers which MaskFlags bits the device keeps.
 */
using System;
using System.Xml.Serialization;
using SolteRex;

namespace SolteRex
{
    /// <summary>
    /// Один пользователь: телефон, пароль, маски оповещения (голос, SMS), флаги, SMS для ПЦН, разделы.
    /// Layout: 16-byte phone, 8-byte password, voice mask (32 bits), flags (16 bits), SMS-for-PCN
    /// byte, 1 reserved byte, SMS mask (32 bits), partition mask (32 bits): 40 bytes. The masks
    /// hold one DeviceBlockUserFlags bit per event; partition n is bit n-1. Flags: bit 0 set - not an administrator, bit 1 - gets the
    /// operator's SMS, bit 2 - time in SMS.
    /// </summary>
    public class DeviceBlockUser
    {
        public const int PHONE_SIZE = 16;
        public const int PASS_SIZE = 8;
        /// <summary>
        /// The record is 16 + 8 + 4 + 2 + 1 + 1 + 4 + 4 = 40 bytes. Read must emit exactly this
        /// many, because DeviceBlockUsers slices its buffer by this value.
        /// </summary>
        public const int TOTAL_SIZE = 40;

        private string _phone;
        public string Phone
        {
            get { return _phone; }
            set { _phone = value; }
        }

        private string _pass;
        public string Pass
        {
            get { return _pass; }
            set { _pass = value; }
        }

        private UInt32 _maskVoice;
        public UInt32 MaskVoice
        {
            get { return _maskVoice; }
            set { _maskVoice = value; }
        }

        private UInt32 _maskSms;
        public UInt32 MaskSms
        {
            get { return _maskSms; }
            set { _maskSms = value; }
        }

        /// <summary>
        /// Partition n maps to bit n-1; for example, partitions 1 and 3 give binary 101 = 5.
        /// </summary>
        private UInt32 _maskRazdel;
        public UInt32 MaskRazdel
        {
            get { return _maskRazdel; }
            set { _maskRazdel = value; }
        }

        private UInt16 _maskFlags;
        public UInt16 MaskFlags
        {
            get { return _maskFlags; }
            set { _maskFlags = value; }
        }

        private byte _smsForPcn;
        public byte SmsForPcn
        {
            get { return _smsForPcn; }
            set { _smsForPcn = value; }
        }

        [XmlIgnore]
        public byte[] Buffer
        {
            get { return this.Read(); }
            set { this.Write(value); }
        }

        public DeviceBlockUser()
        {
            // The constructor resets immediately, so the strings are empty rather than null before
            // any buffer is written.
            Factory();
        }

        public void Factory()
        {
            Phone = "";
            Pass = "";
            MaskVoice = 0;
            // Zero flags leaves bit 0 clear, so a factory-reset user counts as an administrator.
            MaskFlags = 0;
            SmsForPcn = 0;
            MaskSms = 0;
            MaskRazdel = 0;
        }

        private byte[] Read()
        {
            var bl = new ByteList();
            bl.AddString(Phone, PHONE_SIZE);
            bl.AddString(Pass, PASS_SIZE);
            bl.AddByte32(MaskVoice);
            bl.AddByte16(MaskFlags);
            bl.AddByte8(SmsForPcn);
            // The spare byte is always written as 0 and skipped on read, so whatever the device
            // held there is not kept.
            bl.AddByte8(0);
            bl.AddByte32(MaskSms);
            bl.AddByte32(MaskRazdel);
            return bl.Buffer;
        }

        private void Write(byte[] buffer)
        {
            var bl = new ByteList(buffer);
            // Fields are read with the same fixed widths and in the same order that Read writes
            // them.
            Phone = bl.GetString(PHONE_SIZE, null);
            Pass = bl.GetString(PASS_SIZE, null);
            MaskVoice = bl.GetByte32();
            MaskFlags = bl.GetByte16();
            SmsForPcn = bl.GetByte8();
            bl.GetByte8();
            MaskSms = bl.GetByte32();
            MaskRazdel = bl.GetByte32();
        }
    }

    /// <summary>
    /// Пользователи устройства.
    /// Layout: version byte, 15 reserved bytes, then eight 40-byte users: 336 bytes.
    /// </summary>
    public class DeviceBlockUsers : DeviceBlockBase
    {
        const int RESERVED_SIZE = 15;
        public const int USER_COUNT = 8;

        private byte[] _reserved;
        public byte[] Reserved
        {
            get { return _reserved; }
            set { _reserved = value; }
        }

        private DeviceBlockUser[] _users;
        public DeviceBlockUser[] Users
        {
            get { return _users; }
            set { _users = value; }
        }

        /// <summary>
        /// Flag bits 0 and 1 are kept from firmware 1.1.1 on, bit 2 from 1.2.1 on; an unknown
        /// version counts as new.
        /// </summary>
        [XmlIgnore]
        public bool IsFlags01Supported { get; set; }

        /// <summary>
        /// Set together with IsFlags01Supported in OnSetVerDevice. Both depend on the connected
        /// device rather than the saved configuration, which is why XML ignores them.
        /// </summary>
        [XmlIgnore]
        public bool IsFlagsTimeInSMSSupported { get; set; }

        public DeviceBlockUsers()
            : base(DeviceBlockBaseTyp.Users)
        {
            // Users are created once here and reused by OnFactory and OnWrite. The array must keep
            // USER_COUNT filled slots.
            Reserved = new byte[RESERVED_SIZE];
            Users = new DeviceBlockUser[USER_COUNT];
            for (int i = 0; i < USER_COUNT; i++)
                Users[i] = new DeviceBlockUser();
        }

        protected override void OnFactory()
        {
            Reserved = new byte[RESERVED_SIZE];
            for (int i = 0; i < USER_COUNT; i++)
                Users[i].Factory();
        }

        protected override void OnSetVerDevice()
        {
            // For example, known firmware 1.1.0 is below 1.1.1, so both flags are false. Version
            // 1.1.5 supports bits 0 and 1 but not time-in-SMS, since it is below 1.2.1. An unknown
            // version leaves both flags true.
            IsFlags01Supported = !(IsVerKnown() && IsVerBelow(1, 1, 1));
            IsFlagsTimeInSMSSupported = !(IsVerKnown() && IsVerBelow(1, 2, 1));
        }

        protected override byte[] OnRead()
        {
            var bl = new ByteList();

            bl.AddByte8(Version);
            bl.AddBufferLimited(Reserved, RESERVED_SIZE);
            for (int i = 0; i < USER_COUNT; i++)
                bl.AddBuffer(Users[i].Buffer);

            return bl.Buffer;
        }

        protected override bool OnWrite(byte[] buffer)
        {
            var bl = new ByteList(buffer);

            Version = bl.GetByte8();
            Reserved = bl.GetBuffer(RESERVED_SIZE);
            for (int i = 0; i < USER_COUNT; i++)
                Users[i].Buffer = bl.GetBuffer(DeviceBlockUser.TOTAL_SIZE);

            return true;
        }
    }
}
