/*
 * Holds the device link password block: a version byte, reserved bytes carried through as read,
 * and a fixed-size password string. OnRead packs them and OnWrite parses them in the same order.
 * The protected constructor lets a derived block reuse this layout under another block type.
 */
using System;
using System.Xml.Serialization;
using SolteRex;

namespace SolteRex
{
    /// <summary>
    /// Пароль связи с устройством.
    /// Layout: version byte, 15 reserved bytes, 16-byte password string: 32 bytes.
    /// </summary>
    public class DeviceBlockPass : DeviceBlockBase
    {
        const int RESERVED_SIZE = 15;
        public const int PASS_SIZE = 16;

        private byte[] _reserved;
        public byte[] Reserved
        {
            get { return _reserved; }
            set { _reserved = value; }
        }

        private string _pass;
        public string Pass
        {
            get { return _pass; }
            set { _pass = value; }
        }

        public DeviceBlockPass()
            : this(DeviceBlockBaseTyp.Pass)
        {
        }

        /// <summary>
        /// Used by derived blocks such as DeviceBlockPassMars to set their own block type while
        /// keeping this layout.
        /// </summary>
        protected DeviceBlockPass(DeviceBlockBaseTyp typ)
            : base(typ)
        {
            Reserved = new byte[RESERVED_SIZE];
            Pass = "";
        }

        protected override void OnFactory()
        {
            // Reserved goes back to 15 zero bytes.
            Reserved = new byte[RESERVED_SIZE];
            // An empty password means the link is open.
            Pass = "";
        }

        protected override byte[] OnRead()
        {
            var bl = new ByteList();

            bl.AddByte8(Version);
            bl.AddBufferLimited(Reserved, RESERVED_SIZE);
            bl.AddString(Pass, PASS_SIZE);

            return bl.Buffer;
        }

        protected override bool OnWrite(byte[] buffer)
        {
            var bl = new ByteList(buffer);

            Version = bl.GetByte8();
            // Reserved bytes are kept as read, so the next OnRead sends them back unchanged.
            Reserved = bl.GetBuffer(RESERVED_SIZE);
            Pass = bl.GetString(PASS_SIZE, null);

            return true;
        }
    }
}
