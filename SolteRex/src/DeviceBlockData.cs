/*
 * Holds a data-channel settings block (a flag, a protocol code, two outgoing endpoints and one
 * incoming endpoint of phone strings, plus reserved padding) and converts it to and from bytes.
 * OnRead writes the fields into a ByteList in a fixed order, and OnWrite reads them back in that
 * same order, so the two must change together. The base class calls OnRead from ToBuffer, which
 * pads to the table size, and calls OnWrite from FromBuffer only when the buffer length equals
 * that size. Factory restores the version and then calls OnFactory to reset every field.
 */
using System;
using System.Xml.Serialization;
using SolteRex;

namespace SolteRex
{
    /// <summary>
    /// Layout: version, flag, protocol byte, 13 reserved bytes, two 32-byte outgoing endpoints, one
    /// 32-byte incoming endpoint, then 16 reserved bytes: 144 bytes.
    /// </summary>
    public class DeviceBlockData : DeviceBlockBase
    {
        const int RESERVED_SIZE = 13;
        const int RESERVED_SIZE_1 = 16;
        const int ENDPOINT_COUNT = 2;

        private byte _flag;
        public byte Flag
        {
            get { return _flag; }
            set { _flag = value; }
        }

        private MirevelProto _proto;
        public MirevelProto Proto
        {
            get { return _proto; }
            set { _proto = value; }
        }

        private byte[] _reserved;
        public byte[] Reserved
        {
            get { return _reserved; }
            set { _reserved = value; }
        }

        private DeviceBlockEndPoint[] _points;
        public DeviceBlockEndPoint[] Points
        {
            get { return _points; }
            set { _points = value; }
        }

        private DeviceBlockEndPoint _pointIncom;
        public DeviceBlockEndPoint PointIncom
        {
            get { return _pointIncom; }
            set { _pointIncom = value; }
        }

        private byte[] _reserved_1;
        public byte[] Reserved_1
        {
            get { return _reserved_1; }
            set { _reserved_1 = value; }
        }

        /// <summary>
        /// Creates every array and endpoint up front so OnRead and OnWrite never meet a null
        /// member; the field values stay empty until Factory or FromBuffer fills them.
        /// </summary>
        public DeviceBlockData()
            : base(DeviceBlockBaseTyp.Data)
        {
            Reserved = new byte[RESERVED_SIZE];
            Points = new DeviceBlockEndPoint[ENDPOINT_COUNT];
            for (int i = 0; i < ENDPOINT_COUNT; i++)
                Points[i] = new DeviceBlockEndPoint();
            PointIncom = new DeviceBlockEndPoint();
            Reserved_1 = new byte[RESERVED_SIZE_1];
        }

        protected override void OnFactory()
        {
            // A fresh zeroed array replaces any reserved bytes read earlier from the device.
            Reserved = new byte[RESERVED_SIZE];

            Flag = 0;
            // These Mirag models default to no protocol; every other device type defaults to V110.
            // Factory relies on TypDevice being set beforehand.
            if (
                TypDevice == MirevelDeviceTyp.Mirag_A4_02 ||
                TypDevice == MirevelDeviceTyp.Mirag_A4_03 ||
                TypDevice == MirevelDeviceTyp.Mirag_A8_01 ||
                TypDevice == MirevelDeviceTyp.Mirag_A8_03 ||
                TypDevice == MirevelDeviceTyp.Mirag_A8_04 ||
                TypDevice == MirevelDeviceTyp.Mirag_A4_04 ||
                TypDevice == MirevelDeviceTyp.Mirag_A8_04
            )
            {
                Proto = MirevelProto.None;
            }
            else
            {
                Proto = MirevelProto.V110;
            }

            for (int i = 0; i < ENDPOINT_COUNT; i++)
                Points[i].Factory();
            PointIncom.Factory();
            Reserved_1 = new byte[RESERVED_SIZE_1];
        }

        protected override byte[] OnRead()
        {
            var bl = new ByteList();
            
            bl.AddByte8(Version);
            bl.AddByte8(Flag);
            // The cast keeps only the low byte of the enum value.
            bl.AddByte8((byte)Proto);
            // AddBufferLimited keeps the reserved areas at their fixed width so later fields stay
            // at fixed offsets.
            bl.AddBufferLimited(Reserved, RESERVED_SIZE);
            // Each endpoint adds TOTAL_SIZE bytes after the 16 header bytes, so the outgoing
            // endpoints start at offsets 16 and 48 and the incoming one starts at 80.
            for (int i = 0; i < ENDPOINT_COUNT; i++)
                bl.AddBuffer(Points[i].Buffer);
            bl.AddBuffer(PointIncom.Buffer);
            bl.AddBufferLimited(Reserved_1, RESERVED_SIZE_1);
            
            return bl.Buffer;
        }

        protected override bool OnWrite(byte[] buffer)
        {
            var bl = new ByteList(buffer);
            
            Version = bl.GetByte8();
            Flag = bl.GetByte8();
            // The raw byte is cast straight to MirevelProto, so a value with no named member
            // passes through unchanged.
            Proto = (MirevelProto)bl.GetByte8();
            Reserved = bl.GetBuffer(RESERVED_SIZE);
            for (int i = 0; i < ENDPOINT_COUNT; i++)
                Points[i].Buffer = bl.GetBuffer(DeviceBlockEndPoint.TOTAL_SIZE);
            PointIncom.Buffer = bl.GetBuffer(DeviceBlockEndPoint.TOTAL_SIZE);
            Reserved_1 = bl.GetBuffer(RESERVED_SIZE_1);

            // The method always reports success.
            return true;
        }
    }
}
