/*
 * Keeps a single flag byte for the GSM device block and converts it to and from a one-byte buffer
 * through the Buffer property. Bits 0 and 1 of that byte each describe one antenna.
 * IsAntennaExternalGet reads those bits one at a time, and IsAntennaExternalSet changes one
 * without touching the other six. Factory, called by the constructor, clears every bit.
 */
using System;
using System.Windows.Controls;
using System.Xml.Serialization;

namespace SolteRex
{
    //***********************************************************************************
    /// <summary>
    /// Параметры GSM устройства. 
    /// </summary>
    public class DeviceBlockSgsm : ModuleNotifyBase
    {
        private byte _sgsmFlags;
        //-----------------------------------------------------------------------------------
        public byte SgsmFlags
        {
            get { return _sgsmFlags; }
            set { _sgsmFlags = value; }
        }
        //-----------------------------------------------------------------------------------
        [XmlIgnore]
        public byte[] Buffer
        {
            get { return Read(); }
            set { Write(value); }
        }
        //-----------------------------------------------------------------------------------
        public DeviceBlockSgsm()
            : base()
        {
            Factory();
        }
        //-----------------------------------------------------------------------------------
        public void Factory()
        {
            SgsmFlags = 0;
        }
        //-----------------------------------------------------------------------------------
        private byte[] Read()
        {
            ByteList bl = new ByteList();

            bl.AddByte8 (SgsmFlags);
            
            return bl.Buffer;
        }
        //-----------------------------------------------------------------------------------
        private void Write(byte[] buffer)
        {
            ByteList bl = new ByteList(buffer);

            SgsmFlags = bl.GetByte8();
        }
        //-----------------------------------------------------------------------------------
        //true - маячок внешняя;
        //false - маячок внутренняя
        public bool IsAntennaExternalGet(int antIndex)
        {
            // Only indexes 0 and 1 map to bits; any other index yields false. Example: SgsmFlags
            // 0x02 gives false for index 0 and true for index 1.
            return (antIndex == 0) || (antIndex == 1) 
                    ? ((SgsmFlags & (1 << antIndex)) != 0 ? true : false) 
                    : false;
        }
        //-----------------------------------------------------------------------------------
        //true - маячок внешняя;
        //false - маячок внутренняя
        public void IsAntennaExternalSet(int antIndex, bool antIsExt)
        {
            // Indexes other than 0 and 1 are ignored. Setting ORs in the mask, so index 1 on 0x00
            // gives 0x02. Clearing ANDs with the inverted mask: for index 0 that mask is 0xFE, so
            // 0x03 becomes 0x02.
            if (antIndex == 0 || antIndex == 1)
            {
                if (antIsExt)
                    SgsmFlags |= (byte)(1 << antIndex);
                else
                    SgsmFlags &= (byte)~(1 << antIndex);
            }
        }
	}
}
