using System;
using System.Xml.Serialization;

namespace SolteRex
{
    //***********************************************************************************
    /// <summary>
    /// Настройки радиодатчиков Slan: шлейфы 32 датчиков по 5 байт, 160 байт. Тип датчика - тип его
    /// шлейфа.
    /// </summary>
    public class DeviceBlockSlan : ModuleNotifyBase
    {
        private const int SENSORS_COUNT = 32;

        private DeviceBlockShl[] _sensors;
        //-----------------------------------------------------------------------------------
        public DeviceBlockShl[] Sensors
        {
            get { return _sensors; }
            set { _sensors = value; }
        }
        //-----------------------------------------------------------------------------------
        [XmlIgnore]
        public byte[] Buffer
        {
            get { return Read(); }
            set { Write(value); }
        }
        //-----------------------------------------------------------------------------------
        public DeviceBlockSlan()
            : base()
        {
            Sensors = new DeviceBlockShl[SENSORS_COUNT];
            for (int i = 0; i < SENSORS_COUNT; i++)
                Sensors[i] = new DeviceBlockShl();
            Factory();
        }
        //-----------------------------------------------------------------------------------
        public void Factory()
        {
            for (int i = 0; i < SENSORS_COUNT; i++)
                Sensors[i].Factory();
        }
        //-----------------------------------------------------------------------------------
        private byte[] Read()
        {
            ByteList bl = new ByteList();

            for (int i = 0; i < SENSORS_COUNT; i++)
                bl.AddBufferLimited(Sensors[i].Buffer, DeviceBlockShl.TOTAL_SIZE);

            return bl.Buffer;
        }
        //-----------------------------------------------------------------------------------
        private void Write(byte[] buffer)
        {
            ByteList bl = new ByteList(buffer);

            for (int i = 0; i < SENSORS_COUNT; i++)
                Sensors[i].Buffer = bl.GetBuffer(DeviceBlockShl.TOTAL_SIZE);
        }
    }
}
