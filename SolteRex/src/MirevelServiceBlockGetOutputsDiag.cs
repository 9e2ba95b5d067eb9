namespace SolteRex
{
    //***********************************************************************************
    /// <summary>
    ///  Состояние выходов через сервисный запрос: ответ ложится в MirevelDiagBlockOutputs.
    /// </summary>
    public class MirevelServiceBlockGetOutputsDiag : MirevelServiceBlockGetDiag
    {
        public MirevelServiceBlockGetOutputsDiag(MirevelDiagBlockOutputs diagOutputs)
            : base(0xC7, diagOutputs)
        {
        }
    }
}
