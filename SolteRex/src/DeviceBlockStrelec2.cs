/*
 * Wraps the single address byte of the module block, with Buffer converting it to and from a
 * one-byte array through Read and Write. Factory, run from the constructor, sets the address to 1.
 * Write takes just the first byte of whatever buffer it is given.
 */
using System;
using System.Xml.Serialization;

namespace SolteRex
{
    //***********************************************************************************
    /// <summary>
    /// Параметры модуля Стрелец-2. 
    /// </summary>
    public class DeviceBlockStrelec2 : ModuleNotifyBase
    {
        private byte _adrUSI;
        //-----------------------------------------------------------------------------------
        public byte AdrUSI
        {
            get { return _adrUSI; }
            set { _adrUSI = value; }
        }
        //-----------------------------------------------------------------------------------
        [XmlIgnore]
        public byte[] Buffer
        {
            get { return Read(); }
            set { Write(value); }
        }
        //-----------------------------------------------------------------------------------
        public DeviceBlockStrelec2()
            : base()
        {
            Factory();
        }
        //-----------------------------------------------------------------------------------
        public void Factory()
        {
            AdrUSI = 1;
        }
        //-----------------------------------------------------------------------------------
        private byte[] Read()
        {
            ByteList bl = new ByteList();

            // This one byte is the whole wire form, so reading Buffer yields the address alone.
            bl.AddByte8(AdrUSI);

            return bl.Buffer;
        }
        //-----------------------------------------------------------------------------------
        private void Write(byte[] buffer)
        {
            ByteList bl = new ByteList(buffer);

            AdrUSI = bl.GetByte8();
        }
    }
}
