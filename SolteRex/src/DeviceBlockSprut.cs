/*
 * Carries three one-byte settings for the host controller block and converts them to and from a
 * three-byte buffer through the Buffer property. Read and Write use the same order, PINAdr, PAS,
 * SprutPartite, so a buffer taken from Buffer and assigned back restores the same values. The
 * constructor runs Factory, which sets all three to 1.
 */
using System;
using System.Xml.Serialization;

namespace SolteRex
{
    //***********************************************************************************
    /// <summary>
    /// Параметры "Хост-контроллера Спрут". 
    /// </summary>
    public class DeviceBlockSprut : ModuleNotifyBase
    {
        private byte         _pinAdr;
        private byte         _pasNum;
        private byte         _sprutPartite;
        //-----------------------------------------------------------------------------------
        public byte PINAdr
        {
            get { return _pinAdr; }
            set { _pinAdr = value; }
        }
        //-----------------------------------------------------------------------------------
        public byte PAS
        {
            get { return _pasNum; }
            set { _pasNum = value; }
        }
        //-----------------------------------------------------------------------------------
        public byte SprutPartite
        {
            get { return _sprutPartite; }
            set { _sprutPartite = value; }
        }
        //-----------------------------------------------------------------------------------
        [XmlIgnore]
        public byte[] Buffer
        {
            // Each get builds a new array from the current byte fields, and each set parses the
            // given array immediately. Editing a returned array therefore changes nothing until it
            // is assigned back.
            get { return Read(); }
            set { Write(value); }
        }
        //-----------------------------------------------------------------------------------
        public DeviceBlockSprut()
            : base()
        {
            Factory();
        }
        //-----------------------------------------------------------------------------------
        public void Factory()
        {
            PINAdr = 1;
            PAS = 1;
            SprutPartite = 1;
        }
        //-----------------------------------------------------------------------------------
        private byte[] Read()
        {
            ByteList bl = new ByteList();

            // Wire order: offset 0 is PINAdr, offset 1 is PAS and offset 2 is SprutPartite; Write
            // must read them back in this same order.
            bl.AddByte8(PINAdr);
            bl.AddByte8(PAS);
            bl.AddByte8(SprutPartite);            

            return bl.Buffer;
        }
        //-----------------------------------------------------------------------------------
        private void Write(byte[] buffer)
        {
            ByteList bl = new ByteList(buffer);

            PINAdr = bl.GetByte8();
            PAS = bl.GetByte8();
            SprutPartite = bl.GetByte8();
        }
    }
}
