using System;
using System.Xml.Serialization;

namespace SolteRex
{
    //***********************************************************************************
    /// <summary>
    /// Разделы, продолжение: раздел ключей 32..99, шлейф постановки, задержка на вход и число
    /// попыток каждого раздела.
    /// Layout: version byte, 68 key partitions (1 byte), 16 arming loop numbers (1 byte, 0xFF -
    /// none), 16 entry delays (16 bits, little-endian), 16 try counts (1 byte): 133 bytes.
    /// </summary>
    public class DeviceBlockPartite2 : DeviceBlockBase
    {
        public const int KEYS2_COUNT = 68;
        public const int RAZDELS_COUNT = 16;

        private byte[] _razdelKeys2;
        private byte[] _modeOnShl;
        private UInt16[] _timeEntry2;
        private byte[] _tryCount2;
        //-----------------------------------------------------------------------------------
        // Раздел ключей 32..99 (индекс 0 - ключ 32).
        public byte[] RazdelKeys2
        {
            get { return _razdelKeys2; }
            set { _razdelKeys2 = value; }
        }
        //-----------------------------------------------------------------------------------
        // Абсолютный номер шлейфа, ставящего раздел на охрану; 0xFF - нет.
        public byte[] ModeOnShl
        {
            get { return _modeOnShl; }
            set { _modeOnShl = value; }
        }
        //-----------------------------------------------------------------------------------
        // Задержка на вход раздела.
        public UInt16[] TimeEntry2
        {
            get { return _timeEntry2; }
            set { _timeEntry2 = value; }
        }
        //-----------------------------------------------------------------------------------
        // Число попыток ввода кода раздела.
        public byte[] TryCount2
        {
            get { return _tryCount2; }
            set { _tryCount2 = value; }
        }
        //-----------------------------------------------------------------------------------
        // The try counts travel in every version of the block, so they follow its firmware
        // support; no finer limit is known.
        [XmlIgnore]
        public bool IsTryCount2Supported
        {
            get { return IsSupportedByFirmware; }
        }
        //-----------------------------------------------------------------------------------
        public DeviceBlockPartite2()
            : base(DeviceBlockBaseTyp.Partite2)
        {
            RazdelKeys2 = new byte[KEYS2_COUNT];
            ModeOnShl = new byte[RAZDELS_COUNT];
            TimeEntry2 = new UInt16[RAZDELS_COUNT];
            TryCount2 = new byte[RAZDELS_COUNT];
        }
        //-----------------------------------------------------------------------------------
        /// <summary>
        /// Same rule as DeviceBlockPartite.ApplyPartitionStartDigit for the keys 32..99.
        /// </summary>
        public void ApplyPartitionStartDigit(int digit)
        {
            byte from = (byte)(digit == 0 ? 1 : 0);

            for (int i = 0; i < KEYS2_COUNT; i++)
            {
                if (RazdelKeys2[i] == from)
                {
                    RazdelKeys2[i] = (byte)digit;
                    IsDirty = true;
                }
            }
        }
        //-----------------------------------------------------------------------------------
        /// <summary>
        /// A configuration saved before the keys 32..99 existed comes back without them (or with
        /// fewer): the missing ones are added in the start partition, the loaded ones are kept.
        /// </summary>
        public void CheckKeysDefaultPartiteAfterDeserialize(int partitionStart)
        {
            if (RazdelKeys2 != null && RazdelKeys2.Length >= KEYS2_COUNT)
                return;

            byte[] keys = new byte[KEYS2_COUNT];
            int loaded = RazdelKeys2 == null ? 0 : RazdelKeys2.Length;
            for (int i = 0; i < KEYS2_COUNT; i++)
                keys[i] = i < loaded ? RazdelKeys2[i] : (byte)partitionStart;
            RazdelKeys2 = keys;
        }
        //-----------------------------------------------------------------------------------
        protected override void OnFactory()
        {
            int start = MirevelDeviceModelConst.GetPartitionStartDefault(TypDevice);

            for (int i = 0; i < KEYS2_COUNT; i++)
                RazdelKeys2[i] = (byte)start;
            for (int i = 0; i < RAZDELS_COUNT; i++)
            {
                ModeOnShl[i] = 0xFF;
                TimeEntry2[i] = 0;
                TryCount2[i] = 3;
            }
        }
        //-----------------------------------------------------------------------------------
        protected override byte[] OnRead()
        {
            ByteList bl = new ByteList();

            bl.AddByte8(Version);
            bl.AddBufferLimited(RazdelKeys2, KEYS2_COUNT);
            bl.AddBufferLimited(ModeOnShl, RAZDELS_COUNT);
            for (int i = 0; i < RAZDELS_COUNT; i++)
                bl.AddByte16(TimeEntry2[i], Endianess.Little);
            bl.AddBufferLimited(TryCount2, RAZDELS_COUNT);

            return bl.Buffer;
        }
        //-----------------------------------------------------------------------------------
        protected override bool OnWrite(byte[] buffer)
        {
            ByteList bl = new ByteList(buffer);

            Version = bl.GetByte8();
            RazdelKeys2 = bl.GetBuffer(KEYS2_COUNT);
            ModeOnShl = bl.GetBuffer(RAZDELS_COUNT);
            for (int i = 0; i < RAZDELS_COUNT; i++)
                TimeEntry2[i] = bl.GetByte16(Endianess.Little);
            TryCount2 = bl.GetBuffer(RAZDELS_COUNT);

            return true;
        }
    }
}
