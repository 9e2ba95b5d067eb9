/*
 * Keeps the slot-to-loop index table in two widths at once: 255 one-byte entries with 0xFF as the
 * empty mark, and 511 two-byte entries with 0xFFFF as the empty mark. OnSetVerDevice sets
 * Is2Supported from the device type and version. Is2Supported picks which table OnRead and OnWrite
 * exchange and which one GetFlexibleIndex reads. SetNewFlexibleIndex updates both tables, so a
 * later switch of mode still finds a matching value. The narrow wire form is 256 bytes and the
 * wide form 1024 bytes; OnWrite rejects any other length for the active mode.
 */
using System;

namespace SolteRex
{
//***********************************************************************************
/// <summary>
/// Индексы дистанционных шлейфов. 
/// </summary>
public class DeviceBlockShlsRemote : DeviceBlockBase
{
    private byte[] 	    _exShlIndex;//по индексу продуктового(виртуального) слота опроса получить системный индекс шлейфа    
    /// <summary>
    /// The wide counterpart of the byte table: 511 entries, with 0xFFFF meaning empty.
    /// </summary>
    private ushort[]    _exShlIndex2;

    //-----------------------------------------------------------------------------------
    public byte[] ExShlIndex
    {
        get { return _exShlIndex; }
        set { _exShlIndex = value; }
    }
    //-----------------------------------------------------------------------------------
    public ushort[] ExShlIndex2
    {
        get { return _exShlIndex2; }
        set { _exShlIndex2 = value; }
    }
    //-----------------------------------------------------------------------------------
    public bool Is2Supported
    {
        get;set;
    }
    //-----------------------------------------------------------------------------------
    public DeviceBlockShlsRemote()
        :base(DeviceBlockBaseTyp.ShlsRemote)
    {
        // OnFactory is called directly here, and the block starts in narrow mode until
        // OnSetVerDevice decides otherwise.
        OnFactory();
        Is2Supported = false;
    }
    //-----------------------------------------------------------------------------------
    protected override void OnFactory()
    {
        ExShlIndex = new byte[255];
        ExShlIndex2 = new ushort[511];

        // Slots 0 through 7 map to themselves (slot i holds index i), and every later slot is
        // marked empty in both tables.
        int maxDefaultShl = 4 + 4;
        for (int i = 0; i < maxDefaultShl; i++)
        {
            ExShlIndex[i] = (byte)i;
            ExShlIndex2[i] = (ushort)i;
        }

        for (int i = maxDefaultShl; i < 255; i++)
            ExShlIndex[i] = 0xFF;

        for (int i = maxDefaultShl; i < 511; i++)
            ExShlIndex2[i] = 0xFFFF;
    }
    //-----------------------------------------------------------------------------------
    protected override bool OnWrite(byte[] buffer)
    {
        if (!Is2Supported)
        {
            // Narrow frame: 1 version byte + 255 index bytes = 256.
            if (buffer.Length != 256)
                return false;

            ByteList bl = new ByteList(buffer);

            Version = bl.GetByte8();
            ExShlIndex = bl.GetBuffer(255);
        }
        else
        {
            // Wide frame: 1 version byte + 1 flags byte + 511 × 2 bytes = 1024.
            if (buffer.Length != 1024)
                return false;

            ByteList bl = new ByteList(buffer);

            Version = bl.GetByte8();

            // The flags byte has to be taken off the buffer so the index words start at the right
            // offset; its value is not kept.
            byte flags = bl.GetByte8();
            for (int i = 0; i < 511; i++)
            {
                ExShlIndex2[i] = bl.GetByte16(Endianess.Little);
            }
        }

        return true;
    }
    //-----------------------------------------------------------------------------------
	protected override byte[] OnRead()
	{
        if (!Is2Supported)
        {
            ByteList bl = new ByteList();

            bl.AddByte8(Version);
            bl.AddBufferLimited(ExShlIndex, 255);

            return bl.Buffer;
        }
        else
        {
            ByteList bl = new ByteList();

            bl.AddByte8(Version);

            // Flags are always sent as zero, matching the byte that OnWrite steps over.
            byte flags = 0;
            bl.AddByte8(flags);

            for (int i=0; i< 511; i++)
            {
                bl.AddByte16(ExShlIndex2[i], Endianess.Little);
            }
            return bl.Buffer;
        }
    }
    //-----------------------------------------------------------------------------------
	protected override void OnSetVerDevice()
	{
		if (TypDevice == MirevelDeviceTyp.STEMAX_MX830)
        {
			IsSupportedByFirmware = true;
            Is2Supported = true;
            return;
        }

        if (TypDevice == MirevelDeviceTyp.STEMAX_MX840)
        {
            // An unknown version counts as supported; only a known MX840 version below 1.2.1
            // disables the block.
            IsSupportedByFirmware = IsVerKnown() && IsVerBelow(1, 2, 1) ? false : true;
            Is2Supported = true;

            // A known MX840 with VerProcRev 0 and VerHwRev 0 or 1 falls back to the narrow table.
            if (IsVerKnown() && 
                VerProcRev == 0 &&
                (VerHwRev == 0 || VerHwRev == 1))
                Is2Supported = false;

            return;
        }

        // Any other device type is marked unsupported but left in wide mode.
        IsSupportedByFirmware = false;
        Is2Supported = true;
    }
    //-----------------------------------------------------------------------------------
    public void SetNewFlexibleIndex(int j, ushort newIndex)
    {
        if (!Is2Supported)
        {
            // Narrow mode: the byte table is the primary one. IsDirty is raised only when a stored
            // value actually changes, and a j outside the table is ignored.
            if (j >= 0 && j < 255 && ExShlIndex[j] != (byte)newIndex)
            {
                ExShlIndex[j] = (byte)newIndex;
                IsDirty = true;
            }

            if (j >= 0 && j < 511)
            {
                ushort wideIndex = newIndex;
                // The byte empty mark 255 becomes the word empty mark 0xFFFF, so an emptied slot
                // also reads as empty in the wide table.
                if (newIndex == 255)
                    wideIndex = 0xFFFF;

                if (ExShlIndex2[j] != wideIndex)
                {
                    ExShlIndex2[j] = wideIndex;

                    IsDirty = true;
                    return;
                }
            }

        }
        else
        {
            // Wide mode: the word table is the primary one, and the byte table gets the value
            // clamped to 255. Index 300 is stored as 300 and as 255 respectively.
            if (j >= 0 && j < 511 && ExShlIndex2[j] != newIndex)
            {
                ExShlIndex2[j] = newIndex;
                IsDirty = true;
            }

            if (j >= 0 && j < 255)
            {
                ushort narrowIndex = newIndex;
                if (newIndex > 255)
                    narrowIndex = 255;

                if (ExShlIndex[j] != (byte)narrowIndex)
                {
                    ExShlIndex[j] = (byte)narrowIndex;
                    IsDirty = true;
                }
            }
        }
    }
    //-----------------------------------------------------------------------------------
    public UInt16 GetFlexibleIndex(int j)
    {
        // A j outside the active table returns 0xFFFF. In narrow mode an empty slot comes back as
        // 0x00FF, not 0xFFFF, because only the byte table is read.
        UInt16 index = 0xFFFF;

        if (!Is2Supported)
        {
            if (j >= 0 && j < 255)
                index = ExShlIndex[j];
        }
        else
        {
            if (j >= 0 && j < 511)
                index = ExShlIndex2[j];
        }

        return index;
    }
}

}
