/*
 * Service request 0xC4 for the Touch Memory key at the power unit reader. Read is not overridden,
 * so the request carries no data, and Write stores an 8-byte answer into Key.
 */
using System;

namespace SolteRex
{
    //***********************************************************************************
    /// <summary>
    ///  Ключ Touch Memory, приложенный к считывателю блока питания: ответ - 8 байт ключа
    ///  (все 0xFF - ключа нет).
    /// </summary>
    public class MirevelServiceBlockGetTm2 : MirevelServiceBlockBase
    {
        private DallasRomId _key;

        //-----------------------------------------------------------------------------------
        public DallasRomId Key
        {
            get { return _key; }
            set { _key = value; }
        }
        //-----------------------------------------------------------------------------------
        public MirevelServiceBlockGetTm2()
            : base(0xC4)
        {
            Key = new DallasRomId();
        }
        //-----------------------------------------------------------------------------------
        protected override bool Write(byte[] buffer)
        {
            // Any other length, including an empty answer, leaves Key unchanged and returns false.
            // An all-0xFF answer still passes and means no key.
            if (buffer.Length != 8)
                return false;

            Key.Buffer = buffer;
            return true;
        }
    }
}
