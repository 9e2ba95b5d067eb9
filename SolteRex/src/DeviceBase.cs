namespace SolteRex
{
    /// <summary>
    /// Прибор с конфигурацией: окна, которым нужны только блоки конфигурации (например, режим работы
    /// выхода), берут модель прибора через этот интерфейс.
    /// </summary>
    public interface DeviceBase
    {
        MirevelDeviceConfig Config { get; }
    }

    public partial class MirevelDeviceModel : DeviceBase
    {
    }
}
