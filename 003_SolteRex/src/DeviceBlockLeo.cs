using System;
using System.Xml.Serialization;

namespace SolteRex
{
    //***********************************************************************************
    /// <summary>
    /// Радиодатчик Леонардо. Layout: тип датчика (2 байта, 0 - место свободно), шлейф датчика (5
    /// байт): 7 байт.
    /// </summary>
    public class DeviceBlockLeoSensor : IDeviceBlockSensor
    {
        public const int TOTAL_SIZE = 2 + DeviceBlockShl.TOTAL_SIZE;

        private ushort _leoType;
        private DeviceBlockShl _shl;
        //-----------------------------------------------------------------------------------
        public ushort LeoType
        {
            get { return _leoType; }
            set { _leoType = value; }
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
        public DeviceBlockLeoSensor()
        {
            Shl = new DeviceBlockShl();
            Factory();
        }
        //-----------------------------------------------------------------------------------
        public void Factory()
        {
            LeoType = 0;
            Shl.Factory();
        }
        //-----------------------------------------------------------------------------------
        private byte[] Read()
        {
            ByteList bl = new ByteList();

            bl.AddByte16(LeoType, Endianess.Little);
            bl.AddBufferLimited(Shl.Buffer, DeviceBlockShl.TOTAL_SIZE);

            return bl.Buffer;
        }
        //-----------------------------------------------------------------------------------
        private void Write(byte[] buffer)
        {
            ByteList bl = new ByteList(buffer);

            LeoType = bl.GetByte16(Endianess.Little);
            Shl.Buffer = bl.GetBuffer(DeviceBlockShl.TOTAL_SIZE);
        }
    }

    //***********************************************************************************
    /// <summary>
    /// Настройки радиодатчиков Леонардо: 99 датчиков по 7 байт, 693 байта.
    /// </summary>
    public class DeviceBlockLeo : DeviceBlockSensors<DeviceBlockLeoSensor>
    {
        private const int SENSORS_COUNT = 99;
        //-----------------------------------------------------------------------------------
        public DeviceBlockLeo()
            : base(SENSORS_COUNT, DeviceBlockLeoSensor.TOTAL_SIZE)
        {
        }
    }
}
