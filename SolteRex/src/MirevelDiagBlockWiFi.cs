/*
 * Parses the WiFi module diagnostic block received from the device into a MAC address, five IPv4
 * addresses, a signal strength and a status flag byte. Its layout follows the Ethernet diagnostic
 * block, with one extra signed Rssi byte placed before the flags. Read returns null, so nothing is
 * produced for sending, and Write is the way data gets in. All address objects are created in the
 * constructor and then updated in place by Write.
 */
using System;

namespace SolteRex
{
    //***********************************************************************************
    /// <summary>
    ///  Диагностический параметры модуля WiFi. 
    /// </summary>
    public class MirevelDiagBlockWiFi : MirevelDiagBlockBase
    {
        /// <summary>
        /// Bit masks for WiFiFlags, tested with &amp;. For example, 0x05 has the driver and online
        /// bits set and the network bit clear.
        /// </summary>
        public const byte WIFI_FLAGS_DRIVER = 0x01;
        public const byte WIFI_FLAGS_NET = 0x02;
        public const byte WIFI_FLAGS_ONLINE = 0x04;

        private MacAddr _macAdr;
        private IpAddr _ipLocal;
        private IpAddr _ipMask;
        private IpAddr _ipGateway;
        private IpAddr _ipDns;
        private IpAddr _ipDns2;
        /// <summary>
        /// Signed, so a received byte above 127 reads as a negative number.
        /// </summary>
        private sbyte _rssi;
        private byte _wifiFlags;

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
        public sbyte Rssi
        {
            get { return _rssi; }
            set { _rssi = value; }
        }
        //-----------------------------------------------------------------------------------
        public byte WiFiFlags
        {
            get { return _wifiFlags; }
            set { _wifiFlags = value; }
        }
        //-----------------------------------------------------------------------------------
        public MirevelDiagBlockWiFi()
            :base(MirevelDiagBlockTyp.DiagWiFi)
        {
            MacAdr = new MacAddr();
            IpLocal = new IpAddr();
            IpMask = new IpAddr();
            IpGateway = new IpAddr();
            IpDns = new IpAddr();
            IpDns2 = new IpAddr();
            Rssi = 0;
            WiFiFlags = 0;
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

            // Layout: MAC at offsets 0–5; five little-endian 32-bit addresses at 6, 10, 14, 18 and
            // 22; Rssi at 26; and flags at 27, for 28 bytes in all.
            MacAdr.Buffer = v.GetBuffer(6);
            IpLocal.Value = v.GetByte32(Endianess.Little);
            IpMask.Value = v.GetByte32(Endianess.Little);
            IpGateway.Value = v.GetByte32(Endianess.Little);
            IpDns.Value = v.GetByte32(Endianess.Little);
            IpDns2.Value = v.GetByte32(Endianess.Little);
            // The raw byte is reinterpreted as signed: 0xC4 (196) becomes 196 − 256 = −60.
            Rssi = (sbyte)v.GetByte8();
            WiFiFlags = v.GetByte8();

            return true;
        }
    }
}
