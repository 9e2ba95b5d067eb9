/*
 * Converts one Astra radio sensor record to and from its three raw bytes, and sizes the block that
 * holds the whole set of such records. The Buffer getter builds the record from the three byte
 * properties and its setter parses them back in the same order. The block hands the record count
 * and the record size to its generic sensor base.
 */
using System;
using System.Xml.Serialization;

namespace SolteRex
{
    //***********************************************************************************
    /// <summary>
    /// Датчик системы "Астра": логический адрес, раздел (1-15), номер РПУ (1-4, 0 - датчика нет): 3
    /// байта.
    /// </summary>
    public class DeviceBlockAstraSensor : IDeviceBlockSensor
    {
        /// <summary>
        /// Record length the sensor block base uses to slice the block; it must equal the three
        /// bytes Read writes.
        /// </summary>
        public const int TOTAL_SIZE = 3;

        private byte _adrLog;
        private byte _razdel;
        private byte _rpu;
        //-----------------------------------------------------------------------------------
        public byte AdrLog
        {
            get { return _adrLog; }
            set { _adrLog = value; }
        }
        //-----------------------------------------------------------------------------------
        public byte Razdel
        {
            get { return _razdel; }
            set { _razdel = value; }
        }
        //-----------------------------------------------------------------------------------
        public byte Rpu
        {
            get { return _rpu; }
            set { _rpu = value; }
        }
        //-----------------------------------------------------------------------------------
        [XmlIgnore]
        public byte[] Buffer
        {
            // Each get builds a new array from the properties, so changing the returned bytes does
            // not change the sensor.
            get { return Read(); }
            set { Write(value); }
        }
        //-----------------------------------------------------------------------------------
        public void Factory()
        {
            // Zeroes every field; Rpu 0 marks the record as having no sensor.
            AdrLog = 0;
            Razdel = 0;
            Rpu = 0;
        }
        //-----------------------------------------------------------------------------------
        private byte[] Read()
        {
            ByteList bl = new ByteList();

            // Wire order is logical address, partition, RPU, and Write reads them back in the same
            // order.
            bl.AddByte8(AdrLog);
            bl.AddByte8(Razdel);
            bl.AddByte8(Rpu);

            return bl.Buffer;
        }
        //-----------------------------------------------------------------------------------
        private void Write(byte[] buffer)
        {
            // A buffer shorter than three bytes makes GetByte8 throw; bytes after the third are
            // ignored.
            ByteList bl = new ByteList(buffer);

            AdrLog = bl.GetByte8();
            Razdel = bl.GetByte8();
            Rpu = bl.GetByte8();
        }
    }

    //***********************************************************************************
    /// <summary>
    /// Настройки радиодатчиков "Астра": 193 записи по 3 байта, 579 байт. Датчик с номером n (5-196)
    /// занимает запись n - 4; запись 0 не используется.
    /// </summary>
    public class DeviceBlockAstra : DeviceBlockSensors<DeviceBlockAstraSensor>
    {
        /// <summary>
        /// Passed to the base together with TOTAL_SIZE, so changing either one changes the block's
        /// byte length.
        /// </summary>
        private const int SENSORS_COUNT = 193;
        //-----------------------------------------------------------------------------------
        public DeviceBlockAstra()
            : base(SENSORS_COUNT, DeviceBlockAstraSensor.TOTAL_SIZE)
        {
        }
    }
}
