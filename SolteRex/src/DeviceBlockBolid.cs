/*
 * Converts the Bolid interface setting, the device's network address, to and from a four-byte
 * little-endian block; a new block starts at address 1.
 */
using System;
using System.Xml.Serialization;

namespace SolteRex
{
    //***********************************************************************************
    /// <summary>
    /// Параметры интерфейса "Болид": сетевой адрес прибора (4 байта, little-endian).
    /// </summary>
    public class DeviceBlockBolid : ModuleNotifyBase
    {
        private uint _address;
        //-----------------------------------------------------------------------------------
        public uint Address
        {
            get { return _address; }
            set { _address = value; }
        }
        //-----------------------------------------------------------------------------------
        [XmlIgnore]
        public byte[] Buffer
        {
            // Each get returns a fresh four-byte array; for example, Address 1 gives 01 00 00 00.
            get { return Read(); }
            set { Write(value); }
        }
        //-----------------------------------------------------------------------------------
        public DeviceBlockBolid()
            : base()
        {
            // Calling Factory here makes a newly built block hold address 1 instead of the field
            // default 0.
            Factory();
        }
        //-----------------------------------------------------------------------------------
        public void Factory()
        {
            Address = 1;
        }
        //-----------------------------------------------------------------------------------
        private byte[] Read()
        {
            ByteList bl = new ByteList();

            // The explicit byte order matches Write, so a value survives a round trip unchanged.
            bl.AddByte32(Address, Endianess.Little);

            return bl.Buffer;
        }
        //-----------------------------------------------------------------------------------
        private void Write(byte[] buffer)
        {
            ByteList bl = new ByteList(buffer);

            // A buffer shorter than four bytes makes the read throw; bytes after the fourth are
            // ignored.
            Address = bl.GetByte32(Endianess.Little);
        }
    }
}
