/*
 * Parses the Ethernet module diagnostic block received from the device into a MAC address, five
 * IPv4 addresses and a status flag byte. Only the incoming direction is implemented: Write fills
 * the properties from a buffer, while Read returns null and so produces nothing to send. The
 * constructor creates every address object up front, so Write sets values on existing objects, and
 * readers see zeroed objects before the first parse.
 */
using System;

namespace SolteRex
{
    //***********************************************************************************
    /// <summary>
    ///  Диагностический параметры модуля Ethernet. 
    /// </summary>
    public class MirevelDiagBlockEth : MirevelDiagBlockBase
    {
        /// <summary>
        /// Bit masks for EthFlags, tested with &amp;. For example, 0x07 has the driver, cable and
        /// online bits set and duplex clear, and 0x27 has all four set.
        /// </summary>
        public const byte ETH_FLAGS_DRIVER = 0x01;
        public const byte ETH_FLAGS_CABLE = 0x02;
        public const byte ETH_FLAGS_ONLINE = 0x04;
        public const byte ETH_FLAGS_DUPLEX = 0x20;

        private MacAddr _macAdr;
        private IpAddr _ipLocal;
        private IpAddr _ipMask;
        private IpAddr _ipGateway;
        private IpAddr _ipDns;
        private IpAddr _ipDns2;
        private byte _ethFlags;

        //-----------------------------------------------------------------------------------
        public MacAddr MacAdr
        {
            get { return _macAdr; }
            set { _macAdr = value; }
        }
        //-----------------------------------------------------------------------------------
        public IpAddr IpLocal
        {
            get { return _ipLocal; }
            set { _ipLocal = value; }
        }
        //-----------------------------------------------------------------------------------
        public IpAddr IpMask
        {
            get { return _ipMask; }
            set { _ipMask = value; }
        }
        //-----------------------------------------------------------------------------------
        public IpAddr IpGateway
        {
            get { return _ipGateway; }
            set { _ipGateway = value; }
        }
        //-----------------------------------------------------------------------------------
        public IpAddr IpDns
        {
            get { return _ipDns; }
            set { _ipDns = value; }
        }
        //-----------------------------------------------------------------------------------
        public IpAddr IpDns2
        {
            get { return _ipDns2; }
            set { _ipDns2 = value; }
        }
        //-----------------------------------------------------------------------------------
        public byte EthFlags
        {
            get { return _ethFlags; }
            set { _ethFlags = value; }
        }
        //-----------------------------------------------------------------------------------
        public MirevelDiagBlockEth()
            :base(MirevelDiagBlockTyp.DiagEth)
        {
            MacAdr = new MacAddr();
            IpLocal = new IpAddr();
            IpMask = new IpAddr();
            IpGateway = new IpAddr();
            IpDns = new IpAddr();
            IpDns2 = new IpAddr();
            EthFlags = 0;
        }
        //-----------------------------------------------------------------------------------
        protected override byte[] Read()
        {
            return null;
        }
        //-----------------------------------------------------------------------------------
        protected override bool Write(byte[] buffer)
        {
            ByteList v = new ByteList(buffer);

            // Layout: 6 MAC bytes at offset 0; local, mask, gateway, DNS and second DNS as 4-byte
            // little-endian values at offsets 6, 10, 14, 18 and 22; and the flags byte at offset
            // 26, for 27 bytes in all.
            MacAdr.Buffer = v.GetBuffer(6);
            // Little-endian: the bytes 01 02 03 04 become the 32-bit value 0x04030201.
            IpLocal.Value = v.GetByte32(Endianess.Little);
            IpMask.Value = v.GetByte32(Endianess.Little);
            IpGateway.Value = v.GetByte32(Endianess.Little);
            IpDns.Value = v.GetByte32(Endianess.Little);
            IpDns2.Value = v.GetByte32(Endianess.Little);
            EthFlags = v.GetByte8();

            return true;
        }
    }
}
