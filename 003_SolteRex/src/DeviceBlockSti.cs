using System;
using System.Xml.Serialization;

namespace SolteRex
{
    //***********************************************************************************
    /// <summary>
    /// Параметры одной SIM-карты (сети GSM).
    /// Layout: PIN code as a fixed 8-byte string: 8 bytes.
    /// </summary>
    public class DeviceBlockStiNet
    {
        public const int PIN_SIZE = 8;
        public const int TOTAL_SIZE = PIN_SIZE;

        private string _pin;
        //-----------------------------------------------------------------------------------
        public string Pin
        {
            get { return _pin; }
            set { _pin = value; }
        }
        //-----------------------------------------------------------------------------------
        [XmlIgnore]
        public byte[] Buffer
        {
            get { return Read(); }
            set { Write(value); }
        }
        //-----------------------------------------------------------------------------------
        public DeviceBlockStiNet()
        {
            Pin = "";
        }
        //-----------------------------------------------------------------------------------
        public void Factory()
        {
            Pin = "";
        }
        //-----------------------------------------------------------------------------------
        private byte[] Read()
        {
            ByteList bl = new ByteList();

            bl.AddString(Pin, PIN_SIZE);

            return bl.Buffer;
        }
        //-----------------------------------------------------------------------------------
        private void Write(byte[] buffer)
        {
            ByteList bl = new ByteList(buffer);

            Pin = bl.GetString(PIN_SIZE, null);
        }
    }

    //***********************************************************************************
    /// <summary>
    /// Система передачи извещений: параметры SIM-карт.
    /// Layout: version byte, then NETS_COUNT SIM records of 8 bytes: 17 bytes.
    /// </summary>
    public class DeviceBlockSti : DeviceBlockBase
    {
        public const int NETS_COUNT = 2;

        private DeviceBlockStiNet[] _nets;
        //-----------------------------------------------------------------------------------
        public DeviceBlockStiNet[] Nets
        {
            get { return _nets; }
            set { _nets = value; }
        }
        //-----------------------------------------------------------------------------------
        /// <summary>
        /// Whether the device takes the USSD request for its own number. No firmware limit is
        /// known here, so every device with this block offers it.
        /// </summary>
        [XmlIgnore]
        public bool IsSelfNumberSupported
        {
            get { return IsSupportedByFirmware; }
        }
        //-----------------------------------------------------------------------------------
        public DeviceBlockSti()
            : base(DeviceBlockBaseTyp.Sti)
        {
            Nets = new DeviceBlockStiNet[NETS_COUNT];
            for (int i = 0; i < NETS_COUNT; i++)
                Nets[i] = new DeviceBlockStiNet();
        }
        //-----------------------------------------------------------------------------------
        protected override void OnFactory()
        {
            for (int i = 0; i < NETS_COUNT; i++)
                Nets[i].Factory();
        }
        //-----------------------------------------------------------------------------------
        protected override byte[] OnRead()
        {
            ByteList bl = new ByteList();

            bl.AddByte8(Version);
            for (int i = 0; i < NETS_COUNT; i++)
                bl.AddBufferLimited(Nets[i].Buffer, DeviceBlockStiNet.TOTAL_SIZE);

            return bl.Buffer;
        }
        //-----------------------------------------------------------------------------------
        protected override bool OnWrite(byte[] buffer)
        {
            ByteList bl = new ByteList(buffer);

            Version = bl.GetByte8();
            for (int i = 0; i < NETS_COUNT; i++)
                Nets[i].Buffer = bl.GetBuffer(DeviceBlockStiNet.TOTAL_SIZE);

            return true;
        }
    }
}
