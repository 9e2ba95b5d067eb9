namespace SolteRex
{
    //***********************************************************************************
    /// <summary>
    /// Параметры КТС (кнопки тревожной сигнализации).
    /// No field of it is edited: the block is kept whole (DeviceBlockReserved), 16 bytes.
    /// </summary>
    public class DeviceBlockKts : DeviceBlockReserved
    {
        public DeviceBlockKts() : base(DeviceBlockBaseTyp.Kts) { }
    }
}
