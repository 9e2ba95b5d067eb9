/*
 * Holds a serial port setting and its 7-byte wire form: data bits, parity and stop bits take one
 * byte each, followed by the baud rate as a little-endian 32-bit value. Buffer encodes or decodes
 * on each access. Factory sets 8 data bits, no parity, SB_10 stop bits and 9600 baud.
 */
using System;
using System.IO.Ports;

namespace SolteRex
{
    public class DeviceSerialConfig
    {
        public const int TOTAL_SIZE = 7;

        private byte _bits;
        private MirevelSerialParity _parity;
        private MirevelSerialStopbits _stopbits;
        private uint _baudrate;

        public byte Bits
        {
            get { return _bits; }
            set { _bits = value; }
        }

        public MirevelSerialParity Parity
        {
            get { return _parity; }
            set { _parity = value; }
        }

        public MirevelSerialStopbits Stopbits
        {
            get { return _stopbits; }
            set { _stopbits = value; }
        }

        public uint Baudrate
        {
            get { return _baudrate; }
            set { _baudrate = value; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public byte[] Buffer
        {
            get { return this.Read(); }
            set { this.Write(value); }
        }

        /// <summary>
        /// Leaves every field zero, so call Factory or set Buffer to get usable settings.
        /// </summary>
        public DeviceSerialConfig()
        {
        }

        /// <summary>
        /// In an unchecked context the casts truncate without error: a negative baud rate wraps to
        /// a large uint, and databits above 255 keeps only its low byte.
        /// </summary>
        public DeviceSerialConfig(int baudrate, int databits, MirevelSerialParity parity, MirevelSerialStopbits stopbits)
        {
            Baudrate = (uint)baudrate;
            Bits = (byte)databits;
            Parity = parity;
            Stopbits = stopbits;
        }

        public void Factory()
        {
            Bits = 8;
            Parity = MirevelSerialParity.None;
            Stopbits = MirevelSerialStopbits.SB_10;
            Baudrate = 9600;
        }

        private byte[] Read()
        {
            var bl = new ByteList();

            bl.AddByte8(Bits);
            bl.AddByte8((byte)Parity);
            bl.AddByte8((byte)Stopbits);
            // For example, 9600 (0x2580) is written as the bytes 0x80, 0x25, 0x00, 0x00.
            bl.AddByte32(Baudrate, Endianess.Little);

            return bl.Buffer;
        }

        private void Write(byte[] buffer)
        {
            var bl = new ByteList(buffer);

            Bits = bl.GetByte8();
            // Byte values are cast straight to the enums, so codes outside the defined members are
            // kept without error.
            Parity = (MirevelSerialParity)bl.GetByte8();
            Stopbits = (MirevelSerialStopbits)bl.GetByte8();
            Baudrate = bl.GetByte32(Endianess.Little);
        }
    }
}
