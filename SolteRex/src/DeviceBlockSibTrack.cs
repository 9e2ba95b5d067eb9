using System;

namespace SolteRex
{
    /// <summary>
    /// Параметры трекера: 256 bytes, carried whole (DeviceBlockReserved).
    /// </summary>
    public class DeviceBlockSibTrack : DeviceBlockReserved
    {
        public DeviceBlockSibTrack() : base(DeviceBlockBaseTyp.SibTrack) { }
    }
}
