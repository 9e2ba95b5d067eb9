using SolteRex;
using Xunit;

namespace SolteRex.Tests
{
    /// <summary>
    /// The channels of the notification tab: which channels a device has (one per channel block).
    /// </summary>
    public class NotifyChannelsTests
    {
        [Fact]
        public void TheHubHasBothEthernetChannelsAsThePairTheTabChecksForTheSameServer()
        {
            var channels = MirevelDeviceModelConst.GetStiTypes(MirevelDeviceTyp.STEMAX_MX840);

            // The tab's row builder and duplicate check name the Wi-Fi pair differently.
            Assert.Contains(StiType.LinkProperties_Ethernet2, channels);
            Assert.Contains(StiType.STI_CVT_NET_STG_2, channels);
        }
    }
}
