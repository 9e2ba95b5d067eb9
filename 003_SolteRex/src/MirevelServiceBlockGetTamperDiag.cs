using System;

namespace SolteRex
{
    //***********************************************************************************
    /// <summary>
    ///  Состояние тампера через сервисный запрос (у приборов, которые не отдают его командой
    ///  диагностики): ответ - байты диагностического блока MirevelDiagBlockTamper, которые
    ///  ложатся в него.
    /// </summary>
    public class MirevelServiceBlockGetTamperDiag : MirevelServiceBlockBase
    {
        private readonly MirevelDiagBlockTamper _diagTamper;

        //-----------------------------------------------------------------------------------
        public MirevelServiceBlockGetTamperDiag(MirevelDiagBlockTamper diagTamper)
            : base(0xC5)
        {
            _diagTamper = diagTamper;
        }
        //-----------------------------------------------------------------------------------
        protected override bool Write(byte[] buffer)
        {
            return _diagTamper.FromBuffer(buffer);
        }
    }
}
