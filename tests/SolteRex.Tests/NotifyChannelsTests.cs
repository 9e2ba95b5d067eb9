using System;
using System.Linq;
using SolteRex;
using Xunit;

namespace SolteRex.Tests
{
    /// <summary>
    /// The channels of the notification tab: which channels a device has (one per channel block)
    /// and the fields its rows edit, as they go to the device and come back.
    /// </summary>
    public class NotifyChannelsTests
    {
        private static MirevelDeviceConfig RoundTrip(MirevelDeviceTyp typ, MirevelDeviceConfig config)
        {
            var read = new MirevelDeviceConfig(typ);
            foreach (DeviceBlockBase block in config.Blocks)
                read.Blocks.First(b => b.Typ == block.Typ).FromBuffer(block.ToBuffer());
            return read;
        }

        [Fact]
        public void TheHubHasBothEthernetChannelsAsThePairTheTabChecksForTheSameServer()
        {
            var channels = MirevelDeviceModelConst.GetStiTypes(MirevelDeviceTyp.STEMAX_MX840);

            // The tab's row builder and duplicate check name the Wi-Fi pair differently.
            Assert.Contains(StiType.LinkProperties_Ethernet2, channels);
            Assert.Contains(StiType.STI_CVT_NET_STG_2, channels);
        }

        [Fact]
        public void SimCardAndChannelFieldsSurviveTheDevice()
        {
            const MirevelDeviceTyp hub = MirevelDeviceTyp.STEMAX_MX840;
            var config = new MirevelDeviceConfig(hub);
            config.BlockSti.Nets[1].Provider = "Оператор";
            config.BlockSti.Nets[1].SelfNumberUssd = "*111#";
            config.BlockSti.Nets[1].BalanceThreshold = 5000;
            config.BlockMi.ReturnTime = 4;
            config.BlockMi.ProtLogin = "login";

            var read = RoundTrip(hub, config);
            Assert.Equal("Оператор", read.BlockSti.Nets[1].Provider);
            Assert.Equal("*111#", read.BlockSti.Nets[1].SelfNumberUssd);
            Assert.Equal(5000u, read.BlockSti.Nets[1].BalanceThreshold);
            Assert.Equal(4, read.BlockMi.ReturnTime);
            Assert.Equal("login", read.BlockMi.ProtLogin);
            // The test period keeps its place ahead of the new fields.
            Assert.Equal(600, BitConverter.ToUInt16(read.BlockMi.ToBuffer(), 4));

            MirevelDeviceTyp mars = Enum.GetValues(typeof(MirevelDeviceTyp)).Cast<MirevelDeviceTyp>()
                .First(t => MirevelDeviceModelConst.GetBaseBlocks(t).Contains(DeviceBlockBaseTyp.MiMars));
            var marsConfig = new MirevelDeviceConfig(mars);
            marsConfig.BlockMiMars.Ip[1].Text = "127.0.0.1";
            marsConfig.BlockMiMars.PortEnd = 9010;
            marsConfig.BlockMiMars.Isp[0].Apn = "internet";

            var marsRead = RoundTrip(mars, marsConfig);
            Assert.Equal("127.0.0.1", marsRead.BlockMiMars.Ip[1].Text);
            Assert.Equal(9010, marsRead.BlockMiMars.PortEnd);
            Assert.Equal("internet", marsRead.BlockMiMars.Isp[0].Apn);
        }
    }
}
