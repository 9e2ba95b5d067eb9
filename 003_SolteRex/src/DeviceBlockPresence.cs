using System;
using System.Xml.Serialization;

namespace SolteRex
{
    //***********************************************************************************
    /// <summary>
    /// Контроль присутствия.
    /// The configurator edits no field of this block: it keeps it whole, so a read and a later
    /// write give the device back exactly what it held.
    /// Layout: version byte, then the rest of the table size as one byte array: 16 bytes.
    /// </summary>
    public class DeviceBlockPresence : DeviceBlockBase
    {
        private byte[] _reserved;
        //-----------------------------------------------------------------------------------
        public byte[] Reserved
        {
            get { return _reserved; }
            set { _reserved = value; }
        }
        //-----------------------------------------------------------------------------------
        public DeviceBlockPresence()
            : base(DeviceBlockBaseTyp.Presence)
        {
            Reserved = new byte[Size - 1];
        }
        //-----------------------------------------------------------------------------------
        protected override void OnFactory()
        {
            Reserved = new byte[Size - 1];
        }
        //-----------------------------------------------------------------------------------
        protected override byte[] OnRead()
        {
            ByteList bl = new ByteList();

            bl.AddByte8(Version);
            bl.AddBufferLimited(Reserved, Size - 1);

            return bl.Buffer;
        }
        //-----------------------------------------------------------------------------------
        protected override bool OnWrite(byte[] buffer)
        {
            ByteList bl = new ByteList(buffer);

            Version = bl.GetByte8();
            Reserved = bl.GetBuffer(Size - 1);

            return true;
        }
    }
}
