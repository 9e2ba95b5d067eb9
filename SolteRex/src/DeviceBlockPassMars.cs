using System;
using System.Xml.Serialization;
using SolteRex;

namespace SolteRex
{
    /// <summary>
    /// Пароль связи устройств "Марс": the same 32-byte layout as DeviceBlockPass under its own
    /// block type and commands.
    /// </summary>
    public class DeviceBlockPassMars : DeviceBlockPass
    {
        public DeviceBlockPassMars()
            : base(DeviceBlockBaseTyp.PassMars)
        {
        }
    }
}
