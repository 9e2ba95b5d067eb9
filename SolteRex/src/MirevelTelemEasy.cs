/*
 * Describes one Easy telemetry channel as a fixed 15-byte record and converts it through the
 * Buffer property. Read packs the fields in the order Gid, the four bytes of IndexChannelEasy,
 * GlobalIndexEasy, Flt and the two float thresholds, and Write unpacks them in the same order.
 * DeviceBlockTelemEasy stores 32 of these records back to back and steps through its buffer by
 * TOTAL_SIZE. The empty constructor leaves every field at zero, the same state Factory restores.
 */
using System;
using System.Xml.Serialization;

namespace SolteRex
{
	//***********************************************************************************
	/// <summary>
	/// Параметры телеметрии Easy. 
	/// </summary>
public class MirevelTelemEasy
{
	/// <summary>
	/// Must match Read: 1 + 4 + 1 + 1 + 4 + 4 = 15, counting each float as 4 bytes.
	/// </summary>
	public const int	TOTAL_SIZE = 15; 
	//--------------------------------------------
	private byte		_gid;			        	//глобальная группа	
	private UInt32		_indexChannelEasy;		    //продуктовый номер канала телеметрии Easy (присваивает Спрут)
	private byte		_globalIndexEasy;        	//глобальный номер канала телеметрии Easy
	private byte        _flt;			            //флаги канала телеметрии в т.ч. использование диапазона и самого канала телеметрии    
	private float       _fltLvlLo;	                //нижний порог срабатывания
    private float       _fltLvlHi;		            //верхний порог срабатывания
    //-----------------------------------------------------------------------------------
    public byte Gid
	{
		get { return _gid; }
		set { _gid = value; }
	}
	//-----------------------------------------------------------------------------------
	public UInt32 IndexChannelEasy
	{
		get { return _indexChannelEasy; }
		set { _indexChannelEasy = value; }
	}
	//-----------------------------------------------------------------------------------
	public byte GlobalIndexEasy
	{
		get { return _globalIndexEasy; }
		set { _globalIndexEasy = value; }
	}
	//-----------------------------------------------------------------------------------
	public byte Flt
	{
		get { return _flt; }
		set { _flt = value; }
	}
	//-----------------------------------------------------------------------------------
	public float FltLvlLo
	{
		get { return _fltLvlLo; }
		set { _fltLvlLo = value; }
	}
	//-----------------------------------------------------------------------------------
	public float FltLvlHi
	{
		get { return _fltLvlHi; }
		set { _fltLvlHi = value; }
	}
    //-----------------------------------------------------------------------------------
    [XmlIgnore]
    public byte[] Buffer
    {
        get { return Read(); }
        set { Write(value); }
    }
    //-----------------------------------------------------------------------------------
    public MirevelTelemEasy()
	{
	}
	//-----------------------------------------------------------------------------------
	public void Factory()
	{
        Gid = 0;
        IndexChannelEasy = 0;
        GlobalIndexEasy = 0;
        Flt = 0;//отключено использование телеметрии Easy по диапазону, сам канал отключен
        FltLvlLo = 0.0f;
        FltLvlHi = 0.0f;
    }
	//-----------------------------------------------------------------------------------
	private byte[] Read()
	{
        ByteList bl = new ByteList();

        bl.AddByte8(Gid);
        // IndexChannelEasy is written low byte first, so 0x00012345 goes out as 45 23 01 00.
        bl.AddByte8((byte)IndexChannelEasy);
        bl.AddByte8((byte)(IndexChannelEasy >> 8));
        bl.AddByte8((byte)(IndexChannelEasy >> 16));
        bl.AddByte8((byte)(IndexChannelEasy >> 24));
        bl.AddByte8(GlobalIndexEasy);
        bl.AddByte8(Flt);
        bl.AddFloat(FltLvlLo);
        bl.AddFloat(FltLvlHi);

        return bl.Buffer;
	}
	//-----------------------------------------------------------------------------------
	private void Write(byte[] buffer)
	{
        ByteList bl = new ByteList(buffer);

        Gid = bl.GetByte8();
        UInt32 indexLo =    bl.GetByte8();
        UInt32 indexMi =    bl.GetByte8();
        UInt32 indexHi =    bl.GetByte8();
        UInt32 indexExHi =  bl.GetByte8();
        // Reassembles the four bytes from low to high: 45 23 01 00 gives 0x45 | 0x23 << 8 | 0x01
        // << 16 | 0x00 << 24 = 0x00012345.
        IndexChannelEasy =  indexLo | (indexMi << 8) | (indexHi << 16) | (indexExHi << 24);
        GlobalIndexEasy =   bl.GetByte8();
        Flt =               bl.GetByte8();
        FltLvlLo =          bl.GetFloat();
        FltLvlHi =          bl.GetFloat();
    }
}

}
