/*
 * Converts the Wi-Fi settings block between its properties and a 128-byte image: 1 version byte,
 * two 32-byte string slots for SSID and password, and 63 reserved bytes (1 + 32 + 32 + 63). The
 * constructor and OnFactory both set empty strings and a zeroed reserve, so OnRead has values to
 * write even before any image has been parsed.
 */
using System;

namespace SolteRex
{
    /// <summary>
    /// Параметры Wi-Fi. Layout: version, имя сети SSID (32 байта), пароль (32 байта), резерв до 128
    /// байт. Строки до 31 символа, как в полях ввода.
    /// </summary>
    public class DeviceBlockWifi : DeviceBlockBase
    {
        private const int STRING_SIZE = 32;
        /// <summary>
        /// 63 fills the block to 128 bytes after the version byte and the two 32-byte strings.
        /// </summary>
        private const int RESERVED_SIZE = 63;

        private string _wifiSsid;
        private string _wifiPass;
        private byte[] _reserved;

        public string WifiSsid
        {
            get { return _wifiSsid; }
            set { _wifiSsid = value; }
        }

        public string WifiPass
        {
            get { return _wifiPass; }
            set { _wifiPass = value; }
        }

        public byte[] Reserved
        {
            get { return _reserved; }
            set { _reserved = value; }
        }

        public DeviceBlockWifi()
            : base(DeviceBlockBaseTyp.Wifi)
        {
            WifiSsid = "";
            WifiPass = "";
            Reserved = new byte[RESERVED_SIZE];
        }

        protected override void OnFactory()
        {
            WifiSsid = "";
            WifiPass = "";
            Reserved = new byte[RESERVED_SIZE];
        }

        protected override byte[] OnRead()
        {
            var bl = new ByteList();

            bl.AddByte8(Version);
            bl.AddString(WifiSsid, STRING_SIZE);
            bl.AddString(WifiPass, STRING_SIZE);
            bl.AddBufferLimited(Reserved, RESERVED_SIZE);

            return bl.Buffer;
        }

        protected override bool OnWrite(byte[] buffer)
        {
            var bl = new ByteList(buffer);

            // Fields are read in OnRead's order; Reserved is replaced by the bytes taken from the
            // buffer, so whatever the device keeps there is written back by the next OnRead.
            Version = bl.GetByte8();
            WifiSsid = bl.GetString(STRING_SIZE, null);
            WifiPass = bl.GetString(STRING_SIZE, null);
            Reserved = bl.GetBuffer(RESERVED_SIZE);

            return true;
        }
    }
}
