using System;
using System.Xml.Serialization;
using SolteRex;

namespace SolteRex
{
    /// <summary>
    /// Канал TCP/IP (GPRS) 2: the 352-byte layout of DeviceBlockMi under its own block type and
    /// commands. Its SIM access points follow those of channel 1 (NotifyConnectViewModel copies
    /// them over).
    /// </summary>
    public class DeviceBlockMi2 : DeviceBlockMi
    {
        public DeviceBlockMi2()
            : base(DeviceBlockBaseTyp.Mi2)
        {
        }
    }
}
