/*
 * Describes an Astra-M radio sensor as a typed sensor record whose type and loop settings appear
 * under Astra-M names, and sizes the block that holds all such sensors.
 */
using System;
using System.Xml.Serialization;

namespace SolteRex
{
    //***********************************************************************************
    /// <summary>
    /// Радиодатчик Астра-М: тип датчика и его шлейф, 7 байт.
    /// </summary>
    public class DeviceBlockAstraMSensor : DeviceBlockTypedSensor
    {
        //-----------------------------------------------------------------------------------
        public ushort AstraMType
        {
            // Reads and writes the inherited type field, so AstraMType and the base type are one
            // value.
            get { return _type; }
            set { _type = value; }
        }
        //-----------------------------------------------------------------------------------
        public DeviceBlockShl Shl
        {
            // Exposes the inherited loop object itself, not a copy.
            get { return _shl; }
            set { _shl = value; }
        }
    }

    //***********************************************************************************
    /// <summary>
    /// Настройки радиодатчиков Астра-М: 48 датчиков по 7 байт, 336 байт (больше 48 датчиков прибор
    /// не держит).
    /// </summary>
    public class DeviceBlockAstraM : DeviceBlockSensors<DeviceBlockAstraMSensor>
    {
        /// <summary>
        /// Record count passed to the sensor block base together with the inherited record size.
        /// </summary>
        private const int SENSORS_COUNT = 48;
        //-----------------------------------------------------------------------------------
        public DeviceBlockAstraM()
            : base(SENSORS_COUNT, DeviceBlockAstraMSensor.TOTAL_SIZE)
        {
        }
    }
}
