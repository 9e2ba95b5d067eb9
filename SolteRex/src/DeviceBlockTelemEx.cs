using System;

namespace SolteRex
{
    /// <summary>
    /// Расширенные параметры телеметрии: 512 bytes, carried whole (DeviceBlockReserved).
    /// </summary>
    public class DeviceBlockTelemEx : DeviceBlockReserved
    {
        public DeviceBlockTelemEx() : base(DeviceBlockBaseTyp.TelemEx) { }
    }
}
