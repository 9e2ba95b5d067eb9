namespace SolteRex
{
    //***********************************************************************************
    /// <summary>
    ///  Состояние через сервисный запрос (у приборов, которые не отдают его командой
    ///  диагностики): ответ - байты диагностического блока, которые ложатся в него.
    /// </summary>
    public abstract class MirevelServiceBlockGetDiag : MirevelServiceBlockBase
    {
        private readonly MirevelDiagBlockBase _diag;

        //-----------------------------------------------------------------------------------
        protected MirevelServiceBlockGetDiag(int cmd, MirevelDiagBlockBase diag)
            : base(cmd)
        {
            _diag = diag;
        }
        //-----------------------------------------------------------------------------------
        protected override bool Write(byte[] buffer)
        {
            return _diag.FromBuffer(buffer);
        }
    }
}
