using System;
using System.Xml.Serialization;

namespace SolteRex
{
    //***********************************************************************************
    /// <summary>
    /// Шлейфы прибора.
    /// Layout: version byte, start index of the device's loops in the system numbering, entry
    /// delay (16 bits, little-endian), fire pending flag, then SHLS_COUNT loop records of
    /// DeviceBlockShl.TOTAL_SIZE bytes: 5 + 8 * 5 = 45 bytes.
    /// </summary>
    public class DeviceBlockShls : DeviceBlockBase
    {
        /// <summary>
        /// The block has a fixed size, so it holds as many loops as the device with the most
        /// loops of its own needs: 8 (MirevelDeviceModelConst.GetShlsCount; the remote loop
        /// table also maps 8 own loops to themselves by default). A device with fewer loops
        /// leaves the rest at factory values.
        /// </summary>
        public const int SHLS_COUNT = 8;

        private byte _index;
        private UInt16 _timeEntry;
        private byte _flagPending;
        private DeviceBlockShl[] _shls;
        //-----------------------------------------------------------------------------------
        public byte Index
        {
            get { return _index; }
            set { _index = value; StampIndexes(); }
        }
        //-----------------------------------------------------------------------------------
        // Время задержки на вход.
        public UInt16 TimeEntry
        {
            get { return _timeEntry; }
            set { _timeEntry = value; }
        }
        //-----------------------------------------------------------------------------------
        // Флаг ожидания пожара: 1 - есть состояние ожидания.
        public byte FlagPending
        {
            get { return _flagPending; }
            set { _flagPending = value; }
        }
        //-----------------------------------------------------------------------------------
        public DeviceBlockShl[] Shls
        {
            get { return _shls; }
            set { _shls = value; StampIndexes(); }
        }
        //-----------------------------------------------------------------------------------
        public DeviceBlockShls()
            : this(DeviceBlockBaseTyp.Shls)
        {
        }
        //-----------------------------------------------------------------------------------
        protected DeviceBlockShls(DeviceBlockBaseTyp typ)
            : base(typ)
        {
            DeviceBlockShl[] shls = new DeviceBlockShl[SHLS_COUNT];
            for (int i = 0; i < SHLS_COUNT; i++)
                shls[i] = new DeviceBlockShl();
            Shls = shls;
        }
        //-----------------------------------------------------------------------------------
        // The loops' system numbers follow the start index; both setters restamp them, so the
        // numbers are right whichever of the two XML deserialization assigns last.
        private void StampIndexes()
        {
            if (_shls == null)
                return;

            for (int i = 0; i < _shls.Length; i++)
                _shls[i].Index = _index + i + 1;
        }
        //-----------------------------------------------------------------------------------
        protected override void OnFactory()
        {
            Index = 0;
            TimeEntry = 0;
            FlagPending = 0;
            for (int i = 0; i < Shls.Length; i++)
                Shls[i].Factory();
        }
        //-----------------------------------------------------------------------------------
        protected virtual int GetShlsCountOnWire()
        {
            return SHLS_COUNT;
        }
        //-----------------------------------------------------------------------------------
        protected override byte[] OnRead()
        {
            ByteList bl = new ByteList();

            bl.AddByte8(Version);
            bl.AddByte8(Index);
            bl.AddByte16(TimeEntry, Endianess.Little);
            bl.AddByte8(FlagPending);

            int count = GetShlsCountOnWire();
            for (int i = 0; i < count; i++)
                bl.AddBufferLimited(Shls[i].Buffer, DeviceBlockShl.TOTAL_SIZE);

            return bl.Buffer;
        }
        //-----------------------------------------------------------------------------------
        protected override bool OnWrite(byte[] buffer)
        {
            // Shorter than the header is not this layout; nothing is taken.
            if (buffer.Length < 5)
                return false;

            ByteList bl = new ByteList(buffer);

            Version = bl.GetByte8();
            Index = bl.GetByte8();
            TimeEntry = bl.GetByte16(Endianess.Little);
            FlagPending = bl.GetByte8();

            // The Mars block arrives at the device's own length: only the whole records present
            // are taken, the rest keep their values.
            int count = Math.Min(Shls.Length, (buffer.Length - 5) / DeviceBlockShl.TOTAL_SIZE);
            for (int i = 0; i < count; i++)
                Shls[i].Buffer = bl.GetBuffer(DeviceBlockShl.TOTAL_SIZE);

            return true;
        }
    }

    //***********************************************************************************
    /// <summary>
    /// Шлейфы приборов "Марс": the DeviceBlockShls layout, but sent at the device's own length,
    /// 5 + 5 bytes per loop of MirevelDeviceModelConst.GetShlsCount(TypDevice) (at most
    /// SHLS_COUNT loops, 45 bytes).
    /// </summary>
    public class DeviceBlockShlsMars : DeviceBlockShls
    {
        public DeviceBlockShlsMars()
            : base(DeviceBlockBaseTyp.ShlsMars)
        {
        }
        //-----------------------------------------------------------------------------------
        protected override int GetShlsCountOnWire()
        {
            return Math.Min(SHLS_COUNT, MirevelDeviceModelConst.GetShlsCount(TypDevice));
        }
    }
}
