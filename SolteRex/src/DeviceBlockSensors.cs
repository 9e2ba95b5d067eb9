/*
 * Provides the generic parts of the radio-sensor tables. An interface gives each record its wire
 * bytes and a factory reset. An abstract typed sensor encodes a little-endian 16-bit type followed
 * by a loop record. A generic table holds a fixed count of fixed-size records: its constructor
 * creates them, Read concatenates each record's Buffer cut to size, and Write hands each
 * consecutive slice to the record at the same position.
 */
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
        /// <summary>
        /// Implementers encode on get and decode on set. The table calls get once per record when
        /// reading and set once per record when writing.
        /// </summary>
        byte[] Buffer { get; set; }
        void Factory();
    }

    //***********************************************************************************
    /// <summary>
    /// Радиодатчик с типом и шлейфом. Layout: тип датчика (2 байта, 0 - место свободно), шлейф
    /// датчика (5 байт): 7 байт. The derived sensor names both in XML (its type property, then Shl).
    /// </summary>
    public abstract class DeviceBlockTypedSensor : IDeviceBlockSensor
    {
        /// <summary>
        /// Two type bytes plus the 5-byte loop make 7 bytes.
        /// </summary>
        public const int TOTAL_SIZE = 2 + DeviceBlockShl.TOTAL_SIZE;

        protected ushort _type;
        protected DeviceBlockShl _shl;
        //-----------------------------------------------------------------------------------
        [XmlIgnore]
        public byte[] Buffer
        {
            get { return Read(); }
            set { Write(value); }
        }
        //-----------------------------------------------------------------------------------
        protected DeviceBlockTypedSensor()
        {
            // The loop is created before Factory, which resets it through _shl.Factory.
            _shl = new DeviceBlockShl();
            Factory();
        }
        //-----------------------------------------------------------------------------------
        public void Factory()
        {
            // Type 0 marks the slot free, so a reset record is empty.
            _type = 0;
            _shl.Factory();
        }
        //-----------------------------------------------------------------------------------
        private byte[] Read()
        {
            ByteList bl = new ByteList();

            // Little-endian order means a type of 0x0102 goes out as bytes 02 then 01, and Write
            // reads it back the same way.
            bl.AddByte16(_type, Endianess.Little);
            bl.AddBufferLimited(_shl.Buffer, DeviceBlockShl.TOTAL_SIZE);

            return bl.Buffer;
        }
        //-----------------------------------------------------------------------------------
        private void Write(byte[] buffer)
        {
            ByteList bl = new ByteList(buffer);

            _type = bl.GetByte16(Endianess.Little);
            // Decodes into the existing loop object instead of replacing it.
            _shl.Buffer = bl.GetBuffer(DeviceBlockShl.TOTAL_SIZE);
        }
    }

    //***********************************************************************************
    /// <summary>
    /// Настройки радиодатчиков одной системы: count записей по size байт подряд.
    /// </summary>
    public abstract class DeviceBlockSensors<T> : ModuleNotifyBase where T : IDeviceBlockSensor, new()
    {
        /// <summary>
        /// Count and per-record size come from the derived class and fix the table length at count
        /// * size bytes.
        /// </summary>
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
            // Each slot gets its own instance through the new() constraint, so no record is
            // shared.
            for (int i = 0; i < count; i++)
                Sensors[i] = new T();
        }
        //-----------------------------------------------------------------------------------
        public void Factory()
        {
            // Resets each record in place instead of building new ones.
            for (int i = 0; i < _count; i++)
                Sensors[i].Factory();
        }
        //-----------------------------------------------------------------------------------
        private byte[] Read()
        {
            ByteList bl = new ByteList();

            // Each record goes out limited to _size bytes, so record i starts at offset i * _size.
            // For Rielta, 32 records of 11 bytes give 352 bytes.
            for (int i = 0; i < _count; i++)
                bl.AddBufferLimited(Sensors[i].Buffer, _size);

            return bl.Buffer;
        }
        //-----------------------------------------------------------------------------------
        private void Write(byte[] buffer)
        {
            ByteList bl = new ByteList(buffer);

            // Record i is taken from offset i * _size. For example, the third Rielta sensor comes
            // from bytes 22 to 32.
            for (int i = 0; i < _count; i++)
                Sensors[i].Buffer = bl.GetBuffer(_size);
        }
    }
}
