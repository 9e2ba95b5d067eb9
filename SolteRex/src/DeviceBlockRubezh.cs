/*
 * Holds one type-mask byte for each of 256 zones and converts it to and from a flat 256-byte
 * buffer. The constructor resets the mask to factory values. Read emits the mask limited to 256
 * bytes, and Write replaces the mask with the next 256 bytes of the incoming buffer.
 */
using System;
using System.Xml.Serialization;

namespace SolteRex
{
    //***********************************************************************************
    /// <summary>
    /// Параметры интерфейса "Рубеж": маска типов 256 зон, по байту на зону, 256 байт.
    /// </summary>
    public class DeviceBlockRubezh : ModuleNotifyBase
    {
        private const int ZONE_COUNT = 256;

        private byte[] _maskTypeZone;
        //-----------------------------------------------------------------------------------
        public byte[] MaskTypeZone
        {
            get { return _maskTypeZone; }
            set { _maskTypeZone = value; }
        }
        //-----------------------------------------------------------------------------------
        [XmlIgnore]
        public byte[] Buffer
        {
            // Recomputed on every get, while XML stores MaskTypeZone itself.
            get { return Read(); }
            set { Write(value); }
        }
        //-----------------------------------------------------------------------------------
        public DeviceBlockRubezh()
            : base()
        {
            Factory();
        }
        //-----------------------------------------------------------------------------------
        public void Factory()
        {
            // A fresh array replaces any old one, so after a factory reset the mask is never null
            // and every zone byte is zero.
            MaskTypeZone = new byte[ZONE_COUNT];
        }
        //-----------------------------------------------------------------------------------
        private byte[] Read()
        {
            ByteList bl = new ByteList();

            // Маска из старого файла может быть короче: недостающие зоны уходят нулями.
            bl.AddBufferLimited(MaskTypeZone, ZONE_COUNT);

            return bl.Buffer;
        }
        //-----------------------------------------------------------------------------------
        private void Write(byte[] buffer)
        {
            ByteList bl = new ByteList(buffer);

            // The property is reassigned from the buffer's next 256 bytes rather than filled in
            // place.
            MaskTypeZone = bl.GetBuffer(ZONE_COUNT);
        }
    }
}
