/*
 * Converts two delivery phone numbers between the string array kept in the saved configuration and
 * the 48-byte device form. Buffer is the only bridge between the two: its getter builds the bytes
 * through Read and its setter parses them through Write. XmlIgnore keeps Buffer out of the XML, so
 * the XML holds Phones alone.
 */
using System;
using System.Xml.Serialization;

namespace SolteRex
{
    //***********************************************************************************
    /// <summary>
    /// Настройки ContactID по телефонной линии: два телефона доставки по 24 байта (до 23 символов),
    /// 48 байт.
    /// </summary>
    public class DeviceBlockPstn : ModuleNotifyBase
    {
        private const int PHONE_COUNT = 2;
        private const int PHONE_SIZE = 24;

        private string[] _phones;
        //-----------------------------------------------------------------------------------
        public string[] Phones
        {
            get { return _phones; }
            set { _phones = value; }
        }
        //-----------------------------------------------------------------------------------
        [XmlIgnore]
        public byte[] Buffer
        {
            get { return Read(); }
            set { Write(value); }
        }
        //-----------------------------------------------------------------------------------
        public DeviceBlockPstn()
            : base()
        {
            // The array must exist before Factory runs, because Factory fills its slots and does
            // not allocate them.
            Phones = new string[PHONE_COUNT];
            Factory();
        }
        //-----------------------------------------------------------------------------------
        public void Factory()
        {
            for (int i = 0; i < PHONE_COUNT; i++)
                Phones[i] = "";
        }
        //-----------------------------------------------------------------------------------
        private byte[] Read()
        {
            ByteList bl = new ByteList();

            // Each phone takes a fixed PHONE_SIZE field, so the second number starts at byte 24
            // and the result is 2 × 24 = 48 bytes.
            for (int i = 0; i < PHONE_COUNT; i++)
                bl.AddString(Phones[i], PHONE_SIZE);

            return bl.Buffer;
        }
        //-----------------------------------------------------------------------------------
        private void Write(byte[] buffer)
        {
            ByteList bl = new ByteList(buffer);

            // Fields are taken in the same order and widths that Read writes them, and they fill
            // the existing array in place.
            for (int i = 0; i < PHONE_COUNT; i++)
                Phones[i] = bl.GetString(PHONE_SIZE, null);
        }
    }
}
