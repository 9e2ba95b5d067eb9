using System;
using System.Windows;
using System.Xml.Serialization;

namespace SolteRex
{
    //***********************************************************************************
    /// <summary>
    /// Исполнительные выходы прибора с реакцией на события (the device's own outputs; the radio
    /// ones are DeviceBlockOutputs2Remote).
    /// Layout: version byte, 31 reserved bytes, then one 152-byte DeviceBlockOutput2 record per
    /// output of MirevelDeviceModelConst.GetOutputsCount(TypDevice): the block travels at that
    /// length, at most 32 + OUTPUTS_COUNT * 152 = 1248 bytes.
    /// </summary>
    public class DeviceBlockOutputs2 : DeviceBlockBase
    {
        private const int RESERVED_SIZE = 31;
        /// <summary>
        /// As many outputs of its own as a device can have (8, as DeviceBlockOutputs); a device
        /// sends and takes only its own count (MirevelDeviceModelConst.GetOutputsCount).
        /// </summary>
        public const int OUTPUTS_COUNT = 8;

        private byte[] _reserved;
        private DeviceBlockOutput2[] _outputs;
        //-----------------------------------------------------------------------------------
        public byte[] Reserved
        {
            get { return _reserved; }
            set { _reserved = value; }
        }
        //-----------------------------------------------------------------------------------
        public DeviceBlockOutput2[] Outputs
        {
            get { return _outputs; }
            set { _outputs = value; }
        }
        //-----------------------------------------------------------------------------------
        public DeviceBlockOutputs2()
            : base(DeviceBlockBaseTyp.Outputs2)
        {
            Reserved = new byte[RESERVED_SIZE];
            Outputs = new DeviceBlockOutput2[OUTPUTS_COUNT];
            for (int i = 0; i < OUTPUTS_COUNT; i++)
            {
                Outputs[i] = new DeviceBlockOutput2();
                Outputs[i].Index = i + 1;
            }
        }
        //-----------------------------------------------------------------------------------
        protected override void OnFactory()
        {
            Reserved = new byte[RESERVED_SIZE];
            for (int i = 0; i < OUTPUTS_COUNT; i++)
            {
                Outputs[i].Factory();
                Outputs[i].Name = "Выход " + (i + 1).ToString();
                Outputs[i].InvertVisible = Visibility.Visible;
            }
        }
        //-----------------------------------------------------------------------------------
        private int GetOutputsCountOnWire()
        {
            return Math.Min(OUTPUTS_COUNT, MirevelDeviceModelConst.GetOutputsCount(TypDevice));
        }
        //-----------------------------------------------------------------------------------
        protected override byte[] OnRead()
        {
            ByteList bl = new ByteList();

            bl.AddByte8(Version);
            bl.AddBufferLimited(Reserved, RESERVED_SIZE);
            int count = GetOutputsCountOnWire();
            for (int i = 0; i < count; i++)
                bl.AddBufferLimited(Outputs[i].Buffer, DeviceBlockOutput2.TOTAL_SIZE);

            return bl.Buffer;
        }
        //-----------------------------------------------------------------------------------
        protected override bool OnWrite(byte[] buffer)
        {
            // Shorter than the header is not this layout; nothing is taken.
            if (buffer.Length < 1 + RESERVED_SIZE)
                return false;

            ByteList bl = new ByteList(buffer);

            Version = bl.GetByte8();
            Reserved = bl.GetBuffer(RESERVED_SIZE);
            // Only the whole records present are taken, the rest keep their values.
            int count = Math.Min(OUTPUTS_COUNT, (buffer.Length - 1 - RESERVED_SIZE) / DeviceBlockOutput2.TOTAL_SIZE);
            for (int i = 0; i < count; i++)
                Outputs[i].Buffer = bl.GetBuffer(DeviceBlockOutput2.TOTAL_SIZE);

            return true;
        }
        //-----------------------------------------------------------------------------------
        /// <summary>
        /// Up to 1024 bytes the block goes in one piece, a longer one in 1024-byte parts (as
        /// DeviceBlockOutputs2Remote): 8 outputs give 1248 bytes, so 2 parts.
        /// </summary>
        public override int GetPartialParts()
        {
            int blockSize = 1 + RESERVED_SIZE + GetOutputsCountOnWire() * DeviceBlockOutput2.TOTAL_SIZE;
            if (blockSize <= 1024)
                return 1;

            return (blockSize + 1023) / 1024;
        }
        //-----------------------------------------------------------------------------------
        public override int GetPartialSize()
        {
            return GetPartialParts() == 1 ? 0 : 1024;
        }
    }
}
