using System;

namespace SolteRex
{
    /// <summary>
    /// Параметры телеметрии. Устройство отдаёт блок разной длины (FromBuffer принимает любую),
    /// поэтому за version хранятся все оставшиеся байты как есть; ToBuffer дополняет короткий блок
    /// нулями до 256 байт.
    /// </summary>
    public class DeviceBlockTelem : DeviceBlockBase
    {
        private byte[] _data;

        public byte[] Data
        {
            get { return _data; }
            set { _data = value; }
        }

        public DeviceBlockTelem()
            : base(DeviceBlockBaseTyp.Telem)
        {
            Data = new byte[0];
        }

        protected override void OnFactory()
        {
            Data = new byte[0];
        }

        protected override byte[] OnRead()
        {
            var bl = new ByteList();

            bl.AddByte8(Version);
            bl.AddBuffer(Data);

            return bl.Buffer;
        }

        protected override bool OnWrite(byte[] buffer)
        {
            var bl = new ByteList(buffer);

            Version = bl.GetByte8();
            Data = bl.GetBuffer(0);

            return true;
        }
    }
}
