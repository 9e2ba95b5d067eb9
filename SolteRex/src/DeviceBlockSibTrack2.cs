using System;

namespace SolteRex
{
    /// <summary>
    /// Параметры трекера, второй блок: 256 bytes, carried whole (DeviceBlockReserved).
    /// </summary>
    public class DeviceBlockSibTrack2 : DeviceBlockReserved
    {
        public DeviceBlockSibTrack2() : base(DeviceBlockBaseTyp.SibTrack2) { }
    }
}
