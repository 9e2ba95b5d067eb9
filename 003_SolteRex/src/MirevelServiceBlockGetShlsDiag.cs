using System;

namespace SolteRex
{
    //***********************************************************************************
    /// <summary>
    ///  Состояние шлейфов через сервисный запрос (у приборов, которые не отдают его командой
    ///  диагностики): ответ - байты диагностического блока MirevelDiagBlockShls, которые
    ///  ложатся в него.
    /// </summary>
    public class MirevelServiceBlockGetShlsDiag : MirevelServiceBlockBase
    {
        private readonly MirevelDiagBlockShls _diagShls;

        //-----------------------------------------------------------------------------------
        public MirevelServiceBlockGetShlsDiag(MirevelDiagBlockShls diagShls)
            : base(0xC6)
        {
            _diagShls = diagShls;
        }
        //-----------------------------------------------------------------------------------
        protected override bool Write(byte[] buffer)
        {
            return _diagShls.FromBuffer(buffer);
        }
    }
}
