namespace SolteRex
{
    //***********************************************************************************
    /// <summary>
    /// Контроль присутствия.
    /// No field of it is edited: the block is kept whole (DeviceBlockReserved), 16 bytes.
    /// </summary>
    public class DeviceBlockPresence : DeviceBlockReserved
    {
        public DeviceBlockPresence() : base(DeviceBlockBaseTyp.Presence) { }
    }
}
