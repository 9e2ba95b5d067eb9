/*
 * Uses the same DNS layout as DeviceBlockDnsBase but binds to DeviceBlockBaseTyp.Dns2 for its own
 * size and commands.
 */
using System.Xml.Serialization;
using SolteRex;

namespace SolteRex
{
    public class DeviceBlockDns2 : DeviceBlockDnsBase
    {
        public DeviceBlockDns2()
            : base(DeviceBlockBaseTyp.Dns2)
        {
        }
    }
}
