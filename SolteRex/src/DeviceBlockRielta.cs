/*
 * Describes one Rielta radio sensor record and the table of 32 such records.
 * DeviceBlockRieltaSensor turns six single-byte fields and its embedded loop record into an
 * 11-byte buffer through Buffer, and decodes them back in the same order. DeviceBlockRielta passes
 * the count and that record size to the generic sensor table, which strings the records together
 * in slot order.
 */
using System;
using System.Xml.Serialization;

namespace SolteRex
{
    //***********************************************************************************
    /// <summary>
    /// Радиодатчик Rielta. Layout: физический адрес, логический адрес, класс/версия (Clver, 0 -
    /// место свободно), Info, Desc, параметры, шлейф датчика (5 байт): 11 байт.
    /// </summary>
    public class DeviceBlockRieltaSensor : IDeviceBlockSensor
    {
        /// <summary>
        /// Six single-byte fields plus the 5-byte loop record make 11 bytes. DeviceBlockRielta uses
        /// this value as the per-sensor stride, so changing it shifts every later sensor in the
        /// table.
        /// </summary>
        public const int TOTAL_SIZE = 6 + DeviceBlockShl.TOTAL_SIZE;

        private byte _adrPhy;
        private byte _adrLog;
        private byte _clver;
        private byte _info;
        private byte _desc;
        private byte _param;
        private DeviceBlockShl _shl;
        //-----------------------------------------------------------------------------------
        public byte AdrPhy
        {
            get { return _adrPhy; }
            set { _adrPhy = value; }
        }
        //-----------------------------------------------------------------------------------
        public byte AdrLog
        {
            get { return _adrLog; }
            set { _adrLog = value; }
        }
        //-----------------------------------------------------------------------------------
        public byte Clver
        {
            get { return _clver; }
            set { _clver = value; }
        }
        //-----------------------------------------------------------------------------------
        public byte Info
        {
            get { return _info; }
            set { _info = value; }
        }
        //-----------------------------------------------------------------------------------
        public byte Desc
        {
            get { return _desc; }
            set { _desc = value; }
        }
        //-----------------------------------------------------------------------------------
        // Биты 4 и 5 - режим КТС, биты 0-2 - чувствительность.
        public byte Param
        {
            get { return _param; }
            set { _param = value; }
        }
        //-----------------------------------------------------------------------------------
        public DeviceBlockShl Shl
        {
            get { return _shl; }
            set { _shl = value; }
        }
        //-----------------------------------------------------------------------------------
        /// <summary>
        /// Датчик - кнопка тревожной сигнализации: шлейф помечен как КТС.
        /// </summary>
        [XmlIgnore]
        public bool IsKts
        {
            // Reads bit 0 of the loop's marks byte as decoded by DeviceBlockShl. It has no field
            // of its own, so it always follows Shl and is left out of XML.
            get { return Shl.IsMark_Kts; }
        }
        //-----------------------------------------------------------------------------------
        [XmlIgnore]
        public byte[] Buffer
        {
            // The getter encodes the fields afresh on each call and the setter decodes into them.
            // XML carries the named properties instead, so this is only the wire form.
            get { return Read(); }
            set { Write(value); }
        }
        //-----------------------------------------------------------------------------------
        public DeviceBlockRieltaSensor()
        {
            // Shl must exist before Factory runs, because Factory resets it through Shl.Factory.
            Shl = new DeviceBlockShl();
            Factory();
        }
        //-----------------------------------------------------------------------------------
        public void Factory()
        {
            AdrPhy = 0;
            AdrLog = 0;
            // Clver 0 marks the slot free, so a sensor reset to factory values is an empty place
            // in the table.
            Clver = 0;
            Info = 0;
            Desc = 0;
            Param = 0;
            Shl.Factory();
        }
        //-----------------------------------------------------------------------------------
        private byte[] Read()
        {
            ByteList bl = new ByteList();

            // The byte order here must mirror Write exactly: AdrPhy at offset 0 through Param at
            // offset 5, then the loop at offsets 6 to 10.
            bl.AddByte8(AdrPhy);
            bl.AddByte8(AdrLog);
            bl.AddByte8(Clver);
            bl.AddByte8(Info);
            bl.AddByte8(Desc);
            bl.AddByte8(Param);
            // The loop buffer is passed with its 5-byte limit, so the record keeps its 11-byte
            // length.
            bl.AddBufferLimited(Shl.Buffer, DeviceBlockShl.TOTAL_SIZE);

            return bl.Buffer;
        }
        //-----------------------------------------------------------------------------------
        private void Write(byte[] buffer)
        {
            ByteList bl = new ByteList(buffer);

            AdrPhy = bl.GetByte8();
            AdrLog = bl.GetByte8();
            Clver = bl.GetByte8();
            Info = bl.GetByte8();
            Desc = bl.GetByte8();
            Param = bl.GetByte8();
            // Decodes into the existing Shl object rather than replacing it, so anything holding
            // this Shl sees the new values.
            Shl.Buffer = bl.GetBuffer(DeviceBlockShl.TOTAL_SIZE);
        }
    }

    //***********************************************************************************
    /// <summary>
    /// Настройки радиодатчиков Rielta: 32 датчика по 11 байт, 352 байта.
    /// </summary>
    public class DeviceBlockRielta : DeviceBlockSensors<DeviceBlockRieltaSensor>
    {
        /// <summary>
        /// The base constructor creates this many sensors up front, and both Read and Write walk
        /// exactly this many records.
        /// </summary>
        private const int SENSORS_COUNT = 32;
        //-----------------------------------------------------------------------------------
        public DeviceBlockRielta()
            : base(SENSORS_COUNT, DeviceBlockRieltaSensor.TOTAL_SIZE)
        {
        }
    }
}
