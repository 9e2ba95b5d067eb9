/*
 * Converts the SMS channel settings (an on flag, a reserved area and two phone numbers) to and
 * from the block image. OnRead writes the version, the flag, the 14 reserved bytes, and then each
 * phone in a fixed-width field of DeviceBlockEndPoint.PHONE_SIZE. OnWrite reads them back in the
 * same order into the existing Phone array.
 */
using System;
using System.Xml.Serialization;
using SolteRex;

namespace SolteRex
{
    /// <summary>
    /// Канал SMS.
    /// Layout: version byte, flag (1 - channel on), 14 reserved bytes, two 16-byte phones:
    /// 48 bytes.
    /// </summary>
    public class DeviceBlockSms : DeviceBlockBase
    {
        const int RESERVED_SIZE = 14;
        const int PHONE_COUNT = 2;

        private byte _flag;
        public byte Flag
        {
            get { return _flag; }
            set { _flag = value; }
        }

        private byte[] _reserved;
        public byte[] Reserved
        {
            get { return _reserved; }
            set { _reserved = value; }
        }

        private string[] _phone;
        public string[] Phone
        {
            get { return _phone; }
            set { _phone = value; }
        }

        public DeviceBlockSms()
            : base(DeviceBlockBaseTyp.Sms)
        {
            Reserved = new byte[RESERVED_SIZE];
            // Phone slots are null until OnFactory or OnWrite fills them. OnWrite assigns into
            // this array in place, so it must keep PHONE_COUNT slots.
            Phone = new string[PHONE_COUNT];
        }

        protected override void OnFactory()
        {
            Flag = 0;
            Reserved = new byte[RESERVED_SIZE];
            for (int i = 0; i < PHONE_COUNT; i++)
                Phone[i] = "";
        }

        protected override byte[] OnRead()
        {
            var bl = new ByteList();

            bl.AddByte8(Version);
            bl.AddByte8(Flag);
            bl.AddBufferLimited(Reserved, RESERVED_SIZE);
            for (int i = 0; i < PHONE_COUNT; i++)
                bl.AddString(Phone[i], DeviceBlockEndPoint.PHONE_SIZE);

            return bl.Buffer;
        }

        protected override bool OnWrite(byte[] buffer)
        {
            var bl = new ByteList(buffer);

            Version = bl.GetByte8();
            Flag = bl.GetByte8();
            // Reserved bytes are stored as read, so a later OnRead sends back what the device gave
            // instead of zeros.
            Reserved = bl.GetBuffer(RESERVED_SIZE);
            for (int i = 0; i < PHONE_COUNT; i++)
                Phone[i] = bl.GetString(DeviceBlockEndPoint.PHONE_SIZE, null);

            return true;
        }
    }
}
