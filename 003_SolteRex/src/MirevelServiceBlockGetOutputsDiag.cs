using System;

namespace SolteRex
{
    //***********************************************************************************
    /// <summary>
    ///  Состояние выходов через сервисный запрос (у приборов, которые не отдают его командой
    ///  диагностики): ответ - байты диагностического блока MirevelDiagBlockOutputs, которые
    ///  ложатся в него.
    /// </summary>
    public class MirevelServiceBlockGetOutputsDiag : MirevelServiceBlockBase
    {
        private readonly MirevelDiagBlockOutputs _diagOutputs;

        //-----------------------------------------------------------------------------------
        public MirevelServiceBlockGetOutputsDiag(MirevelDiagBlockOutputs diagOutputs)
            : base(0xC7)
        {
            _diagOutputs = diagOutputs;
        }
        //-----------------------------------------------------------------------------------
        protected override bool Write(byte[] buffer)
        {
            return _diagOutputs.FromBuffer(buffer);
        }
    }
}
