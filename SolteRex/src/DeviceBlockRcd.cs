/*
 * Holds the settings of a control device and of its Mars variant, and converts each to and from
 * its device byte block. Both classes plug into DeviceBlockBase through three overrides. OnFactory
 * sets the defaults. OnRead builds the bytes in a fixed field order, and OnWrite parses them back
 * in that same order, starting with the version byte. DeviceBlockRcd writes the same field list
 * every time. DeviceBlockRcdMars learns from the length of a received block whether the trailing
 * service code exists, and that flag decides the length it sends back.
 */
using System;
using System.Xml.Serialization;

namespace SolteRex
{
    //***********************************************************************************
    /// <summary>
    /// Параметры прибора управления (ДУ): идентификация, попытки, время включения, модуль в слоте.
    /// Layout: version, ident type, slot, try count, time on (16 bits, little-endian), first loop
    /// flag, checkback, siren, RS-485 flag, ident invert, TM keys partition, service code as a
    /// fixed 8-byte string, 8-byte secret token: 29 bytes.
    /// </summary>
    public class DeviceBlockRcd : DeviceBlockBase
    {
        /// <summary>
        /// Width of the fixed service code field; DeviceBlockRcdMars uses it too, so both blocks
        /// give the code the same size.
        /// </summary>
        public const int SERVICE_CODE_SIZE = 8;

        private IdentTyp _ident;
        private MirevelSlot _slot;
        private byte _tryCount;
        /// <summary>
        /// This value spans two bytes on the wire, while the Mars block keeps TimeOn in a single
        /// byte.
        /// </summary>
        private UInt16 _timeOn;
        private byte _firstShl;
        private byte _checkback;
        private byte _siren;
        private byte _flagRS485;
        private byte _identInvert;
        private byte _razTm;
        private string _serviceCode;
        /// <summary>
        /// Carries 8 raw bytes through its Buffer property; OnFactory, OnRead and OnWrite all go
        /// through that property.
        /// </summary>
        private DallasRomId _tokenSecret;
        //-----------------------------------------------------------------------------------
        public IdentTyp Ident
        {
            get { return _ident; }
            set { _ident = value; }
        }
        //-----------------------------------------------------------------------------------
        // Модуль расширения в слоте прибора, 0xFF - слот пуст.
        public MirevelSlot Slot
        {
            get { return _slot; }
            set { _slot = value; }
        }
        //-----------------------------------------------------------------------------------
        public byte TryCount
        {
            get { return _tryCount; }
            set { _tryCount = value; }
        }
        //-----------------------------------------------------------------------------------
        public UInt16 TimeOn
        {
            get { return _timeOn; }
            set { _timeOn = value; }
        }
        //-----------------------------------------------------------------------------------
        public byte FirstShl
        {
            get { return _firstShl; }
            set { _firstShl = value; }
        }
        //-----------------------------------------------------------------------------------
        public byte Checkback
        {
            get { return _checkback; }
            set { _checkback = value; }
        }
        //-----------------------------------------------------------------------------------
        public byte Siren
        {
            get { return _siren; }
            set { _siren = value; }
        }
        //-----------------------------------------------------------------------------------
        public byte FlagRS485
        {
            get { return _flagRS485; }
            set { _flagRS485 = value; }
        }
        //-----------------------------------------------------------------------------------
        public byte IdentInvert
        {
            get { return _identInvert; }
            set { _identInvert = value; }
        }
        //-----------------------------------------------------------------------------------
        // Раздел ключей ТМ, 0 - не задан.
        public byte RazTm
        {
            get { return _razTm; }
            set { _razTm = value; }
        }
        //-----------------------------------------------------------------------------------
        public string ServiceCode
        {
            get { return _serviceCode; }
            set { _serviceCode = value; }
        }
        //-----------------------------------------------------------------------------------
        // Секретный ключ, записываемый в считыватели ключей.
        public DallasRomId TokenSecret
        {
            get { return _tokenSecret; }
            set { _tokenSecret = value; }
        }
        //-----------------------------------------------------------------------------------
        public DeviceBlockRcd()
            : base(DeviceBlockBaseTyp.Rcd)
        {
            ServiceCode = "";
            // TokenSecret is created here because OnFactory, OnRead and OnWrite only set or read
            // its Buffer and never create the object.
            TokenSecret = new DallasRomId();
        }
        //-----------------------------------------------------------------------------------
        // Both fields travel in every version of the block, so they follow the block's own
        // firmware support; no finer limit is known.
        public bool IsRazTmSupported()
        {
            return IsSupportedByFirmware;
        }
        //-----------------------------------------------------------------------------------
        public bool IsKeysSecretSupported()
        {
            return IsSupportedByFirmware;
        }
        //-----------------------------------------------------------------------------------
        protected override void OnFactory()
        {
            Ident = IdentTyp.ID;
            Slot = MirevelSlot.None;
            TryCount = 3;
            TimeOn = 0;
            FirstShl = 0;
            Checkback = 0;
            Siren = 0;
            FlagRS485 = 0;
            IdentInvert = 0;
            RazTm = 0;
            ServiceCode = "";
            // The token gets a new 8-byte buffer instead of keeping the previous key bytes; 8 is
            // the width that OnRead and OnWrite use for it.
            TokenSecret.Buffer = new byte[8];
        }
        //-----------------------------------------------------------------------------------
        protected override byte[] OnRead()
        {
            ByteList bl = new ByteList();

            // The field order here defines the byte layout, and OnWrite must read in exactly this
            // order. Inserting or moving a field shifts every later byte on both sides.
            bl.AddByte8(Version);
            bl.AddByte8((byte)Ident);
            bl.AddByte8((byte)Slot);
            bl.AddByte8(TryCount);
            // Little-endian puts the low byte first: TimeOn 300 (0x012C) is written as 0x2C and
            // then 0x01, at bytes 4 and 5.
            bl.AddByte16(TimeOn, Endianess.Little);
            bl.AddByte8(FirstShl);
            bl.AddByte8(Checkback);
            bl.AddByte8(Siren);
            bl.AddByte8(FlagRS485);
            bl.AddByte8(IdentInvert);
            bl.AddByte8(RazTm);
            // The service code occupies a fixed 8-byte field whatever the length of its text, so
            // the token that follows sits at a fixed position.
            bl.AddString(ServiceCode, SERVICE_CODE_SIZE);
            // AddBufferLimited bounds the token to 8 bytes, the same width that OnWrite takes
            // back.
            bl.AddBufferLimited(TokenSecret.Buffer, 8);

            return bl.Buffer;
        }
        //-----------------------------------------------------------------------------------
        protected override bool OnWrite(byte[] buffer)
        {
            ByteList bl = new ByteList(buffer);

            // The version byte is taken first, as in OnRead, so the remaining reads line up with
            // the layout.
            Version = bl.GetByte8();
            // The raw byte is cast straight to the enum; a value with no named member is kept as
            // it is, which C# enum casts allow.
            Ident = (IdentTyp)bl.GetByte8();
            Slot = (MirevelSlot)bl.GetByte8();
            TryCount = bl.GetByte8();
            // Read back in the same little-endian order: the bytes 0x2C and 0x01 give 300.
            TimeOn = bl.GetByte16(Endianess.Little);
            FirstShl = bl.GetByte8();
            Checkback = bl.GetByte8();
            Siren = bl.GetByte8();
            FlagRS485 = bl.GetByte8();
            IdentInvert = bl.GetByte8();
            RazTm = bl.GetByte8();
            ServiceCode = bl.GetString(SERVICE_CODE_SIZE, null);
            // GetBuffer(8) takes the last 8 bytes of the layout and replaces the token bytes
            // through the Buffer setter.
            TokenSecret.Buffer = bl.GetBuffer(8);

            // Reports success without looking at the buffer length, unlike the Mars variant, which
            // rejects a short block.
            return true;
        }
    }

    //***********************************************************************************
    /// <summary>
    /// Параметры ДУ приборов "Марс".
    /// Layout: version, ident type, try count, time on, first loop flag, siren, RS-485 flag, ident
    /// invert (8 bytes), then, only on devices that have one, the service code as a fixed 8-byte
    /// string: 8 or 16 bytes. The block travels at that length, so reading a 16-byte block tells
    /// that the device has the service code.
    /// </summary>
    public class DeviceBlockRcdMars : DeviceBlockBase
    {
        /// <summary>
        /// Size of the fixed part without the service code: eight single-byte fields.
        /// </summary>
        private const int BASE_SIZE = 8;

        private IdentTyp _ident;
        private byte _tryCount;
        /// <summary>
        /// One byte here, where DeviceBlockRcd keeps a 16-bit value, so the two layouts cannot be
        /// swapped for each other.
        /// </summary>
        private byte _timeOn;
        private byte _firstShl;
        private byte _siren;
        private byte _flagRS485;
        private byte _identInvert;
        private string _serviceCode;
        private bool _isServiceCodeSupported;
        //-----------------------------------------------------------------------------------
        public IdentTyp Ident
        {
            get { return _ident; }
            set { _ident = value; }
        }
        //-----------------------------------------------------------------------------------
        public byte TryCount
        {
            get { return _tryCount; }
            set { _tryCount = value; }
        }
        //-----------------------------------------------------------------------------------
        public byte TimeOn
        {
            get { return _timeOn; }
            set { _timeOn = value; }
        }
        //-----------------------------------------------------------------------------------
        public byte FirstShl
        {
            get { return _firstShl; }
            set { _firstShl = value; }
        }
        //-----------------------------------------------------------------------------------
        public byte Siren
        {
            get { return _siren; }
            set { _siren = value; }
        }
        //-----------------------------------------------------------------------------------
        public byte FlagRS485
        {
            get { return _flagRS485; }
            set { _flagRS485 = value; }
        }
        //-----------------------------------------------------------------------------------
        public byte IdentInvert
        {
            get { return _identInvert; }
            set { _identInvert = value; }
        }
        //-----------------------------------------------------------------------------------
        public string ServiceCode
        {
            get { return _serviceCode; }
            set { _serviceCode = value; }
        }
        //-----------------------------------------------------------------------------------
        // Kept in the saved configuration: it is learnt from the length of the block read.
        public bool IsServiceCodeSupported
        {
            get { return _isServiceCodeSupported; }
            set { _isServiceCodeSupported = value; }
        }
        //-----------------------------------------------------------------------------------
        public DeviceBlockRcdMars()
            : base(DeviceBlockBaseTyp.RcdMars)
        {
            ServiceCode = "";
        }
        //-----------------------------------------------------------------------------------
        protected override void OnFactory()
        {
            // IsServiceCodeSupported is left as it was, so a factory reset keeps the block length
            // learnt from the device.
            Ident = IdentTyp.ID;
            TryCount = 3;
            TimeOn = 0;
            FirstShl = 0;
            Siren = 0;
            FlagRS485 = 0;
            IdentInvert = 0;
            ServiceCode = "";
        }
        //-----------------------------------------------------------------------------------
        protected override byte[] OnRead()
        {
            ByteList bl = new ByteList();

            bl.AddByte8(Version);
            bl.AddByte8((byte)Ident);
            bl.AddByte8(TryCount);
            bl.AddByte8(TimeOn);
            bl.AddByte8(FirstShl);
            bl.AddByte8(Siren);
            bl.AddByte8(FlagRS485);
            bl.AddByte8(IdentInvert);
            // The service code is appended only when the flag is set, whether OnWrite learnt it or
            // the saved configuration restored it. The block sent back is therefore 8 bytes
            // without the code and 16 with it.
            if (IsServiceCodeSupported)
                bl.AddString(ServiceCode, DeviceBlockRcd.SERVICE_CODE_SIZE);

            return bl.Buffer;
        }
        //-----------------------------------------------------------------------------------
        protected override bool OnWrite(byte[] buffer)
        {
            // A block shorter than the fixed part is not this layout; nothing is taken.
            if (buffer.Length < BASE_SIZE)
                return false;

            ByteList bl = new ByteList(buffer);

            Version = bl.GetByte8();
            Ident = (IdentTyp)bl.GetByte8();
            TryCount = bl.GetByte8();
            TimeOn = bl.GetByte8();
            FirstShl = bl.GetByte8();
            Siren = bl.GetByte8();
            FlagRS485 = bl.GetByte8();
            IdentInvert = bl.GetByte8();

            // Example: a 16-byte block gives 16 >= 8 + 8, so the flag is set and the code is read.
            // A 12-byte block gives false, the flag clears and ServiceCode keeps its previous
            // value.
            IsServiceCodeSupported = buffer.Length >= BASE_SIZE + DeviceBlockRcd.SERVICE_CODE_SIZE;
            if (IsServiceCodeSupported)
                ServiceCode = bl.GetString(DeviceBlockRcd.SERVICE_CODE_SIZE, null);

            return true;
        }
    }
}
