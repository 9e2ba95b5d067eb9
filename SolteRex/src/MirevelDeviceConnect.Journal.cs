using System;

namespace SolteRex
{
    /// <summary>
    /// Журнал, диагностика и сервисные запросы прибора. Команды 0xB0-0xCA (коды блоков
    /// конфигурации заняли 0x20-0xAF): чтение диагностических блоков - MirevelDiagBlockBase,
    /// сервисные - MirevelServiceBlockBase, журнал - CMD_JOURNAL_*.
    /// </summary>
    public partial class MirevelDeviceConnect
    {
        const int CMD_JOURNAL_COUNT = 0xC8; // данные: банк; ответ: число записей (2 байта LE)
        const int CMD_JOURNAL_READ = 0xC9;  // данные: банк, номер первой записи (2 байта LE), число записей; ответ: записи
        const int CMD_JOURNAL_CLEAR = 0xCA; // данные: банк

        /// <summary>
        /// Прочитать диагностический блок (или его часть part из DiagGetPartialParts, -1 -
        /// целиком) прибора с адресом RS-485 adr: смещение и длина (по 2 байта LE), затем
        /// данные запроса блока.
        /// </summary>
        public bool ReadDiag(int adr, ref MirevelDiagBlockBase block, int part = -1)
        {
            int offset = part < 0 ? 0 : part * MirevelDiagBlockBase.PART_SIZE;
            int length = part < 0 ? block.Size : Math.Min(MirevelDiagBlockBase.PART_SIZE, block.Size - offset);

            var bl = new ByteList();
            bl.AddByte16((ushort)offset);
            bl.AddByte16((ushort)length);
            byte[] request = block.ToBuffer();
            if (request != null) bl.AddBuffer(request);

            byte[] payload = Exchange(adr, block.CmdRead, bl.Buffer, 0);
            if (payload == null) return false;
            if (!block.FromBuffer(payload, part))
            {
                LastError = new ModuleError(ModuleErrorCode.Exception, "ошибка длины принятого пакета " + payload.Length.ToStringEx());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Сервисный запрос: ответа ждать до timeoutMs мс.
        /// </summary>
        public bool ReadService(int adr, ref MirevelServiceBlockBase block, int timeoutMs)
        {
            byte[] payload = Exchange(adr, block.Cmd, block.ToBuffer(), timeoutMs);
            if (payload == null) return false;
            if (!block.FromBuffer(payload))
            {
                LastError = new ModuleError(ModuleErrorCode.Exception, "ошибка длины принятого пакета " + payload.Length.ToStringEx());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Значения каналов телеметрии Easy самого прибора.
        /// </summary>
        public bool GetTelemExDiag(ref MirevelDiagBlockTelemEx diag)
        {
            MirevelDiagBlockBase block = diag;
            return ReadDiag(0, ref block);
        }

        /// <summary>
        /// Число записей в банке журнала.
        /// </summary>
        public bool JournalCountGet(int adr, byte bank, out int count)
        {
            count = 0;
            byte[] payload = Answer(adr, CMD_JOURNAL_COUNT, new byte[] { bank }, 2);
            if (payload == null) return false;
            count = new ByteList(payload).GetByte16(Endianess.Little);
            return true;
        }

        /// <summary>
        /// count записей банка с номера index (0 - самая старая): count * Journal.RECORD_SIZE
        /// байт; null - ошибка (LastError).
        /// </summary>
        public byte[] JournalRead(int adr, byte bank, int index, int count)
        {
            var bl = new ByteList();
            bl.AddByte8(bank);
            bl.AddByte16((ushort)index);
            bl.AddByte8((byte)count);
            return Answer(adr, CMD_JOURNAL_READ, bl.Buffer, count * Journal.RECORD_SIZE);
        }

        /// <summary>
        /// Очистить банк журнала.
        /// </summary>
        public bool JournalClear(int adr, byte bank)
        {
            return Exchange(adr, CMD_JOURNAL_CLEAR, new byte[] { bank }, 0) != null;
        }
    }
}
