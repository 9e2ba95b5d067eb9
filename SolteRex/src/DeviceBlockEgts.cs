using System;

namespace SolteRex
{
    /// <summary>
    /// Параметры протокола ЕГТС: 256 bytes, carried whole (DeviceBlockReserved).
    /// </summary>
    public class DeviceBlockEgts : DeviceBlockReserved
    {
        public DeviceBlockEgts() : base(DeviceBlockBaseTyp.Egts) { }
    }
}
