/*
 * Converts the tamper-mode setting, a version byte and one flag byte, between the block and its
 * byte image. DeviceBlockTamper does the conversion. DeviceBlockTamperMars reuses it unchanged and
 * differs only in the block type it passes to the base through the protected constructor.
 */
using System;
using System.Xml.Serialization;

namespace SolteRex
{
    //***********************************************************************************
    /// <summary>
    /// Режим тампера ТПИ.
    /// Layout: version byte, flag byte (1 - the fire loop input works as a tamper): 2 bytes.
    /// </summary>
    public class DeviceBlockTamper : DeviceBlockBase
    {
        private byte _flag;
        //-----------------------------------------------------------------------------------
        public byte Flag
        {
            get { return _flag; }
            set { _flag = value; }
        }
        //-----------------------------------------------------------------------------------
        public DeviceBlockTamper()
            : this(DeviceBlockBaseTyp.Tamper)
        {
        }
        //-----------------------------------------------------------------------------------
        protected DeviceBlockTamper(DeviceBlockBaseTyp typ)
            : base(typ)
        {
        }
        //-----------------------------------------------------------------------------------
        protected override void OnFactory()
        {
            // The factory state is 0, meaning the fire loop input does not work as a tamper.
            Flag = 0;
        }
        //-----------------------------------------------------------------------------------
        protected override byte[] OnRead()
        {
            ByteList bl = new ByteList();

            bl.AddByte8(Version);
            bl.AddByte8(Flag);

            return bl.Buffer;
        }
        //-----------------------------------------------------------------------------------
        protected override bool OnWrite(byte[] buffer)
        {
            ByteList bl = new ByteList(buffer);

            Version = bl.GetByte8();
            // The flag is kept as a raw byte rather than a bool, so a value other than 0 or 1 from
            // the device survives a read and write unchanged.
            Flag = bl.GetByte8();

            return true;
        }
    }

    //***********************************************************************************
    /// <summary>
    /// Режим тампера приборов "Марс": the same 2-byte layout under its own block type and
    /// commands.
    /// </summary>
    public class DeviceBlockTamperMars : DeviceBlockTamper
    {
        /// <summary>
        /// Adds no fields. OnFactory, OnRead and OnWrite all come from DeviceBlockTamper.
        /// </summary>
        public DeviceBlockTamperMars()
            : base(DeviceBlockBaseTyp.TamperMars)
        {
        }
    }
}
