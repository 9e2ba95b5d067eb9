using System;
using System.Xml.Serialization;
using SolteRex;

namespace SolteRex
{
    /// <summary>
    /// Строки устройства: имена пользователей, тексты 5..31 и метка программы, записавшей
    /// конфигурацию.
    /// Layout: version byte, 15 reserved bytes, 8 user names, 27 texts and the configurator mark,
    /// each a 16-byte string: 592 bytes.
    /// </summary>
    public class DeviceBlockStrings : DeviceBlockBase
    {
        const int RESERVED_SIZE = 15;
        public const int STRING_SIZE = 16;
        public const int USER_COUNT = 8;
        public const int TEMP_COUNT = 27;
        // The mark this configurator leaves on every write; a device holding another mark was set
        // up by another kind of configurator.
        public const string CONFIGURATOR_TYPE = "SolteRex";

        private byte[] _reserved;
        public byte[] Reserved
        {
            get { return _reserved; }
            set { _reserved = value; }
        }

        private string[] _users;
        public string[] Users
        {
            get { return _users; }
            set { _users = value; }
        }

        private string[] _temps_5_31;
        public string[] Temps_5_31
        {
            get { return _temps_5_31; }
            set { _temps_5_31 = value; }
        }

        private string _configuratorType;
        public string ConfiguratorType
        {
            get { return _configuratorType; }
            set { _configuratorType = value; }
        }

        /// <summary>
        /// Balance-request prefixes are kept from firmware 1.5.1 on; an unknown version counts as
        /// new.
        /// </summary>
        [XmlIgnore]
        public bool IsBalancePrefixSupported { get; set; }

        public DeviceBlockStrings()
            : base(DeviceBlockBaseTyp.Strings)
        {
            Reserved = new byte[RESERVED_SIZE];
            Users = new string[USER_COUNT];
            Temps_5_31 = new string[TEMP_COUNT];
            ConfiguratorType = "";
        }

        protected override void OnFactory()
        {
            Reserved = new byte[RESERVED_SIZE];
            for (int i = 0; i < USER_COUNT; i++)
                Users[i] = "";
            for (int i = 0; i < TEMP_COUNT; i++)
                Temps_5_31[i] = "";
            ConfiguratorType = "";
        }

        protected override void OnSetVerDevice()
        {
            IsBalancePrefixSupported = !(IsVerKnown() && IsVerBelow(1, 5, 1));
        }

        public bool ConfiguratorTypeIsOk()
        {
            // A device never written by a configurator holds an empty mark.
            return ConfiguratorType == "" || ConfiguratorType == CONFIGURATOR_TYPE;
        }

        protected override byte[] OnRead()
        {
            var bl = new ByteList();

            bl.AddByte8(Version);
            bl.AddBufferLimited(Reserved, RESERVED_SIZE);
            for (int i = 0; i < USER_COUNT; i++)
                bl.AddString(Users[i], STRING_SIZE);
            for (int i = 0; i < TEMP_COUNT; i++)
                bl.AddString(Temps_5_31[i], STRING_SIZE);
            bl.AddString(CONFIGURATOR_TYPE, STRING_SIZE);

            return bl.Buffer;
        }

        protected override bool OnWrite(byte[] buffer)
        {
            var bl = new ByteList(buffer);

            Version = bl.GetByte8();
            Reserved = bl.GetBuffer(RESERVED_SIZE);
            for (int i = 0; i < USER_COUNT; i++)
                Users[i] = bl.GetString(STRING_SIZE, null);
            for (int i = 0; i < TEMP_COUNT; i++)
                Temps_5_31[i] = bl.GetString(STRING_SIZE, null);
            ConfiguratorType = bl.GetString(STRING_SIZE, null);

            return true;
        }
    }
}
