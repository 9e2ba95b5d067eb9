/*
 * Converts the serial-number block between its fields and the byte image. Fields are written and
 * read in one fixed order, so OnRead and OnWrite stay mirror images. Both reserved areas are
 * stored as read and written back unchanged. OnFactory zeroes every field and recreates the
 * reserved arrays.
 */
using System;
using System.Xml.Serialization;
using SolteRex;

namespace SolteRex
{
    /// <summary>
    /// Серийный номер устройства: заводской и назначенный взамен него (0 - замены нет).
    /// Layout: version byte, 3 reserved bytes, native serial (32 bits), device serial (32 bits),
    /// 4 reserved bytes: 16 bytes.
    /// </summary>
    public class DeviceBlockSn : DeviceBlockBase
    {
        const int RESERVED_SIZE = 3;
        const int RESERVED_SIZE_1 = 4;

        private byte[] _reserved;
        public byte[] Reserved
        {
            get { return _reserved; }
            set { _reserved = value; }
        }

        private UInt32 _nativeDeviceSerial;
        public UInt32 NativeDeviceSerial
        {
            get { return _nativeDeviceSerial; }
            set { _nativeDeviceSerial = value; }
        }

        private UInt32 _deviceSerial;
        public UInt32 DeviceSerial
        {
            get { return _deviceSerial; }
            set { _deviceSerial = value; }
        }

        private byte[] _reserved_1;
        public byte[] Reserved_1
        {
            get { return _reserved_1; }
            set { _reserved_1 = value; }
        }

        public DeviceBlockSn()
            : base(DeviceBlockBaseTyp.Sn)
        {
            // The reserved arrays are allocated at their exact sizes, so OnRead has full-length
            // input even before the first factory reset or read.
            Reserved = new byte[RESERVED_SIZE];
            Reserved_1 = new byte[RESERVED_SIZE_1];
        }

        protected override void OnFactory()
        {
            Reserved = new byte[RESERVED_SIZE];
            // 0 in the native serial means the block has not been read from the device yet.
            NativeDeviceSerial = 0;
            // Zero here is the factory state, which under the block's description means no
            // replacement number is assigned. The layout totals 1 + 3 + 4 + 4 + 4 = 16 bytes.
            DeviceSerial = 0;
            Reserved_1 = new byte[RESERVED_SIZE_1];
        }

        protected override byte[] OnRead()
        {
            var bl = new ByteList();

            bl.AddByte8(Version);
            bl.AddBufferLimited(Reserved, RESERVED_SIZE);
            // The native serial precedes the assigned one. OnWrite reads them in this same order;
            // swapping either side would exchange the two numbers.
            bl.AddByte32(NativeDeviceSerial);
            bl.AddByte32(DeviceSerial);
            bl.AddBufferLimited(Reserved_1, RESERVED_SIZE_1);

            return bl.Buffer;
        }

        protected override bool OnWrite(byte[] buffer)
        {
            var bl = new ByteList(buffer);

            Version = bl.GetByte8();
            Reserved = bl.GetBuffer(RESERVED_SIZE);
            NativeDeviceSerial = bl.GetByte32();
            DeviceSerial = bl.GetByte32();
            Reserved_1 = bl.GetBuffer(RESERVED_SIZE_1);

            return true;
        }
    }
}
