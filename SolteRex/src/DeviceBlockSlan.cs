namespace SolteRex
{
    //***********************************************************************************
    /// <summary>
    /// Настройки радиодатчиков Slan: шлейфы 32 датчиков по 5 байт, 160 байт. Тип датчика - тип его
    /// шлейфа.
    /// </summary>
    public class DeviceBlockSlan : DeviceBlockSensors<DeviceBlockShl>
    {
        private const int SENSORS_COUNT = 32;
        //-----------------------------------------------------------------------------------
        public DeviceBlockSlan()
            : base(SENSORS_COUNT, DeviceBlockShl.TOTAL_SIZE)
        {
            Factory();
        }
    }
}
