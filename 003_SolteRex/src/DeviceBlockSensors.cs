using System;
using System.Xml.Serialization;

namespace SolteRex
{
    //***********************************************************************************
    /// <summary>
    /// Запись массива настроек радиодатчиков: ее байты и заводские значения.
    /// </summary>
    public interface IDeviceBlockSensor
    {
        byte[] Buffer { get; set; }
        void Factory();
    }

    //***********************************************************************************
    /// <summary>
    /// Настройки радиодатчиков одной системы: count записей по size байт подряд.
    /// </summary>
    public abstract class DeviceBlockSensors<T> : ModuleNotifyBase where T : IDeviceBlockSensor, new()
    {
        private readonly int _count;
        private readonly int _size;
        private T[] _sensors;
        //-----------------------------------------------------------------------------------
        public T[] Sensors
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
        protected DeviceBlockSensors(int count, int size)
            : base()
        {
            _count = count;
            _size = size;
            Sensors = new T[count];
            for (int i = 0; i < count; i++)
                Sensors[i] = new T();
        }
        //-----------------------------------------------------------------------------------
        public void Factory()
        {
            for (int i = 0; i < _count; i++)
                Sensors[i].Factory();
        }
        //-----------------------------------------------------------------------------------
        private byte[] Read()
        {
            ByteList bl = new ByteList();

            for (int i = 0; i < _count; i++)
                bl.AddBufferLimited(Sensors[i].Buffer, _size);

            return bl.Buffer;
        }
        //-----------------------------------------------------------------------------------
        private void Write(byte[] buffer)
        {
            ByteList bl = new ByteList(buffer);

            for (int i = 0; i < _count; i++)
                Sensors[i].Buffer = bl.GetBuffer(_size);
        }
    }
}
