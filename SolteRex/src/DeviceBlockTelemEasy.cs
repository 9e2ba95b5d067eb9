/*
 * Holds the Easy telemetry page configuration: a version byte, 32 channel records of
 * MirevelTelemEasy.TOTAL_SIZE bytes each, and 31 reserved bytes. OnRead and OnWrite walk the
 * channels in array order, so each channel keeps its position between the two. OnFactory resets
 * the existing channel objects in place instead of replacing them. OnSetVerDevice decides, per
 * device type and firmware version, whether the device accepts the block.
 */
using System;

namespace SolteRex
{
	//***********************************************************************************
	/// <summary>
	/// Блок конфигурации параметров страницы телеметрии Easy. Продуктовые идентификаторы каналов.
	/// </summary>
public class DeviceBlockTelemEasy : DeviceBlockBase
{
	private const int RESERVED_SIZE = 31;

    private MirevelTelemEasy[]_telemChannelsEasy;
    private byte[]			_reserved;
    //-----------------------------------------------------------------------------------
    public MirevelTelemEasy[] TelemChannelsEasy
    {
        get { return _telemChannelsEasy;  }
        set { _telemChannelsEasy = value; }
    }
    //-----------------------------------------------------------------------------------
    public byte[] Reserved
    {
        get { return _reserved; }
        set { _reserved = value; }
    }
    //-----------------------------------------------------------------------------------
    public DeviceBlockTelemEasy()
        :base(DeviceBlockBaseTyp.TelemEasy)
    {
        // The channel objects are created once here, and later resets and writes reuse these 32
        // instances. A new MirevelTelemEasy has every field at zero, the same values Factory sets.
        TelemChannelsEasy = new MirevelTelemEasy[32];

        for (int i = 0; i < 32; i++)
            TelemChannelsEasy[i] = new MirevelTelemEasy();

        Reserved = new byte[RESERVED_SIZE];
	}
	//-----------------------------------------------------------------------------------
	protected override void OnFactory()
	{
        Reserved = new byte[RESERVED_SIZE];
        for (int i = 0; i < 32; i++)
            TelemChannelsEasy[i].Factory();
    }
	//-----------------------------------------------------------------------------------
	protected override byte[] OnRead()
	{
		// Frame size: 1 + 32 × 15 + 31 = 512 bytes.
		ByteList bl = new ByteList();

		bl.AddByte8(Version);

        for (int i = 0; i < 32; i++)
            bl.AddBufferLimited(TelemChannelsEasy[i].Buffer, MirevelTelemEasy.TOTAL_SIZE);

        bl.AddBufferLimited(Reserved, RESERVED_SIZE);

        return bl.Buffer;
	}
	//-----------------------------------------------------------------------------------
	protected override bool OnWrite(byte[] buffer)
	{
		ByteList bl = new ByteList(buffer);

		Version = bl.GetByte8();
        // Each channel takes exactly 15 bytes off the buffer, so channel i starts at offset 1 + 15
        // × i; channel 31 starts at 466 and the reserved bytes at 481.
        for (int i = 0; i < 32; i++)
            TelemChannelsEasy[i].Buffer = bl.GetBuffer (MirevelTelemEasy.TOTAL_SIZE);

        Reserved = bl.GetBuffer(RESERVED_SIZE);

        return true;
	}
	//-----------------------------------------------------------------------------------
	protected override void OnSetVerDevice()
	{
		// When IsVerKnown() is false, the version-gated types below count as supported; only a
		// known version under the listed threshold disables the block. RX410 is also disabled when
		// its version is known and VerProcRev is 0. MX820, SX410, Mirag_S4 and any unlisted type
		// are unsupported.
		if (TypDevice == MirevelDeviceTyp.STEMAX_MX830)
			IsSupportedByFirmware = true;
        else
        if (TypDevice == MirevelDeviceTyp.STEMAX_MX840)
            IsSupportedByFirmware = IsVerKnown() && IsVerBelow(1, 4, 1) ? false : true;
        else
		if (TypDevice == MirevelDeviceTyp.STEMAX_MX820)
            IsSupportedByFirmware = false;
        else
        if (TypDevice == MirevelDeviceTyp.STEMAX_SX410)
            IsSupportedByFirmware = false;
        else
        if (TypDevice == MirevelDeviceTyp.STEMAX_SX810)
            IsSupportedByFirmware = IsVerKnown() && IsVerBelow(1, 9, 2) ? false : true;
        else
        if (TypDevice == MirevelDeviceTyp.STEMAX_SX830)
            IsSupportedByFirmware = true;
        else
        if (TypDevice == MirevelDeviceTyp.Mirag_M8_04)
            IsSupportedByFirmware = IsVerKnown() && IsVerBelow(3, 0, 1) ? false : true;
        else
        if (TypDevice == MirevelDeviceTyp.STEMAX_RX410)
            IsSupportedByFirmware = IsVerKnown() && (IsVerBelow(2, 0, 2) || VerProcRev == 0) ? false : true;
        else
        if (TypDevice == MirevelDeviceTyp.Mirag_S4)
            IsSupportedByFirmware = false;
        else
            IsSupportedByFirmware = false;
    }
}

}
