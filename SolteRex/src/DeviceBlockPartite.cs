using System;
using System.Xml.Serialization;

namespace SolteRex
{
    //***********************************************************************************
    /// <summary>
    /// Разделы: собственные разделы прибора, общая постановка/снятие и раздел каждого ключа,
    /// выхода и шлейфа (ключи 0..31, выходы 0..7, шлейфы 0..63; остальные в Partite2/Partite3).
    /// Layout: version byte, own partitions mask (32 bits), joint arming mask (16 bits), joint
    /// disarming mask (16 bits), all little-endian, then 16 partition records (4 bytes), 32 key
    /// records (9 bytes), 8 output records (4 bytes), 64 loop records (1 byte): 457 bytes.
    /// </summary>
    public class DeviceBlockPartite : DeviceBlockBase
    {
        public const int RAZDELS_COUNT = 16;
        public const int KEYS_COUNT = 32;
        public const int OUTPUTS_COUNT = 8;
        public const int SHLS_COUNT = 64;

        private uint _selfRazdelMask;
        private ushort _parentOnAll;
        private ushort _parentOffAll;
        private DeviceBlockPartiteRazdel[] _razdels;
        private DeviceBlockPartiteKey[] _keys;
        private DeviceBlockPartiteOutput[] _outputs;
        private DeviceBlockPartiteShl[] _shls;
        //-----------------------------------------------------------------------------------
        // Маска собственных разделов прибора: bit N - раздел N.
        public uint SelfRazdelMask
        {
            get { return _selfRazdelMask; }
            set { _selfRazdelMask = value; }
        }
        //-----------------------------------------------------------------------------------
        // Разделы, встающие на охрану вместе с начальным разделом: bit N - раздел N.
        public ushort ParentOnAll
        {
            get { return _parentOnAll; }
            set { _parentOnAll = value; }
        }
        //-----------------------------------------------------------------------------------
        // Разделы, снимаемые с охраны вместе с начальным разделом: bit N - раздел N.
        public ushort ParentOffAll
        {
            get { return _parentOffAll; }
            set { _parentOffAll = value; }
        }
        //-----------------------------------------------------------------------------------
        public DeviceBlockPartiteRazdel[] Razdels
        {
            get { return _razdels; }
            set { _razdels = value; }
        }
        //-----------------------------------------------------------------------------------
        public DeviceBlockPartiteKey[] Keys
        {
            get { return _keys; }
            set { _keys = value; }
        }
        //-----------------------------------------------------------------------------------
        public DeviceBlockPartiteOutput[] Outputs
        {
            get { return _outputs; }
            set { _outputs = value; }
        }
        //-----------------------------------------------------------------------------------
        public DeviceBlockPartiteShl[] Shls
        {
            get { return _shls; }
            set { _shls = value; }
        }
        //-----------------------------------------------------------------------------------
        // The joint masks travel in every version of the block, so they follow its firmware
        // support; no finer limit is known.
        [XmlIgnore]
        public bool IsJointOnOffSupported
        {
            get { return IsSupportedByFirmware; }
        }
        //-----------------------------------------------------------------------------------
        public DeviceBlockPartite()
            : base(DeviceBlockBaseTyp.Partite)
        {
            Razdels = new DeviceBlockPartiteRazdel[RAZDELS_COUNT];
            for (int i = 0; i < RAZDELS_COUNT; i++)
                Razdels[i] = new DeviceBlockPartiteRazdel();
            Keys = new DeviceBlockPartiteKey[KEYS_COUNT];
            for (int i = 0; i < KEYS_COUNT; i++)
                Keys[i] = new DeviceBlockPartiteKey();
            Outputs = new DeviceBlockPartiteOutput[OUTPUTS_COUNT];
            for (int i = 0; i < OUTPUTS_COUNT; i++)
                Outputs[i] = new DeviceBlockPartiteOutput();
            Shls = new DeviceBlockPartiteShl[SHLS_COUNT];
            for (int i = 0; i < SHLS_COUNT; i++)
                Shls[i] = new DeviceBlockPartiteShl();
        }
        //-----------------------------------------------------------------------------------
        /// <summary>
        /// The device's start partition: the lowest of its own partitions (0 when it has none).
        /// </summary>
        public int GetPartitionStart()
        {
            for (int i = 0; i < RAZDELS_COUNT; i++)
            {
                if ((SelfRazdelMask & (1u << i)) != 0)
                    return i;
            }
            return 0;
        }
        //-----------------------------------------------------------------------------------
        /// <summary>
        /// Moves a partition bit of an output mask: returns the mask with bit 'from' cleared and
        /// bit 'to' set when 'from' was set, otherwise the mask unchanged.
        /// </summary>
        public static uint MoveMaskBit(uint mask, int from, int to)
        {
            if ((mask & (1u << from)) == 0)
                return mask;

            return (mask & ~(1u << from)) | (1u << to);
        }
        //-----------------------------------------------------------------------------------
        /// <summary>
        /// The start partition is 0 or 1 (Mk1, ASPTK): whatever the other of the two held moves to
        /// the new start digit; partitions from 2 on are left as they are. The block is marked
        /// dirty only on a real change.
        /// </summary>
        public void ApplyPartitionStartDigit(int digit)
        {
            byte from = (byte)(digit == 0 ? 1 : 0);
            byte to = (byte)digit;

            for (int i = 0; i < KEYS_COUNT; i++)
            {
                if (Keys[i].Razdel == from)
                {
                    Keys[i].Razdel = to;
                    IsDirty = true;
                }
            }
            for (int i = 0; i < SHLS_COUNT; i++)
            {
                if (Shls[i].Razdel == from)
                {
                    Shls[i].Razdel = to;
                    IsDirty = true;
                }
            }
            for (int i = 0; i < OUTPUTS_COUNT; i++)
            {
                uint mask = MoveMaskBit(Outputs[i].MaskRazdel, from, to);
                if (mask != Outputs[i].MaskRazdel)
                {
                    Outputs[i].MaskRazdel = mask;
                    IsDirty = true;
                }
            }
        }
        //-----------------------------------------------------------------------------------
        protected override void OnFactory()
        {
            int start = MirevelDeviceModelConst.GetPartitionStartDefault(TypDevice);

            SelfRazdelMask = 1u << start;
            ParentOnAll = 0;
            ParentOffAll = 0;
            for (int i = 0; i < RAZDELS_COUNT; i++)
                Razdels[i].Factory();
            // The start partition is a normal partition of its own, with no parent.
            Razdels[start].SetRazdel(-1);
            // Keys, outputs and loops all start in the start partition.
            for (int i = 0; i < KEYS_COUNT; i++)
            {
                Keys[i].Factory();
                Keys[i].Razdel = (byte)start;
            }
            for (int i = 0; i < OUTPUTS_COUNT; i++)
                Outputs[i].MaskRazdel = 1u << start;
            for (int i = 0; i < SHLS_COUNT; i++)
                Shls[i].Razdel = (byte)start;
        }
        //-----------------------------------------------------------------------------------
        protected override byte[] OnRead()
        {
            ByteList bl = new ByteList();

            bl.AddByte8(Version);
            bl.AddByte32(SelfRazdelMask, Endianess.Little);
            bl.AddByte16(ParentOnAll, Endianess.Little);
            bl.AddByte16(ParentOffAll, Endianess.Little);
            for (int i = 0; i < RAZDELS_COUNT; i++)
                bl.AddBufferLimited(Razdels[i].Buffer, DeviceBlockPartiteRazdel.TOTAL_SIZE);
            for (int i = 0; i < KEYS_COUNT; i++)
                bl.AddBufferLimited(Keys[i].Buffer, DeviceBlockPartiteKey.TOTAL_SIZE);
            for (int i = 0; i < OUTPUTS_COUNT; i++)
                bl.AddBufferLimited(Outputs[i].Buffer, DeviceBlockPartiteOutput.TOTAL_SIZE);
            for (int i = 0; i < SHLS_COUNT; i++)
                bl.AddBufferLimited(Shls[i].Buffer, DeviceBlockPartiteShl.TOTAL_SIZE);

            return bl.Buffer;
        }
        //-----------------------------------------------------------------------------------
        protected override bool OnWrite(byte[] buffer)
        {
            ByteList bl = new ByteList(buffer);

            Version = bl.GetByte8();
            SelfRazdelMask = bl.GetByte32(Endianess.Little);
            ParentOnAll = bl.GetByte16(Endianess.Little);
            ParentOffAll = bl.GetByte16(Endianess.Little);
            for (int i = 0; i < RAZDELS_COUNT; i++)
                Razdels[i].Buffer = bl.GetBuffer(DeviceBlockPartiteRazdel.TOTAL_SIZE);
            for (int i = 0; i < KEYS_COUNT; i++)
                Keys[i].Buffer = bl.GetBuffer(DeviceBlockPartiteKey.TOTAL_SIZE);
            for (int i = 0; i < OUTPUTS_COUNT; i++)
                Outputs[i].Buffer = bl.GetBuffer(DeviceBlockPartiteOutput.TOTAL_SIZE);
            for (int i = 0; i < SHLS_COUNT; i++)
                Shls[i].Buffer = bl.GetBuffer(DeviceBlockPartiteShl.TOTAL_SIZE);

            return true;
        }
    }
}
