using System;
using System.Xml.Serialization;
using SolteRex;

namespace SolteRex
{
    /// <summary>
    /// Блок версии ПО, как его отдает устройство.
    /// Layout: hi, lo, lit, base, hardware revision, software revision, processor revision,
    /// 1 reserved byte, device type (16 bits), serial (32 bits), 2 reserved bytes: 16 bytes.
    /// Older firmware may answer shorter; the missing tail reads as zero.
    /// </summary>
    public class DeviceBlockVersion : DeviceBlockBase
    {
        private byte _hi;
        public byte Hi
        {
            get { return _hi; }
            set { _hi = value; }
        }

        private byte _lo;
        public byte Lo
        {
            get { return _lo; }
            set { _lo = value; }
        }

        private byte _lit;
        public byte Lit
        {
            get { return _lit; }
            set { _lit = value; }
        }

        private byte _base;
        public byte Base
        {
            get { return _base; }
            set { _base = value; }
        }

        private byte _hwRev;
        public byte HwRev
        {
            get { return _hwRev; }
            set { _hwRev = value; }
        }

        private byte _swRev;
        public byte SwRev
        {
            get { return _swRev; }
            set { _swRev = value; }
        }

        private byte _procRev;
        public byte ProcRev
        {
            get { return _procRev; }
            set { _procRev = value; }
        }

        private MirevelDeviceTyp _deviceTyp;
        public MirevelDeviceTyp DeviceTyp
        {
            get { return _deviceTyp; }
            set { _deviceTyp = value; }
        }

        private UInt32 _serial;
        public UInt32 Serial
        {
            get { return _serial; }
            set { _serial = value; }
        }

        public DeviceBlockVersion()
            : base(DeviceBlockBaseTyp.Version)
        {
        }

        protected override void OnFactory()
        {
            // Заводская версия неизвестна (0.0.0); тип - тот, для которого создан блок.
            Hi = 0;
            Lo = 0;
            Lit = 0;
            Base = 0;
            HwRev = 0;
            SwRev = 0;
            ProcRev = 0;
            DeviceTyp = TypDevice;
        }

        protected override byte[] OnRead()
        {
            var bl = new ByteList();

            bl.AddByte8(Hi);
            bl.AddByte8(Lo);
            bl.AddByte8(Lit);
            bl.AddByte8(Base);
            bl.AddByte8(HwRev);
            bl.AddByte8(SwRev);
            bl.AddByte8(ProcRev);
            bl.AddByte8(0);
            bl.AddByte16((UInt16)DeviceTyp);
            bl.AddByte32(Serial);
            bl.AddByte16(0);

            return bl.Buffer;
        }

        protected override bool OnWrite(byte[] buffer)
        {
            // FromBuffer lets a version block of any length through, so a short answer is padded
            // with zeros before parsing.
            byte[] full = new byte[Math.Max(buffer.Length, Size)];
            Array.Copy(buffer, full, buffer.Length);
            var bl = new ByteList(full);

            Hi = bl.GetByte8();
            Lo = bl.GetByte8();
            Lit = bl.GetByte8();
            Base = bl.GetByte8();
            HwRev = bl.GetByte8();
            SwRev = bl.GetByte8();
            ProcRev = bl.GetByte8();
            bl.GetByte8();
            DeviceTyp = (MirevelDeviceTyp)bl.GetByte16();
            Serial = bl.GetByte32();

            return true;
        }

        public override string ToString()
        {
            return String.Format("{0}.{1}.{2}.{3}", Hi, Lo, Lit, Base);
        }
    }
}
