/*
 * Packs one Pyronix radio sensor into its device record and back. Three single bytes come first,
 * then the nested loop block. The loop block's own Buffer property produces and parses its part,
 * so this class only places it after the third byte. Index is positional: XML ignores it and the
 * record does not carry it, so whoever holds the sensor list sets it.
 */
using System;
using System.Xml.Serialization;

namespace SolteRex
{
    //***********************************************************************************
    /// <summary>
    /// Радиодатчик Pyronix. Layout: категория (с нуля), тип датчика, резервный байт, шлейф датчика
    /// (5 байт): 8 байт. Index - номер датчика с 1, по месту в DeviceBlockPyronix; не передаётся.
    /// </summary>
    public class DeviceBlockPyronixSensor
    {
        /// <summary>
        /// Three single-byte fields plus the nested loop block; with the 5-byte loop block named in
        /// the summary, this gives 8.
        /// </summary>
        public const int TOTAL_SIZE = 3 + DeviceBlockShl.TOTAL_SIZE;

        private int _index;
        private byte _pyroCategory;
        private byte _pyroType;
        private byte _reserved;
        private DeviceBlockShl _shl;
        //-----------------------------------------------------------------------------------
        [XmlIgnore]
        public int Index
        {
            get { return _index; }
            set { _index = value; }
        }
        //-----------------------------------------------------------------------------------
        public byte PyroCategory
        {
            get { return _pyroCategory; }
            set { _pyroCategory = value; }
        }
        //-----------------------------------------------------------------------------------
        public byte PyroType
        {
            get { return _pyroType; }
            set { _pyroType = value; }
        }
        //-----------------------------------------------------------------------------------
        public byte Reserved
        {
            get { return _reserved; }
            set { _reserved = value; }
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
        public DeviceBlockPyronixSensor()
        {
            // Shl is created before Factory because Factory resets it through Shl.Factory.
            Shl = new DeviceBlockShl();
            Factory();
        }
        //-----------------------------------------------------------------------------------
        public void Factory()
        {
            PyroCategory = 0;
            PyroType = 0;
            Reserved = 0;
            Shl.Factory();
        }
        //-----------------------------------------------------------------------------------
        private byte[] Read()
        {
            ByteList bl = new ByteList();

            bl.AddByte8(PyroCategory);
            bl.AddByte8(PyroType);
            bl.AddByte8(Reserved);
            // The loop block starts at offset 3, after the three single bytes. Its length is
            // bounded by DeviceBlockShl.TOTAL_SIZE through AddBufferLimited, which keeps this
            // record at TOTAL_SIZE.
            bl.AddBufferLimited(Shl.Buffer, DeviceBlockShl.TOTAL_SIZE);

            return bl.Buffer;
        }
        //-----------------------------------------------------------------------------------
        private void Write(byte[] buffer)
        {
            ByteList bl = new ByteList(buffer);

            PyroCategory = bl.GetByte8();
            PyroType = bl.GetByte8();
            Reserved = bl.GetByte8();
            // The order mirrors Read: the next DeviceBlockShl.TOTAL_SIZE bytes after the third
            // byte are handed to the loop block's own setter, which parses them.
            Shl.Buffer = bl.GetBuffer(DeviceBlockShl.TOTAL_SIZE);
        }
    }
}
