/*
 * A DNS block variant bound to DeviceBlockBaseTyp.Dns; all behaviour comes from
 * DeviceBlockDnsBase.
 */
using System.Xml.Serialization;
using SolteRex;

namespace SolteRex
{
    public class DeviceBlockDns : DeviceBlockDnsBase
    {
        public DeviceBlockDns()
            : base(DeviceBlockBaseTyp.Dns) 
        {
        }
    }
}
