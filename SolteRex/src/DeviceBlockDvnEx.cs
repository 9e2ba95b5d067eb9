/*
 * Holds the device's extra parameters block: a version byte, 23 reserved bytes and, on
 * STEMAX_TX440 only, an embedded DeviceBlockRubezhEx sub-block. On a TX440, OnSetVerDevice must
 * run before OnRead or OnWrite, because its call to SetSubblocks creates the sub-block those
 * methods read from and write into. OnRead and OnWrite use the same field order, so a buffer built
 * by one is parsed correctly by the other. GetPartialParts and GetPartialSize have the block
 * transferred in 1024-byte pieces, counted from the fixed TOTAL_SIZE rather than from the current
 * content.
 */
using System;

namespace SolteRex
{
//***********************************************************************************
/// <summary>
/// Дополнительные параметры прибора. 
/// </summary>
public class DeviceBlockDvnEx : DeviceBlockBase
{
	/// <summary>
	/// Full wire size on a TX440: 1 version byte + 23 reserved bytes + 2048 + 2048 bytes of the
	/// sub-block = 4120.
	/// </summary>
	public const int TOTAL_SIZE = 4120;
	private const int		RESERVED_SIZE 				= 23;    

	private byte[]			_reserved;
	private DeviceBlockRubezhEx _rubezhEx;

    public byte[] Reserved
    {
        get { return _reserved;  }
        set { _reserved = value; }
    }
    public DeviceBlockRubezhEx RubezhEx
    {
        get { return _rubezhEx;  }
        set { _rubezhEx = value; }
    }

    //-----------------------------------------------------------------------------------
    public DeviceBlockDvnEx()
		:base(DeviceBlockBaseTyp.DvnEx)
	{
		Reserved = new byte[RESERVED_SIZE];
	}
	//-----------------------------------------------------------------------------------
	protected override void OnFactory()
	{
        Reserved = new byte[RESERVED_SIZE];
        // The sub-block exists only after SetSubblocks created it for a TX440, so on other device
        // types there is nothing to reset here.
        RubezhEx?.Factory();
    }
	//-----------------------------------------------------------------------------------
	protected override byte[] OnRead()
	{
        ByteList bl = new ByteList();
		bl.AddByte8(Version);
        bl.AddBufferLimited(Reserved, RESERVED_SIZE);
        // Other device types send only the 24 leading bytes; the sub-block is appended only for
        // TX440, in the same position OnWrite expects it.
        if (TypDevice == MirevelDeviceTyp.STEMAX_TX440)
            bl.AddBuffer(RubezhEx.Buffer);
		return bl.Buffer;
	}
    //-----------------------------------------------------------------------------------
    protected override bool OnWrite(byte[] buffer)
    {
        ByteList bl = new ByteList(buffer);
        Version =   bl.GetByte8();        
        Reserved =  bl.GetBuffer(RESERVED_SIZE);
        if (TypDevice == MirevelDeviceTyp.STEMAX_TX440)
            RubezhEx.Buffer = bl.GetBuffer(0);

        return true;
    }
    //-----------------------------------------------------------------------------------
    private void SetSubblocks()
    {
        // Creates the sub-block once for TX440 and keeps an existing one, so its values survive a
        // repeated version update; any other type drops it.
        if (TypDevice == MirevelDeviceTyp.STEMAX_TX440)
        {
            if (RubezhEx == null)
                RubezhEx = new DeviceBlockRubezhEx();
        }
        else
            RubezhEx = null;
    }
    //-----------------------------------------------------------------------------------
    protected override void OnSetVerDevice()
	{
        SetSubblocks();

        // An unknown version counts as supported; only a known TX440 version below 2.4.1 turns
        // support off, and all other types are unsupported.
        if (TypDevice == MirevelDeviceTyp.STEMAX_TX440)
			IsSupportedByFirmware = IsVerKnown() && IsVerBelow(2, 4, 1) ? false : true;
		else
			IsSupportedByFirmware = false;
	}
    //-----------------------------------------------------------------------------------
	public override int GetPartialParts()
	{
		int total = TOTAL_SIZE;//Total не берём, т.к. модуль может читать только в неизменном виде всю целиком длину DeviceBlockRubezh (не только активные шлейфы)
		if (total <= 1024)//Если размер меньше кадра передачи, то буфер всегда передается одной частью
			return 1;

		// Worked example: 4120 / 1024 gives 4 full parts, and 4120 % 1024 leaves 24 bytes, which
		// add a fifth part, so the result is 5.
		int a = total / GetPartialSize();
		int b = (total % GetPartialSize()) > 0 ? 1 : 0;

        return a + b;
	}
	//-----------------------------------------------------------------------------------
	public override int GetPartialSize()
	{
		return 1024;
	}
}

} // namespace SolteRex
