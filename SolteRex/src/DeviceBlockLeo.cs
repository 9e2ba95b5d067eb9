/*
 * Describes the Leonardo radio sensor settings as 99 fixed-size records handled by the generic
 * sensor block. DeviceBlockLeoSensor adds no fields of its own: LeoType and Shl only expose the
 * base's _type and _shl under these names. The byte layout of a record, and the reading and
 * writing of the whole block, come from DeviceBlockTypedSensor and DeviceBlockSensors.
 */
using System;
using System.Xml.Serialization;

namespace SolteRex
{
    //***********************************************************************************
    /// <summary>
    /// Радиодатчик Леонардо: тип датчика и его шлейф, 7 байт.
    /// </summary>
    public class DeviceBlockLeoSensor : DeviceBlockTypedSensor
    {
        //-----------------------------------------------------------------------------------
        public ushort LeoType
        {
            get { return _type; }
            set { _type = value; }
        }
        //-----------------------------------------------------------------------------------
        public DeviceBlockShl Shl
        {
            get { return _shl; }
            set { _shl = value; }
        }
    }

    //***********************************************************************************
    /// <summary>
    /// Настройки радиодатчиков Леонардо: 99 датчиков по 7 байт, 693 байта.
    /// </summary>
    public class DeviceBlockLeo : DeviceBlockSensors<DeviceBlockLeoSensor>
    {
        /// <summary>
        /// 99 records of DeviceBlockLeoSensor.TOTAL_SIZE (7) bytes give the 693-byte block.
        /// </summary>
        private const int SENSORS_COUNT = 99;
        //-----------------------------------------------------------------------------------
        public DeviceBlockLeo()
            : base(SENSORS_COUNT, DeviceBlockLeoSensor.TOTAL_SIZE)
        {
        }
    }
}
