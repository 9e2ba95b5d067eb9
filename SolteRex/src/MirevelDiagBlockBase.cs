using System;
using System.Collections.Generic;

namespace SolteRex
{
    //***********************************************************************************
    /// <summary>
    ///  Диагностический блок прибора: текущее состояние, которое прибор отдает по команде
    ///  чтения диагностики (MirevelDeviceConnect.ReadDiag). Блок только читается.
    ///  Read() дает данные запроса (null - без данных), Write(buffer) разбирает ответ в поля.
    ///  Запрос: смещение и длина (по 2 байта LE), затем данные Read(); ответ - байты блока
    ///  с этого смещения. Блок больше PART_SIZE можно читать частями (DiagGetPartialParts).
    /// </summary>
    public abstract class MirevelDiagBlockBase
    {
        public const int PART_SIZE = 256;

        // Размер ответа и команда чтения каждого блока. Команды 0xB0-0xC2: коды блоков
        // конфигурации заняли 0x20-0xAF, команды канала 0x01-0x02.
        private static readonly Dictionary<MirevelDiagBlockTyp, Tuple<int, int>> _table = new Dictionary<MirevelDiagBlockTyp, Tuple<int, int>>
        {
            { MirevelDiagBlockTyp.Rielta, Tuple.Create(MirevelDiagBlockRieltaBase.TOTAL_SIZE, 0xB0) },
            { MirevelDiagBlockTyp.Rielta2, Tuple.Create(MirevelDiagBlockRieltaBase.TOTAL_SIZE, 0xB1) },
            { MirevelDiagBlockTyp.Rielta3, Tuple.Create(MirevelDiagBlockRieltaBase.TOTAL_SIZE, 0xB2) },
            { MirevelDiagBlockTyp.Rielta4, Tuple.Create(MirevelDiagBlockRieltaBase.TOTAL_SIZE, 0xB3) },
            { MirevelDiagBlockTyp.Rielta5_Ze, Tuple.Create(MirevelDiagBlockRieltaBase.TOTAL_SIZE, 0xB4) },
            { MirevelDiagBlockTyp.Tamper, Tuple.Create(2, 0xB5) },
            { MirevelDiagBlockTyp.Touch, Tuple.Create(9, 0xB6) },
            { MirevelDiagBlockTyp.DiagEth, Tuple.Create(27, 0xB7) },
            { MirevelDiagBlockTyp.DiagWiFi, Tuple.Create(28, 0xB8) },
            { MirevelDiagBlockTyp.Modem1, Tuple.Create(MirevelDiagBlockModem.TOTAL_SIZE, 0xB9) },
            { MirevelDiagBlockTyp.Modem2, Tuple.Create(MirevelDiagBlockModem.TOTAL_SIZE, 0xBA) },
            { MirevelDiagBlockTyp.Balance, Tuple.Create(MirevelDiagBlockBalance.TOTAL_SIZE, 0xBB) },
            { MirevelDiagBlockTyp.Rcd, Tuple.Create(MirevelDiagBlockRcd.RAZDEL_COUNT, 0xBC) },
            { MirevelDiagBlockTyp.Shls, Tuple.Create(MirevelDiagBlockShls.TOTAL_SIZE, 0xBD) },
            { MirevelDiagBlockTyp.Outputs, Tuple.Create(MirevelDiagBlockOutputs.OUTPUTS_COUNT, 0xBE) },
            { MirevelDiagBlockTyp.Power, Tuple.Create(8, 0xBF) },
            { MirevelDiagBlockTyp.Temp, Tuple.Create(2, 0xC0) },
            { MirevelDiagBlockTyp.ExDs18, Tuple.Create(2 * MirevelDiagBlockExDs18.SENSORS_COUNT, 0xC1) },
            { MirevelDiagBlockTyp.TelemEx, Tuple.Create(4 * MirevelDiagBlockTelemEx.CHANNELS_COUNT, 0xC2) },
        };

        private readonly MirevelDiagBlockTyp _typ;
        private readonly byte[] _buffer;    // ответ, собранный из частей

        //-----------------------------------------------------------------------------------
        public MirevelDiagBlockTyp Typ
        {
            get { return _typ; }
        }
        //-----------------------------------------------------------------------------------
        public int Size
        {
            get { return _table[_typ].Item1; }
        }
        //-----------------------------------------------------------------------------------
        public int CmdRead
        {
            get { return _table[_typ].Item2; }
        }
        //-----------------------------------------------------------------------------------
        /// <summary>
        /// Блок хотя бы раз прочитан с прибора: до этого его поля - значения по умолчанию.
        /// </summary>
        public bool IsReadAtLeastOnce { get; set; }
        //-----------------------------------------------------------------------------------
        protected MirevelDiagBlockBase(MirevelDiagBlockTyp typ)
        {
            _typ = typ;
            _buffer = new byte[Size];
            IsReadAtLeastOnce = false;
        }
        //-----------------------------------------------------------------------------------
        /// <summary>
        /// Число частей по PART_SIZE байт, на которые делится блок при чтении по частям.
        /// </summary>
        public int DiagGetPartialParts()
        {
            return (Size + PART_SIZE - 1) / PART_SIZE;
        }
        //-----------------------------------------------------------------------------------
        /// <summary>
        /// Данные запроса чтения (после смещения и длины); null - без данных.
        /// </summary>
        public byte[] ToBuffer()
        {
            return Read();
        }
        //-----------------------------------------------------------------------------------
        /// <summary>
        /// Разобрать ответ: part -1 - весь блок (длина должна быть Size), иначе часть part
        /// ложится на свое место поверх прежнего ответа. false - длина не та.
        /// </summary>
        public bool FromBuffer(byte[] buffer, int part = -1)
        {
            int offset = part < 0 ? 0 : part * PART_SIZE;
            int length = part < 0 ? Size : Math.Min(PART_SIZE, Size - offset);
            if (buffer == null || buffer.Length != length)
                return false;

            Array.Copy(buffer, 0, _buffer, offset, length);
            if (!Write(Mem.Clone(_buffer)))
                return false;

            IsReadAtLeastOnce = true;
            return true;
        }
        //-----------------------------------------------------------------------------------
        protected virtual byte[] Read()
        {
            return null;
        }
        //-----------------------------------------------------------------------------------
        protected virtual bool Write(byte[] buffer)
        {
            return true;
        }
    }
}
