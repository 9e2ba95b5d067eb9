using System;
using System.Xml.Serialization;

namespace SolteRex
{
    //***********************************************************************************
    /// <summary>
    /// Параметры одного шлейфа (проводного, зонного или радиодатчика).
    /// Layout: type byte, flags byte (bit 0 Quick, 1 Pause, 2 Auto, 3 Always, 4 Invert, 5 Quiet,
    /// the bit order of the loop flags in imported configurations), fire policy byte, marks byte
    /// (bit 0 panic button, 1 water leak, 2 gas leak), detailed type byte: 5 bytes.
    /// </summary>
    public class DeviceBlockShl : IDeviceBlockSensor
    {
        public const int TOTAL_SIZE = 5;

        private MirevelShlTyp _typ;
        private bool _quick;
        private bool _pause;
        private bool _auto;
        private bool _always;
        private bool _invert;
        private bool _quiet;
        private MirevelShlPolicy _policy;
        private bool _isMark_Kts;
        private bool _isMark_Water;
        private bool _isMark_Gas;
        private MirevelShlTypDetailed _typDetailedOverride;
        private int _index;
        //-----------------------------------------------------------------------------------
        public MirevelShlTyp Typ
        {
            get { return _typ; }
            set { _typ = value; }
        }
        //-----------------------------------------------------------------------------------
        // Быстрый шлейф (короткое время интеграции).
        public bool Quick
        {
            get { return _quick; }
            set { _quick = value; }
        }
        //-----------------------------------------------------------------------------------
        // Шлейф с задержкой на вход/выход.
        public bool Pause
        {
            get { return _pause; }
            set { _pause = value; }
        }
        //-----------------------------------------------------------------------------------
        public bool Auto
        {
            get { return _auto; }
            set { _auto = value; }
        }
        //-----------------------------------------------------------------------------------
        // Круглосуточный шлейф.
        public bool Always
        {
            get { return _always; }
            set { _always = value; }
        }
        //-----------------------------------------------------------------------------------
        public bool Invert
        {
            get { return _invert; }
            set { _invert = value; }
        }
        //-----------------------------------------------------------------------------------
        // Тихая тревога.
        public bool Quiet
        {
            get { return _quiet; }
            set { _quiet = value; }
        }
        //-----------------------------------------------------------------------------------
        // Тактика пожарного шлейфа.
        public MirevelShlPolicy Policy
        {
            get { return _policy; }
            set { _policy = value; }
        }
        //-----------------------------------------------------------------------------------
        public bool IsMark_Kts
        {
            get { return _isMark_Kts; }
            set { _isMark_Kts = value; }
        }
        //-----------------------------------------------------------------------------------
        public bool IsMark_Water
        {
            get { return _isMark_Water; }
            set { _isMark_Water = value; }
        }
        //-----------------------------------------------------------------------------------
        public bool IsMark_Gas
        {
            get { return _isMark_Gas; }
            set { _isMark_Gas = value; }
        }
        //-----------------------------------------------------------------------------------
        public MirevelShlTypDetailed TypDetailedOverride
        {
            get { return _typDetailedOverride; }
            set { _typDetailedOverride = value; }
        }
        //-----------------------------------------------------------------------------------
        /// <summary>
        /// 1-based system number of the loop (the owning block's start index plus the loop's
        /// position plus 1). Not sent to the device: the owning block stamps it.
        /// </summary>
        [XmlIgnore]
        public int Index
        {
            get { return _index; }
            set { _index = value; }
        }
        //-----------------------------------------------------------------------------------
        [XmlIgnore]
        public byte[] Buffer
        {
            get { return Read(); }
            set { Write(value); }
        }
        //-----------------------------------------------------------------------------------
        public DeviceBlockShl()
        {
        }
        //-----------------------------------------------------------------------------------
        /// <summary>
        /// The detailed type as the type and marks give it: none of them names a detailed type of
        /// its own, so the override goes back to the plain one; a radio console, terminal or tag
        /// sets its override after this.
        /// </summary>
        public void DecideShlTypDetailed()
        {
            TypDetailedOverride = MirevelShlTypDetailed.GuardInput;
        }
        //-----------------------------------------------------------------------------------
        public void Factory()
        {
            // A new loop is an ordinary guard loop without flags or marks.
            Typ = MirevelShlTyp.GuardInput;
            Quick = false;
            Pause = false;
            Auto = false;
            Always = false;
            Invert = false;
            Quiet = false;
            Policy = MirevelShlPolicy.Request;
            IsMark_Kts = false;
            IsMark_Water = false;
            IsMark_Gas = false;
            TypDetailedOverride = MirevelShlTypDetailed.GuardInput;
        }
        //-----------------------------------------------------------------------------------
        private byte[] Read()
        {
            ByteList bl = new ByteList();

            byte flags = 0;
            if (Quick) flags |= 1 << 0;
            if (Pause) flags |= 1 << 1;
            if (Auto) flags |= 1 << 2;
            if (Always) flags |= 1 << 3;
            if (Invert) flags |= 1 << 4;
            if (Quiet) flags |= 1 << 5;

            byte marks = 0;
            if (IsMark_Kts) marks |= 1 << 0;
            if (IsMark_Water) marks |= 1 << 1;
            if (IsMark_Gas) marks |= 1 << 2;

            bl.AddByte8((byte)Typ);
            bl.AddByte8(flags);
            bl.AddByte8((byte)Policy);
            bl.AddByte8(marks);
            bl.AddByte8((byte)TypDetailedOverride);

            return bl.Buffer;
        }
        //-----------------------------------------------------------------------------------
        private void Write(byte[] buffer)
        {
            ByteList bl = new ByteList(buffer);

            Typ = (MirevelShlTyp)bl.GetByte8();
            byte flags = bl.GetByte8();
            Policy = (MirevelShlPolicy)bl.GetByte8();
            byte marks = bl.GetByte8();
            TypDetailedOverride = (MirevelShlTypDetailed)bl.GetByte8();

            Quick = (flags & (1 << 0)) != 0;
            Pause = (flags & (1 << 1)) != 0;
            Auto = (flags & (1 << 2)) != 0;
            Always = (flags & (1 << 3)) != 0;
            Invert = (flags & (1 << 4)) != 0;
            Quiet = (flags & (1 << 5)) != 0;

            IsMark_Kts = (marks & (1 << 0)) != 0;
            IsMark_Water = (marks & (1 << 1)) != 0;
            IsMark_Gas = (marks & (1 << 2)) != 0;
        }
    }
}
