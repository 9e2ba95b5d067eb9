/*
 * Serializes the per-loop section assignments plus a reserved area as two consecutive 2048-byte
 * arrays, 4096 bytes in all. The Buffer property is the way in and out: reading it runs Read, and
 * assigning it runs Write. XmlIgnore keeps this computed byte view out of XML serialization, which
 * leaves the two arrays to carry the data there. Factory runs from the constructor, so a new
 * instance already holds the default section numbers.
 */
using System;
using System.Xml.Serialization;

namespace SolteRex
{
	//***********************************************************************************
	/// <summary>
	/// Дополнительные параметры шлейфов. 
	/// </summary>
public class DeviceBlockRubezhEx : ModuleNotifyBase
{
    private const int RESERVED_SIZE = 2048;
	private byte[] _rubezhRazdel;
    private byte[] _reserved;
    //-----------------------------------------------------------------------------------
    /// <summary>
    /// Принадлежность шлейфа к разделу
    /// </summary>
    public byte[] RubezhRazdel
    {
        get { return _rubezhRazdel; }
        set { _rubezhRazdel = value; }
    }
    //-----------------------------------------------------------------------------------
    /// <summary>
    /// Резерв. Пока 2048 байт
    /// </summary>
    public byte[] Reserved
    {
        get { return _reserved; }
        set { _reserved = value; }
    }
    //-----------------------------------------------------------------------------------
    [XmlIgnore]
    public byte[] Buffer
    {
        get { return Read(); }
        set { Write(value); }
    }
    //-----------------------------------------------------------------------------------
    public DeviceBlockRubezhEx() 
		: base()
	{
        Factory();
    }
	//-----------------------------------------------------------------------------------
	public void Factory()
	{
        RubezhRazdel =  new byte[RESERVED_SIZE];
        Reserved =      new byte[RESERVED_SIZE];

        // The default section for entry i is i + 1, capped at 255 because each entry is one byte:
        // entry 0 gets 1, entry 253 gets 254, and entries 254 through 2047 all get 255.
        for (int i = 0; i < RESERVED_SIZE; i++)
        {
            int id = i + 1;
            if (id > 0xFF)
                id = 0xFF;

            RubezhRazdel[i] = (byte)id;
        }
    }
	//-----------------------------------------------------------------------------------
	private void Write(byte[] buffer)
	{
		ByteList bl = new ByteList(buffer);

        // The field order must match Read: the section table first, then the reserved area, 2048
        // bytes each.
        RubezhRazdel =  bl.GetBuffer (RESERVED_SIZE);
        Reserved =      bl.GetBuffer(RESERVED_SIZE);
    }
	//-----------------------------------------------------------------------------------
	private byte[] Read()
	{
		ByteList bl = new ByteList();

        bl.AddBufferLimited (RubezhRazdel,  RESERVED_SIZE);
        bl.AddBufferLimited (Reserved,      RESERVED_SIZE);

        return bl.Buffer;
	}
}

}
