using System;

namespace SolteRex
{
    //***********************************************************************************
    /// <summary>
    ///  Сервисный запрос к прибору (MirevelDeviceConnect.ReadService): команда с данными
    ///  Read() и разбор ответа Write(buffer). Сервисные команды выполняются дольше обычных,
    ///  поэтому вызывающий задает время ожидания ответа. Команды 0xC4-0xC7.
    /// </summary>
    public abstract class MirevelServiceBlockBase
    {
        private readonly int _cmd;

        //-----------------------------------------------------------------------------------
        public int Cmd
        {
            get { return _cmd; }
        }
        //-----------------------------------------------------------------------------------
        protected MirevelServiceBlockBase(int cmd)
        {
            _cmd = cmd;
        }
        //-----------------------------------------------------------------------------------
        /// <summary>
        /// Данные запроса; null - без данных.
        /// </summary>
        public byte[] ToBuffer()
        {
            return Read();
        }
        //-----------------------------------------------------------------------------------
        /// <summary>
        /// Разобрать ответ; false - ответ не той длины.
        /// </summary>
        public bool FromBuffer(byte[] buffer)
        {
            return Write(buffer);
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
