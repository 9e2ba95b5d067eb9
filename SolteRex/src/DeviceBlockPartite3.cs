/*
 * Holds the third part of the partition setup: extra partition masks of keys, the partitions of
 * outputs from the 8th and of loops 64..510, and one time schedule per partition, packed to and
 * from a single byte block. DeviceBlockPartiteShed is a plain record with a 7-byte Buffer, and
 * DeviceBlockPartite3 embeds 16 of them. OnRead writes the version and then every array in a fixed
 * order, and OnWrite has to read them back in exactly that order. OnFactory fills defaults from
 * the device's start partition. ApplyPartitionStartDigit moves loops, outputs and key masks
 * between partitions 0 and 1, setting IsDirty only when something actually changes.
 */
using System;
using System.Xml.Serialization;

namespace SolteRex
{
    //***********************************************************************************
    /// <summary>
    /// Расписание постановки/снятия раздела.
    /// Layout: misc (16 bits, little-endian; bits 0-1: 0 - no limit, 1 - only disarm, 2 - only
    /// arm, 3 - prohibited within the hours), start hour, start minute, end hour, end minute
    /// (255 - not set), week days mask (bit N - day N): 7 bytes.
    /// </summary>
    public class DeviceBlockPartiteShed
    {
        /// <summary>
        /// Size of one schedule record in the block: 2 bytes of Misc plus five single bytes,
        /// matching what Read emits and the slot DeviceBlockPartite3 gives each partition.
        /// </summary>
        public const int TOTAL_SIZE = 7;

        /// <summary>
        /// Bits 0-1 select the mode from the layout note; it travels as two little-endian bytes.
        /// </summary>
        private ushort _misc;
        /// <summary>
        /// Start of the time window; 255 in the hour or minute means the time is not set, as
        /// Factory leaves it.
        /// </summary>
        private byte _hhSince;
        private byte _mmSince;
        /// <summary>
        /// End of the time window, with the same 255 rule as the start.
        /// </summary>
        private byte _hhTo;
        private byte _mmTo;
        /// <summary>
        /// One bit per day of the week; Read and Write carry it as a single byte.
        /// </summary>
        private byte _weekDayMask;
        //-----------------------------------------------------------------------------------
        public ushort Misc
        {
            get { return _misc; }
            set { _misc = value; }
        }
        //-----------------------------------------------------------------------------------
        public byte HHSince
        {
            get { return _hhSince; }
            set { _hhSince = value; }
        }
        //-----------------------------------------------------------------------------------
        public byte MMSince
        {
            get { return _mmSince; }
            set { _mmSince = value; }
        }
        //-----------------------------------------------------------------------------------
        public byte HHTo
        {
            get { return _hhTo; }
            set { _hhTo = value; }
        }
        //-----------------------------------------------------------------------------------
        public byte MMTo
        {
            get { return _mmTo; }
            set { _mmTo = value; }
        }
        //-----------------------------------------------------------------------------------
        public byte WeekDayMask
        {
            get { return _weekDayMask; }
            set { _weekDayMask = value; }
        }
        //-----------------------------------------------------------------------------------
        [XmlIgnore]
        public byte[] Buffer
        {
            // Each get builds a new 7-byte array from the current fields, and each set parses one
            // into them, so edits to a returned array never reach the record. XmlIgnore keeps it
            // out of XML, where the separate properties carry the same data.
            get { return Read(); }
            set { Write(value); }
        }
        //-----------------------------------------------------------------------------------
        public DeviceBlockPartiteShed()
        {
        }
        //-----------------------------------------------------------------------------------
        public void Factory()
        {
            // No schedule: no limit, times not set, every day of the week (bits 1-7).
            Misc = 0;
            HHSince = 255;
            MMSince = 255;
            HHTo = 255;
            MMTo = 255;
            WeekDayMask = 0xFE;
        }
        //-----------------------------------------------------------------------------------
        private byte[] Read()
        {
            ByteList bl = new ByteList();

            // Misc goes first as two bytes, low byte first: Misc 0x0102 is written as 0x02, 0x01,
            // and Write reads it back the same way.
            bl.AddByte16(Misc, Endianess.Little);
            bl.AddByte8(HHSince);
            bl.AddByte8(MMSince);
            bl.AddByte8(HHTo);
            bl.AddByte8(MMTo);
            // The field order here is the wire order and has to match Write step for step.
            bl.AddByte8(WeekDayMask);

            return bl.Buffer;
        }
        //-----------------------------------------------------------------------------------
        private void Write(byte[] buffer)
        {
            ByteList bl = new ByteList(buffer);

            // Reads back in the order Read writes, taking TOTAL_SIZE bytes from the start of the
            // buffer.
            Misc = bl.GetByte16(Endianess.Little);
            HHSince = bl.GetByte8();
            MMSince = bl.GetByte8();
            HHTo = bl.GetByte8();
            MMTo = bl.GetByte8();
            WeekDayMask = bl.GetByte8();
        }
    }

    //***********************************************************************************
    /// <summary>
    /// Разделы, продолжение: маски разделов ключей (постановка/снятие нескольких разделов одним
    /// ключом), разделы выходов от 8-го, шлейфов 64..510 и расписания разделов.
    /// Layout: version byte, 100 key masks (16 bits, little-endian), OUTPUTS_COUNT output records
    /// (4 bytes), 191 loop records for loops 64..254 and 256 for loops 255..510 (1 byte), 16
    /// schedules (7 bytes): 1016 bytes.
    /// </summary>
    public class DeviceBlockPartite3 : DeviceBlockBase
    {
        /// <summary>
        /// One 16-bit mask per key, so 100 keys take 200 bytes of the block.
        /// </summary>
        public const int KEYS_COUNT = 100;
        /// <summary>
        /// Outputs from the 8th on: the remote outputs of the device with the most of them (64)
        /// follow at most 8 outputs of its own, so 64 records cover every device.
        /// </summary>
        public const int OUTPUTS_COUNT = 64;
        /// <summary>
        /// Loops 64..254, 191 of them, one byte each.
        /// </summary>
        public const int SHLS_COUNT = 191;
        /// <summary>
        /// Loops 255..510, 256 of them, kept in the separate array ShlsEx.
        /// </summary>
        public const int SHLS_EX_COUNT = 256;
        /// <summary>
        /// One schedule per partition; 16 partitions also match the 16 bits of each key mask.
        /// </summary>
        public const int RAZDELS_COUNT = 16;

        private ushort[] _maskRazKeys;
        private DeviceBlockPartiteOutput[] _outputs;
        private DeviceBlockPartiteShl[] _shls;
        private DeviceBlockPartiteShl[] _shlsEx;
        private DeviceBlockPartiteShed[] _shedPartite;
        //-----------------------------------------------------------------------------------
        // Маска дополнительных разделов ключа: bit N - раздел N.
        public ushort[] MaskRazKeys
        {
            get { return _maskRazKeys; }
            set { _maskRazKeys = value; }
        }
        //-----------------------------------------------------------------------------------
        // Выходы с 8-го (индекс 0 - выход 8).
        public DeviceBlockPartiteOutput[] Outputs
        {
            get { return _outputs; }
            set { _outputs = value; }
        }
        //-----------------------------------------------------------------------------------
        // Шлейфы 64..254 (индекс 0 - шлейф 64).
        public DeviceBlockPartiteShl[] Shls
        {
            get { return _shls; }
            set { _shls = value; }
        }
        //-----------------------------------------------------------------------------------
        // Шлейфы 255..510 (индекс 0 - шлейф 255).
        public DeviceBlockPartiteShl[] ShlsEx
        {
            get { return _shlsEx; }
            set { _shlsEx = value; }
        }
        //-----------------------------------------------------------------------------------
        public DeviceBlockPartiteShed[] ShedPartite
        {
            get { return _shedPartite; }
            set { _shedPartite = value; }
        }
        //-----------------------------------------------------------------------------------
        // The schedules travel in every version of the block, so they follow its firmware
        // support; no finer limit is known.
        [XmlIgnore]
        public bool IsShedPartiteSupported
        {
            get { return IsSupportedByFirmware; }
        }
        //-----------------------------------------------------------------------------------
        public DeviceBlockPartite3()
            : base(DeviceBlockBaseTyp.Partite3)
        {
            // The constructor only allocates arrays and records; OnFactory or OnWrite gives them
            // their real values.
            MaskRazKeys = new ushort[KEYS_COUNT];
            Outputs = new DeviceBlockPartiteOutput[OUTPUTS_COUNT];
            for (int i = 0; i < OUTPUTS_COUNT; i++)
                Outputs[i] = new DeviceBlockPartiteOutput();
            Shls = new DeviceBlockPartiteShl[SHLS_COUNT];
            for (int i = 0; i < SHLS_COUNT; i++)
                Shls[i] = new DeviceBlockPartiteShl();
            ShlsEx = new DeviceBlockPartiteShl[SHLS_EX_COUNT];
            for (int i = 0; i < SHLS_EX_COUNT; i++)
                ShlsEx[i] = new DeviceBlockPartiteShl();
            ShedPartite = new DeviceBlockPartiteShed[RAZDELS_COUNT];
            for (int i = 0; i < RAZDELS_COUNT; i++)
                ShedPartite[i] = new DeviceBlockPartiteShed();
        }
        //-----------------------------------------------------------------------------------
        /// <summary>
        /// Same rule as DeviceBlockPartite.ApplyPartitionStartDigit for the loops, the outputs
        /// and the extra partitions of the keys.
        /// </summary>
        public void ApplyPartitionStartDigit(int digit)
        {
            // from is the other one of partitions 0 and 1: digit 0 gives from 1, and digit 1 gives
            // from 0. It is an int here and compares with the byte Razdel as a number.
            int from = digit == 0 ? 1 : 0;

            // One loop runs over both loop arrays, 191 + 256 = 447 records.
            for (int i = 0; i < SHLS_COUNT + SHLS_EX_COUNT; i++)
            {
                // An index i below 191 picks Shls[i], and from 191 on it picks ShlsEx[i - 191], so
                // i = 191 is ShlsEx[0], loop 255.
                DeviceBlockPartiteShl shl = i < SHLS_COUNT ? Shls[i] : ShlsEx[i - SHLS_COUNT];
                if (shl.Razdel == from)
                {
                    shl.Razdel = (byte)digit;
                    IsDirty = true;
                }
            }
            for (int i = 0; i < OUTPUTS_COUNT; i++)
            {
                // Bit from moves to bit digit. With digit 0, mask 0b10 becomes 0b01, and mask 0b11
                // also becomes 0b01 because the target bit was already set. A mask without bit
                // from comes back unchanged and is not marked dirty.
                uint mask = DeviceBlockPartite.MoveMaskBit(Outputs[i].MaskRazdel, from, digit);
                if (mask != Outputs[i].MaskRazdel)
                {
                    Outputs[i].MaskRazdel = mask;
                    IsDirty = true;
                }
            }
            for (int i = 0; i < KEYS_COUNT; i++)
            {
                // MaskRazKeys is 16 bits wide while MoveMaskBit works on uint; the cast keeps the
                // low 16 bits, which hold every result while from and digit are 0 or 1.
                ushort mask = (ushort)DeviceBlockPartite.MoveMaskBit(MaskRazKeys[i], from, digit);
                if (mask != MaskRazKeys[i])
                {
                    MaskRazKeys[i] = mask;
                    IsDirty = true;
                }
            }
        }
        //-----------------------------------------------------------------------------------
        protected override void OnFactory()
        {
            // The start partition default is looked up by TypDevice, so the defaults below depend
            // on the device type.
            int start = MirevelDeviceModelConst.GetPartitionStartDefault(TypDevice);

            // No key has extra partitions; outputs and loops start in the start partition.
            for (int i = 0; i < KEYS_COUNT; i++)
                MaskRazKeys[i] = 0;
            // Each output gets only the start partition bit; for example, start 1 gives mask 0b10.
            for (int i = 0; i < OUTPUTS_COUNT; i++)
                Outputs[i].MaskRazdel = 1u << start;
            for (int i = 0; i < SHLS_COUNT; i++)
                Shls[i].Razdel = (byte)start;
            for (int i = 0; i < SHLS_EX_COUNT; i++)
                ShlsEx[i].Razdel = (byte)start;
            // Each schedule goes back to no limit with its times unset, through
            // DeviceBlockPartiteShed.Factory.
            for (int i = 0; i < RAZDELS_COUNT; i++)
                ShedPartite[i].Factory();
        }
        //-----------------------------------------------------------------------------------
        protected override byte[] OnRead()
        {
            ByteList bl = new ByteList();

            // Version goes first, and the rest follows in the order OnWrite reads. The byte counts
            // add up to 1 + 200 + 256 + 191 + 256 + 112 = 1016.
            bl.AddByte8(Version);
            for (int i = 0; i < KEYS_COUNT; i++)
                bl.AddByte16(MaskRazKeys[i], Endianess.Little);
            // Each record's Buffer is built on demand, and the record's TOTAL_SIZE is passed as
            // its slot size.
            for (int i = 0; i < OUTPUTS_COUNT; i++)
                bl.AddBufferLimited(Outputs[i].Buffer, DeviceBlockPartiteOutput.TOTAL_SIZE);
            for (int i = 0; i < SHLS_COUNT; i++)
                bl.AddBufferLimited(Shls[i].Buffer, DeviceBlockPartiteShl.TOTAL_SIZE);
            for (int i = 0; i < SHLS_EX_COUNT; i++)
                bl.AddBufferLimited(ShlsEx[i].Buffer, DeviceBlockPartiteShl.TOTAL_SIZE);
            for (int i = 0; i < RAZDELS_COUNT; i++)
                bl.AddBufferLimited(ShedPartite[i].Buffer, DeviceBlockPartiteShed.TOTAL_SIZE);

            return bl.Buffer;
        }
        //-----------------------------------------------------------------------------------
        protected override bool OnWrite(byte[] buffer)
        {
            ByteList bl = new ByteList(buffer);

            // Reads in the same order OnRead writes; changing one side without the other shifts
            // every later field.
            Version = bl.GetByte8();
            // Masks are read into the existing MaskRazKeys array, so it has to hold KEYS_COUNT
            // entries already, as the constructor allocates.
            for (int i = 0; i < KEYS_COUNT; i++)
                MaskRazKeys[i] = bl.GetByte16(Endianess.Little);
            // Records are refilled in place through their Buffer setters, one fixed-size slice
            // each, inside the arrays the constructor created.
            for (int i = 0; i < OUTPUTS_COUNT; i++)
                Outputs[i].Buffer = bl.GetBuffer(DeviceBlockPartiteOutput.TOTAL_SIZE);
            for (int i = 0; i < SHLS_COUNT; i++)
                Shls[i].Buffer = bl.GetBuffer(DeviceBlockPartiteShl.TOTAL_SIZE);
            for (int i = 0; i < SHLS_EX_COUNT; i++)
                ShlsEx[i].Buffer = bl.GetBuffer(DeviceBlockPartiteShl.TOTAL_SIZE);
            for (int i = 0; i < RAZDELS_COUNT; i++)
                ShedPartite[i].Buffer = bl.GetBuffer(DeviceBlockPartiteShed.TOTAL_SIZE);

            // Reports success without checking the version that was read.
            return true;
        }
    }
}
