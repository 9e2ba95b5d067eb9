namespace SolteRex
{
    //***********************************************************************************
    /// <summary>
    /// Расписания.
    /// No field of it is edited: the block is kept whole (DeviceBlockReserved), 64 bytes.
    /// </summary>
    public class DeviceBlockSchedules : DeviceBlockReserved
    {
        public DeviceBlockSchedules() : base(DeviceBlockBaseTyp.Schedules) { }
    }
}
