using SolteRex;
using Xunit;

namespace SolteRex.Tests
{
    public class CoreTextsTests
    {
        [Fact]
        public void ConnectTypTextIsTheStoredChannelName()
        {
            // AppConfig stores COM's text as the default channel; the model maps it back by USB's text.
            Assert.Equal("Соединение через USB-кабель", DeviceConnectTyp.COM.ToText());
            Assert.Equal(Attributes.ToText(DeviceConnectTyp.USB), DeviceConnectTyp.COM.ToText());
            Assert.Equal("Соединение через TCP/IP сервера", DeviceConnectTyp.TCP_IP.ToText());
        }

        [Fact]
        public void ToTextFallsBackToNameOrNumber()
        {
            Assert.Equal("Ard", MirevelBlock.Ard.ToText());
            Assert.Equal("77", ((EnumTPriModem)77).ToText());
        }

        [Fact]
        public void KeyTextRoundTripsAndEmptyKeyReadsAsZeros()
        {
            byte[] key = DallasRomId.TextToKey("01A2B3C4D5E6F708");
            Assert.Equal(0x01, key[0]);
            Assert.Equal("01A2B3C4D5E6F708", DallasRomId.KeyToStr(key, 0, 0));
            Assert.Equal("0000000000000000", DallasRomId.KeyToStr(DallasRomId.TextToKey(""), 0, 0));
            Assert.Equal(0x08F7E6D5C4B3A201UL, new DallasRomId { Buffer = key }.Value64);
        }

        [Fact]
        public void PasswordIsDigitsWithoutLeadingZero()
        {
            string p = " 1234 ";
            Assert.True(DallasRomId.CheckPassword(ref p));
            Assert.Equal("1234", DallasRomId.KeyToStr(DallasRomId.TextToKey(p, 1), 0, 1));
            p = "0123";
            Assert.False(DallasRomId.CheckPassword(ref p));
            p = "12a4";
            Assert.False(DallasRomId.CheckPassword(ref p));
        }

        [Fact]
        public void TouchKeyboardTakesFourDigitCodeOtherDevicesHexKey()
        {
            string k = "5123";
            Assert.True(DallasRomId.CheckKey(ref k, MirevelDeviceTyp.MirevelC5));
            Assert.True(DallasRomId.IsKeyTouchKeyboardCode(DallasRomId.TextToKey(k, 1), MirevelDeviceTyp.MirevelC5));
            Assert.False(DallasRomId.CheckKey(ref k, MirevelDeviceTyp.BR64IP));
            k = "01 a2 b3 c4 d5 e6 f7 08";
            Assert.True(DallasRomId.CheckKey(ref k, MirevelDeviceTyp.BR64IP));
            Assert.Equal("01A2B3C4D5E6F708", k);
        }
    }
}
