namespace SolteRex
{
    //***********************************************************************************
    /// <summary>
    ///  Состояние тампера через сервисный запрос: ответ ложится в MirevelDiagBlockTamper.
    /// </summary>
    public class MirevelServiceBlockGetTamperDiag : MirevelServiceBlockGetDiag
    {
        public MirevelServiceBlockGetTamperDiag(MirevelDiagBlockTamper diagTamper)
            : base(0xC5, diagTamper)
        {
        }
    }
}
