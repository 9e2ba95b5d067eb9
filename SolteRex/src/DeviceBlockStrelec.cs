/*
 * Converts the "Strelec" partition table, 288 two-byte records, between objects and a 576-byte
 * image. Each DeviceBlockStrelecRaz packs its used flag and partition number through its Buffer
 * property. DeviceBlockStrelec concatenates the records in index order and splits an incoming
 * buffer back into 2-byte slices. Unlike the block classes derived from DeviceBlockBase, it
 * derives from ModuleNotifyBase, carries no version byte, and exposes Factory and Buffer as public
 * members instead of base-class overrides.
 */
using System;
using System.Xml.Serialization;

namespace SolteRex
{
    //***********************************************************************************
    /// <summary>
    /// Раздел системы "Стрелец": признак использования и номер раздела прибора: 2 байта.
    /// </summary>
    public class DeviceBlockStrelecRaz
    {
        /// <summary>
        /// Read emits exactly two bytes. The outer Write slices by this value, so the two must
        /// agree.
        /// </summary>
        public const int TOTAL_SIZE = 2;

        private bool _used;
        private byte _razM;
        //-----------------------------------------------------------------------------------
        public bool Used
        {
            get { return _used; }
            set { _used = value; }
        }
        //-----------------------------------------------------------------------------------
        public byte RazM
        {
            get { return _razM; }
            set { _razM = value; }
        }
        //-----------------------------------------------------------------------------------
        [XmlIgnore]
        public byte[] Buffer
        {
            get { return Read(); }
            set { Write(value); }
        }
        //-----------------------------------------------------------------------------------
        public void Factory()
        {
            Used = false;
            RazM = 0;
        }
        //-----------------------------------------------------------------------------------
        private byte[] Read()
        {
            ByteList bl = new ByteList();

            // Used is written as 1 or 0. On read, any nonzero byte counts as true.
            bl.AddByte8(Used ? (byte)1 : (byte)0);
            bl.AddByte8(RazM);

            return bl.Buffer;
        }
        //-----------------------------------------------------------------------------------
        private void Write(byte[] buffer)
        {
            ByteList bl = new ByteList(buffer);

            Used = bl.GetByte8() != 0;
            RazM = bl.GetByte8();
        }
    }

    //***********************************************************************************
    /// <summary>
    /// Разделы системы "Стрелец": 256 локальных (16 РРОП по 16), затем 32 глобальных, по 2 байта,
    /// 576 байт.
    /// </summary>
    public class DeviceBlockStrelec : ModuleNotifyBase
    {
        /// <summary>
        /// The table holds 256 local partitions (16 × 16) followed by 32 global ones, 288 in all.
        /// The global partitions start at index 256, and at 2 bytes each the image is 288 × 2 = 576
        /// bytes.
        /// </summary>
        private const int RAZ_COUNT = 256 + 32;

        private DeviceBlockStrelecRaz[] _razS;
        //-----------------------------------------------------------------------------------
        public DeviceBlockStrelecRaz[] RazS
        {
            get { return _razS; }
            set { _razS = value; }
        }
        //-----------------------------------------------------------------------------------
        [XmlIgnore]
        public byte[] Buffer
        {
            get { return Read(); }
            set { Write(value); }
        }
        //-----------------------------------------------------------------------------------
        public DeviceBlockStrelec()
            : base()
        {
            // Every slot is filled here, so Factory, Read and Write can index all RAZ_COUNT
            // entries. An array assigned through RazS must keep that length.
            RazS = new DeviceBlockStrelecRaz[RAZ_COUNT];
            for (int i = 0; i < RAZ_COUNT; i++)
                RazS[i] = new DeviceBlockStrelecRaz();
        }
        //-----------------------------------------------------------------------------------
        public void Factory()
        {
            for (int i = 0; i < RAZ_COUNT; i++)
                RazS[i].Factory();
        }
        //-----------------------------------------------------------------------------------
        private byte[] Read()
        {
            ByteList bl = new ByteList();

            for (int i = 0; i < RAZ_COUNT; i++)
                bl.AddBuffer(RazS[i].Buffer);

            return bl.Buffer;
        }
        //-----------------------------------------------------------------------------------
        private void Write(byte[] buffer)
        {
            ByteList bl = new ByteList(buffer);

            // Record i is taken from offset 2 × i. For example, the first global partition, index
            // 256, starts at byte 512.
            for (int i = 0; i < RAZ_COUNT; i++)
                RazS[i].Buffer = bl.GetBuffer(DeviceBlockStrelecRaz.TOTAL_SIZE);
        }
    }
}
