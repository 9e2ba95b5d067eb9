using System;
using System.Xml.Serialization;

namespace SolteRex
{
    //***********************************************************************************
    /// <summary>
    /// Радиодатчик Астра-М. Layout: тип датчика (2 байта, 0 - место свободно), шлейф датчика (5
    /// байт): 7 байт.
    /// </summary>
    public class DeviceBlockAstraMSensor : IDeviceBlockSensor
    {
        public const int TOTAL_SIZE = 2 + DeviceBlockShl.TOTAL_SIZE;

        private ushort _astraMType;
        private DeviceBlockShl _shl;
        //-----------------------------------------------------------------------------------
        public ushort AstraMType
        {
            get { return _astraMType; }
            set { _astraMType = value; }
        }
        //-----------------------------------------------------------------------------------
        public DeviceBlockShl Shl
        {
            get { return _shl; }
            set { _shl = value; }
        }
        //-----------------------------------------------------------------------------------
        [XmlIgnore]
        public byte[] Buffer
        {
            get { return Read(); }
            set { Write(value); }
        }
        //-----------------------------------------------------------------------------------
        public DeviceBlockAstraMSensor()
        {
            Shl = new DeviceBlockShl();
            Factory();
        }
        //-----------------------------------------------------------------------------------
        public void Factory()
        {
            AstraMType = 0;
            Shl.Factory();
        }
        //-----------------------------------------------------------------------------------
        private byte[] Read()
        {
            ByteList bl = new ByteList();

            bl.AddByte16(AstraMType, Endianess.Little);
            bl.AddBufferLimited(Shl.Buffer, DeviceBlockShl.TOTAL_SIZE);

            return bl.Buffer;
        }
        //-----------------------------------------------------------------------------------
        private void Write(byte[] buffer)
        {
            ByteList bl = new ByteList(buffer);

            AstraMType = bl.GetByte16(Endianess.Little);
            Shl.Buffer = bl.GetBuffer(DeviceBlockShl.TOTAL_SIZE);
        }
    }

    //***********************************************************************************
    /// <summary>
    /// Настройки радиодатчиков Астра-М: 48 датчиков по 7 байт, 336 байт (больше 48 датчиков прибор
    /// не держит).
    /// </summary>
    public class DeviceBlockAstraM : DeviceBlockSensors<DeviceBlockAstraMSensor>
    {
        private const int SENSORS_COUNT = 48;
        //-----------------------------------------------------------------------------------
        public DeviceBlockAstraM()
            : base(SENSORS_COUNT, DeviceBlockAstraMSensor.TOTAL_SIZE)
        {
        }
    }
}
