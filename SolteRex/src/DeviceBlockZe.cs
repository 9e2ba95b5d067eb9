/*
 * Holds the settings of 15 RS-485 zone expanders, each a 58-byte record, and joins them into one
 * 870-byte image. ZeDevice packs an 8-byte header and ten 5-byte loop records, while DeviceBlockZe
 * only concatenates or slices these records in array order. Each ZeDevice keeps its loops' system
 * numbers in step with its start index: setting either IndexInt or Shls renumbers the loops, so
 * the two may be assigned in any order. The Buffer properties run the private Read and Write
 * methods.
 */
using System;
using System.Xml.Serialization;

namespace SolteRex
{
    //***********************************************************************************
    /// <summary>
    /// Расширитель зон Ze на линии RS-485. Layout: адрес RS-485 (0 - не подключён), флаги (бит 2 -
    /// ожидание пожара, бит 3 - тампер), раздел ТМ (255 - не задан), номер первого шлейфа в системе
    /// (2 байта), полные номера выходов L, D, R (0 - не назначен), 10 шлейфов по 5 байт: 58 байт.
    /// </summary>
    public class ZeDevice
    {
        private const int SHLS_COUNT = 10;
        /// <summary>
        /// 8 header bytes (address, flags, partition, 2-byte start index, outputs L, D, R) plus ten
        /// loop records; with 5-byte loops this is 8 + 50 = 58.
        /// </summary>
        public const int TOTAL_SIZE = 8 + SHLS_COUNT * DeviceBlockShl.TOTAL_SIZE;

        private byte _zeAdr485;
        private byte _zeFlags;
        private byte _zeRazTm;
        private int _indexInt;
        private byte _out2RIdxL;
        private byte _out2RIdxD;
        private byte _out2RIdxR;
        private DeviceBlockShl[] _shls;
        //-----------------------------------------------------------------------------------
        public byte ZeAdr485
        {
            get { return _zeAdr485; }
            set { _zeAdr485 = value; }
        }
        //-----------------------------------------------------------------------------------
        public byte ZeFlags
        {
            get { return _zeFlags; }
            set { _zeFlags = value; }
        }
        //-----------------------------------------------------------------------------------
        public byte ZeRazTm
        {
            get { return _zeRazTm; }
            set { _zeRazTm = value; }
        }
        //-----------------------------------------------------------------------------------
        public int IndexInt
        {
            get { return _indexInt; }
            set { _indexInt = value; StampIndexes(); }
        }
        //-----------------------------------------------------------------------------------
        public byte Out2RIdxL
        {
            get { return _out2RIdxL; }
            set { _out2RIdxL = value; }
        }
        //-----------------------------------------------------------------------------------
        public byte Out2RIdxD
        {
            get { return _out2RIdxD; }
            set { _out2RIdxD = value; }
        }
        //-----------------------------------------------------------------------------------
        public byte Out2RIdxR
        {
            get { return _out2RIdxR; }
            set { _out2RIdxR = value; }
        }
        //-----------------------------------------------------------------------------------
        public DeviceBlockShl[] Shls
        {
            get { return _shls; }
            set { _shls = value; StampIndexes(); }
        }
        //-----------------------------------------------------------------------------------
        // The loops' system numbers follow the start index, as in DeviceBlockShls.
        private void StampIndexes()
        {
            // With no loop array there is nothing to number; IndexInt is still stored and is
            // applied once Shls is assigned.
            if (_shls == null)
                return;

            // Loop i is numbered IndexInt + i + 1, so a start index of 20 gives loops 21 to 30;
            // the count comes from the array itself, not from SHLS_COUNT.
            for (int i = 0; i < _shls.Length; i++)
                _shls[i].Index = _indexInt + i + 1;
        }
        //-----------------------------------------------------------------------------------
        [XmlIgnore]
        public byte[] Buffer
        {
            // Each get builds a fresh image from the current fields and each set parses straight
            // into them; XmlIgnore keeps this byte form out of XML, where the fields travel
            // through their own properties.
            get { return Read(); }
            set { Write(value); }
        }
        //-----------------------------------------------------------------------------------
        public ZeDevice()
        {
            // The loops are created and assigned through Shls before Factory runs, so Factory's
            // IndexInt = 0 already numbers them 1 to 10.
            DeviceBlockShl[] shls = new DeviceBlockShl[SHLS_COUNT];
            for (int i = 0; i < SHLS_COUNT; i++)
                shls[i] = new DeviceBlockShl();
            Shls = shls;
            Factory();
        }
        //-----------------------------------------------------------------------------------
        public void Factory()
        {
            ZeAdr485 = 0;
            ZeFlags = 0;
            // 255 marks the partition as not set, as the RS-485 address 0 above marks the expander
            // as not connected.
            ZeRazTm = 255;
            IndexInt = 0;
            Out2RIdxL = 0;
            Out2RIdxD = 0;
            Out2RIdxR = 0;
            for (int i = 0; i < SHLS_COUNT; i++)
                Shls[i].Factory();
        }
        //-----------------------------------------------------------------------------------
        private byte[] Read()
        {
            ByteList bl = new ByteList();

            bl.AddByte8(ZeAdr485);
            bl.AddByte8(ZeFlags);
            bl.AddByte8(ZeRazTm);
            // The cast keeps only the low 16 bits of IndexInt, sent little-endian: a start index
            // of 300 (0x012C) goes out as 0x2C, 0x01.
            bl.AddByte16((ushort)IndexInt, Endianess.Little);
            bl.AddByte8(Out2RIdxL);
            bl.AddByte8(Out2RIdxD);
            bl.AddByte8(Out2RIdxR);
            for (int i = 0; i < SHLS_COUNT; i++)
                bl.AddBufferLimited(Shls[i].Buffer, DeviceBlockShl.TOTAL_SIZE);

            return bl.Buffer;
        }
        //-----------------------------------------------------------------------------------
        private void Write(byte[] buffer)
        {
            ByteList bl = new ByteList(buffer);

            ZeAdr485 = bl.GetByte8();
            ZeFlags = bl.GetByte8();
            ZeRazTm = bl.GetByte8();
            // Setting IndexInt here renumbers the existing loops before their records are refilled
            // below.
            IndexInt = bl.GetByte16(Endianess.Little);
            Out2RIdxL = bl.GetByte8();
            Out2RIdxD = bl.GetByte8();
            Out2RIdxR = bl.GetByte8();
            for (int i = 0; i < SHLS_COUNT; i++)
                Shls[i].Buffer = bl.GetBuffer(DeviceBlockShl.TOTAL_SIZE);
        }
    }

    //***********************************************************************************
    /// <summary>
    /// Расширители зон Ze: 15 устройств (адреса RS-485 1-15) по 58 байт, 870 байт.
    /// </summary>
    public class DeviceBlockZe : ModuleNotifyBase
    {
        private const int ZE_COUNT = 15;

        private ZeDevice[] _zes;
        //-----------------------------------------------------------------------------------
        public ZeDevice[] Zes
        {
            get { return _zes; }
            set { _zes = value; }
        }
        //-----------------------------------------------------------------------------------
        [XmlIgnore]
        public byte[] Buffer
        {
            get { return Read(); }
            set { Write(value); }
        }
        //-----------------------------------------------------------------------------------
        public DeviceBlockZe()
            : base()
        {
            // All 15 records are created up front, so Factory, Read and Write can index every slot
            // without null checks.
            Zes = new ZeDevice[ZE_COUNT];
            for (int i = 0; i < ZE_COUNT; i++)
                Zes[i] = new ZeDevice();
        }
        //-----------------------------------------------------------------------------------
        public void Factory()
        {
            // Each record resets to its own defaults, including start index 0, so after this every
            // expander numbers its loops 1 to 10.
            for (int i = 0; i < ZE_COUNT; i++)
                Zes[i].Factory();
        }
        //-----------------------------------------------------------------------------------
        private byte[] Read()
        {
            ByteList bl = new ByteList();

            // Records are joined back to back in array order, giving 15 × 58 = 870 bytes.
            for (int i = 0; i < ZE_COUNT; i++)
                bl.AddBuffer(Zes[i].Buffer);

            return bl.Buffer;
        }
        //-----------------------------------------------------------------------------------
        private void Write(byte[] buffer)
        {
            ByteList bl = new ByteList(buffer);

            for (int i = 0; i < ZE_COUNT; i++)
                Zes[i].Buffer = bl.GetBuffer(ZeDevice.TOTAL_SIZE);
        }
    }
}
