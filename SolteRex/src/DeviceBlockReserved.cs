using System;
using System.Xml.Serialization;
using SolteRex;

namespace SolteRex
{
    /// <summary>
    /// A block the configurator keeps and carries whole without editing its fields: the version
    /// byte, then the rest of the table size as one byte array, so a read and a later write give
    /// the device back exactly what it held.
    /// </summary>
    public abstract class DeviceBlockReserved : DeviceBlockBase
    {
        private byte[] _reserved;
        public byte[] Reserved
        {
            get { return _reserved; }
            set { _reserved = value; }
        }

        protected DeviceBlockReserved(DeviceBlockBaseTyp typ)
            : base(typ)
        {
            Reserved = new byte[Size - 1];
        }

        protected override void OnFactory()
        {
            Reserved = new byte[Size - 1];
        }

        protected override byte[] OnRead()
        {
            var bl = new ByteList();

            bl.AddByte8(Version);
            bl.AddBufferLimited(Reserved, Size - 1);

            return bl.Buffer;
        }

        protected override bool OnWrite(byte[] buffer)
        {
            var bl = new ByteList(buffer);

            Version = bl.GetByte8();
            Reserved = bl.GetBuffer(Size - 1);

            return true;
        }
    }

    /// <summary>
    /// Программный сторожевой таймер: 16 bytes.
    /// </summary>
    public class DeviceBlockSoftwdt : DeviceBlockReserved
    {
        public DeviceBlockSoftwdt() : base(DeviceBlockBaseTyp.Softwdt) { }
    }

    /// <summary>
    /// Калибровочные коэффициенты: 32 bytes.
    /// </summary>
    public class DeviceBlockCalibr : DeviceBlockReserved
    {
        public DeviceBlockCalibr() : base(DeviceBlockBaseTyp.Calibr) { }
    }

    /// <summary>
    /// Таблица перекодировки ключей: 64 bytes.
    /// </summary>
    public class DeviceBlockKeysTransCod : DeviceBlockReserved
    {
        public DeviceBlockKeysTransCod() : base(DeviceBlockBaseTyp.TranscodKeys) { }
    }
}
