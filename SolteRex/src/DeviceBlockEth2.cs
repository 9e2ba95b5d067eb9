using System;

namespace SolteRex
{
    /// <summary>
    /// Второй канал Ethernet под типом Eth2; раскладка и поля те же, что у DeviceBlockEth (64
    /// байта).
    /// </summary>
    public class DeviceBlockEth2 : DeviceBlockEth
    {
        public DeviceBlockEth2()
            : base(DeviceBlockBaseTyp.Eth2)
        {
        }
    }
}
