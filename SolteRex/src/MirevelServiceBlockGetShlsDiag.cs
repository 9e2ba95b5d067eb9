namespace SolteRex
{
    //***********************************************************************************
    /// <summary>
    ///  Состояние шлейфов через сервисный запрос: ответ ложится в MirevelDiagBlockShls.
    /// </summary>
    public class MirevelServiceBlockGetShlsDiag : MirevelServiceBlockGetDiag
    {
        public MirevelServiceBlockGetShlsDiag(MirevelDiagBlockShls diagShls)
            : base(0xC6, diagShls)
        {
        }
    }
}
