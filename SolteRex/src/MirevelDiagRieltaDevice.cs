/*
 * Parses one radio device's 8-byte diagnostic record through the write-only Buffer setter and
 * keeps the fields as plain properties. Five single bytes are read in order: physical address,
 * logical address, signal level, link quality and flags. The three reserved bytes are not read.
 * BadLevelCounter is never touched by parsing, so it keeps its count across later Buffer
 * assignments.
 */
using System;

namespace SolteRex
{
    //***********************************************************************************
    /// <summary>
    ///  Диагностика одного радиоустройства: физический адрес (255 - нет связи по RS-485
    ///  с расширителем), логический адрес, уровень сигнала (дБм), качество связи (у
    ///  расширителя зон бит 0 - корпус закрыт), признаки MirevelDiagBlockRieltaBase.FLAG_*,
    ///  3 резервных байта: 8 байт.
    /// </summary>
    public class MirevelDiagRieltaDevice
    {
        /// <summary>
        /// Record length on the wire; only the first five bytes are parsed.
        /// </summary>
        public const int TOTAL_SIZE = 8;

        private byte _adrPhy;
        private byte _adrLog;
        /// <summary>
        /// Signed, because the signal level in dBm is negative.
        /// </summary>
        private sbyte _rssi;
        private byte _lqi;
        private byte _flags;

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
        public sbyte Rssi
        {
            get { return _rssi; }
            set { _rssi = value; }
        }
        //-----------------------------------------------------------------------------------
        public byte Lqi
        {
            get { return _lqi; }
            set { _lqi = value; }
        }
        //-----------------------------------------------------------------------------------
        public byte Flags
        {
            get { return _flags; }
            set { _flags = value; }
        }
        //-----------------------------------------------------------------------------------
        /// <summary>
        /// Сколько циклов мониторинга уровень сигнала был плохим; считает монитор, не прибор.
        /// </summary>
        public int BadLevelCounter { get; set; }
        //-----------------------------------------------------------------------------------
        public byte[] Buffer
        {
            set
            {
                // Each GetByte8 call takes the next byte, so the order of the assignments below
                // must match the record layout.
                ByteList v = new ByteList(value);

                AdrPhy = v.GetByte8();
                AdrLog = v.GetByte8();
                // The cast reinterprets the raw byte as signed, so 0xC4 (196) becomes -60 dBm.
                Rssi = (sbyte)v.GetByte8();
                Lqi = v.GetByte8();
                Flags = v.GetByte8();
            }
        }
    }
}
