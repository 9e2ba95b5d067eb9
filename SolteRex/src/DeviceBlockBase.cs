/*
 * Defines the common base for device configuration blocks and a small two-phone record. Each block
 * is built for one DeviceBlockBaseTyp, from which the constructor looks up its read and write
 * command codes and description, and Size comes from the same table. Subclasses supply OnRead,
 * OnWrite and OnFactory, and ToBuffer and FromBuffer wrap these with size handling. SetTypDevice
 * and SetVerDevice record which device and firmware the block talks to, and they fire hooks that
 * let subclasses recompute IsSupportedByFirmware. DeviceBlockEndPoint packs two fixed-width phone
 * strings into 32 bytes.
 */
using System;
using System.Xml.Serialization;
using SolteRex;

namespace SolteRex
{
    // The XmlInclude list lets XmlSerializer write and read any of these subclasses through a
    // DeviceBlockBase-typed reference, so a new block class serialized this way has to be added
    // here as well.
    [XmlInclude(typeof(DeviceBlockVersion))]
    [XmlInclude(typeof(DeviceBlockRs485))]
    [XmlInclude(typeof(DeviceBlockKeys))]
    [XmlInclude(typeof(DeviceBlockRcd))]
    [XmlInclude(typeof(DeviceBlockShls))]
    [XmlInclude(typeof(DeviceBlockData))]
    [XmlInclude(typeof(DeviceBlockSms))]
    [XmlInclude(typeof(DeviceBlockVoice))]
    [XmlInclude(typeof(DeviceBlockMi))]
    [XmlInclude(typeof(DeviceBlockMi2))]
    [XmlInclude(typeof(DeviceBlockDns2))]
    [XmlInclude(typeof(DeviceBlockEth2))]
    [XmlInclude(typeof(DeviceBlockDvn2))]
    [XmlInclude(typeof(DeviceBlockDvn3))]
    [XmlInclude(typeof(DeviceBlockDvn4))]
    [XmlInclude(typeof(DeviceBlockDvnZe))]
    [XmlInclude(typeof(DeviceBlockSti))]
    [XmlInclude(typeof(DeviceBlockLog))]
    [XmlInclude(typeof(DeviceBlockSchedules))]
    [XmlInclude(typeof(DeviceBlockPower))]
    [XmlInclude(typeof(DeviceBlockSoftwdt))]
    [XmlInclude(typeof(DeviceBlockOutputs))]
    [XmlInclude(typeof(DeviceBlockEgts))]
    [XmlInclude(typeof(DeviceBlockTamper))]
    [XmlInclude(typeof(DeviceBlockDns))]
    [XmlInclude(typeof(DeviceBlockMiMars))]
    [XmlInclude(typeof(DeviceBlockKeysMars))]
    [XmlInclude(typeof(DeviceBlockSibTrack))]
    [XmlInclude(typeof(DeviceBlockSibTrack2))]
    [XmlInclude(typeof(DeviceBlockUsers))]
    [XmlInclude(typeof(DeviceBlockPartite))]
    [XmlInclude(typeof(DeviceBlockPartite2))]
    [XmlInclude(typeof(DeviceBlockPartite3))]
    [XmlInclude(typeof(DeviceBlockRelays))]
    [XmlInclude(typeof(DeviceBlockRelays2))]
    [XmlInclude(typeof(DeviceBlockCalibr))]
    [XmlInclude(typeof(DeviceBlockDvn))]
    [XmlInclude(typeof(DeviceBlockPass))]
    [XmlInclude(typeof(DeviceBlockStrings))]
    [XmlInclude(typeof(DeviceBlockKeysTransCod))]
    [XmlInclude(typeof(DeviceBlockKts))]
    [XmlInclude(typeof(DeviceBlockShlsMars))]
    [XmlInclude(typeof(DeviceBlockRelaysPanel))]
    [XmlInclude(typeof(DeviceBlockTamperMars))]
    [XmlInclude(typeof(DeviceBlockOutputsMars))]
    [XmlInclude(typeof(DeviceBlockRcdMars))]
    [XmlInclude(typeof(DeviceBlockPassMars))]
    [XmlInclude(typeof(DeviceBlockSn))]
    [XmlInclude(typeof(DeviceBlockSmku))]
    [XmlInclude(typeof(DeviceBlockTelecom))]
    [XmlInclude(typeof(DeviceBlockEth))]
    [XmlInclude(typeof(DeviceBlockPresence))]
    [XmlInclude(typeof(DeviceBlockTranzit))]
    [XmlInclude(typeof(DeviceBlockWifi))]
    [XmlInclude(typeof(DeviceBlockKeys2))]
    [XmlInclude(typeof(DeviceBlockOutputs2))]
    [XmlInclude(typeof(DeviceBlockOutputs2Remote))]
    [XmlInclude(typeof(DeviceBlockDallas))]
    [XmlInclude(typeof(DeviceBlockTelem))]
    [XmlInclude(typeof(DeviceBlockTelemEx))]
    [XmlInclude(typeof(DeviceBlockDvnEx))]
    [XmlInclude(typeof(DeviceBlockShlsRemote))]
    [XmlInclude(typeof(DeviceBlockTelemEasy))]
    public abstract class DeviceBlockBase : ModuleNotifyBase, IMarshalBuffer
    {
        // The block kind is fixed at construction and selects Size, the command codes, the
        // description and the special cases in ToBuffer and FromBuffer.
        private DeviceBlockBaseTyp _typ;
        private byte _version;
        private byte _versionFactory;
        private MirevelDeviceTyp _typDevice;
        private MsrvCommandCode _cmdRead;
        private MsrvCommandCode _cmdWrite;
        private string _desc;
        private bool _isWrite;
        private bool _isRead;
        private byte _verHi;
        private byte _verLo;
        private byte _verLit;
        private byte _verHwRev;
        private byte _verSwRev;
        private byte _verProcRev;
        private bool _isSupportedByFirmware;
        // Holds the last buffer produced by ToBuffer and is overwritten on each call.
        private byte[] _dataBuffer;
        private bool _isDirty;

        protected byte VersionFactory
        {
            get { return _versionFactory; }
            set { _versionFactory = value; }
        }

        // Typ, CmdRead, CmdWrite and Desc have no setters, so XmlSerializer skips them. After
        // deserialization they come from the concrete class's constructor.
        public DeviceBlockBaseTyp Typ
        {
            get { return _typ; }
        }

        public byte Version
        {
            get { return _version; }
            set { _version = value; }
        }

        // The expected byte length of the block, looked up from the table by Typ on every access
        // rather than stored.
        public int Size
        {
            get { return DeviceBlockBaseTable.GetSize(Typ); }
        }

        public MirevelDeviceTyp TypDevice
        {
            get { return _typDevice; }
            set { _typDevice = value; }
        }
        
        public MsrvCommandCode CmdRead
        {
            get { return _cmdRead; }
        }

        public MsrvCommandCode CmdWrite
        {
            get { return _cmdWrite; }
        }

        public string Desc
        {
            get { return _desc; }
        }

        [XmlIgnore]
        public bool IsWrite
        {
            get { return _isWrite; }
            set { _isWrite = value; }
        }

        [XmlIgnore]
        public bool IsRead
        {
            get { return _isRead; }
            set { _isRead = value; }
        }

        public byte VerHi
        {
            get { return _verHi; }
            set { _verHi = value; }
        }

        public byte VerLo
        {
            get { return _verLo; }
            set { _verLo = value; }
        }

        public byte VerLit
        {
            get { return _verLit; }
            set { _verLit = value; }
        }

        public byte VerHwRev
        {
            get { return _verHwRev; }
            set { _verHwRev = value; }
        }

        public byte VerSwRev
        {
            get { return _verSwRev; }
            set { _verSwRev = value; }
        }

        public byte VerProcRev
        {
            get { return _verProcRev; }
            set { _verProcRev = value; }
        }

        public bool IsSupportedByFirmware
        {
            get { return _isSupportedByFirmware; }
            set { _isSupportedByFirmware = value; }
        }

        [XmlIgnore]
        public int PartialBlock { get; set; }
        public bool IsDirty
        {
            get { return _isDirty; }
            set { _isDirty = value; }
        }

        // Version and VersionFactory both start at 170, so Factory restores the same value. The
        // all-zero version triple reads as unknown to IsVerKnown, and IsSupportedByFirmware stays
        // true until a hook decides otherwise. PartialBlock starts at -1 and IsDirty starts true.
        public DeviceBlockBase(DeviceBlockBaseTyp typ)
        {
            _typ = typ;

            _version = 170;
            _versionFactory = 170;
            _cmdRead = DeviceBlockBaseTable.GetCommandCode(_typ, false);
            _cmdWrite = DeviceBlockBaseTable.GetCommandCode(_typ, true);
            _desc = DeviceBlockBaseTable.GetDesc(_typ);
            IsWrite = false;
            IsRead = false;
            VerHi = 0;
            VerLo = 0;
            VerLit = 0;
            VerHwRev = 0;
            VerSwRev = 0;
            IsSupportedByFirmware = true;
            _dataBuffer = null;
            PartialBlock = -1;
            IsDirty = true;
        }

        // Use this rather than the TypDevice setter, which skips the hook. It does not rerun
        // OnSetVerDevice, so a block whose version check reads TypDevice needs the device type set
        // before SetVerDevice or Factory is called.
        public void SetTypDevice(MirevelDeviceTyp typDevice)
        {
            _typDevice = typDevice;
            OnSetTypDevice(typDevice);
        }

        protected virtual void OnSetTypDevice(MirevelDeviceTyp typDevice)
        {
        }

        // An all-zero hi.lo.lit triple is treated as "version not reported" and leaves the stored
        // version untouched, including the three revisions; the hook still runs so subclasses can
        // re-evaluate support.
        public void SetVerDevice(byte hi, byte lo, byte lit, byte hwRev, byte swRev, byte procRev)
        {
            if (hi != 0 || lo != 0 || lit != 0)
            {
                VerHi = hi;
                VerLo = lo;
                VerLit = lit;
                VerHwRev = hwRev;
                VerSwRev = swRev;
                VerProcRev = procRev;
            }
            OnSetVerDevice();
        }

        // Returns true when any of hi, lo or lit is non-zero; the three revision bytes are not
        // considered.
        public bool IsVerKnown()
        {
            if (VerHi == 0 && VerLo == 0 && VerLit == 0)
                return false;

            return true;
        }

        // Compares hi, then lo, then lit, and returns true only when the stored version is
        // strictly lower; an equal version does not count as below. For example, stored 1.3.0
        // against (1, 3, 1) passes the equal hi and lo checks and returns true at lit 0 < 1. An
        // unreported 0.0.0 is below any non-zero target, so callers pair this with IsVerKnown.
        public bool IsVerBelow(byte hi, byte lo, byte lit)
        {
            if (VerHi > hi)
                return false;

            if (VerHi < hi)
                return true;

            if (VerLo > lo)
                return false;

            if (VerLo < lo)
                return true;
            
            if (VerLit > lit)
                return false;

            if (VerLit < lit)
                return true;

            return false;
        }

        protected virtual void OnSetVerDevice()
        {
        }

        // Resets Version to the factory value and marks the block dirty. The subclass then resets
        // its own fields, and only after that does OnSetVerDevice re-evaluate support with the
        // current device type and version.
        public void Factory()
        {
            Version = VersionFactory;
            IsDirty = true;
            OnFactory();
            OnSetVerDevice();
        }

        // By default a block has one part and a partial size of 0; subclasses may override both.
        public virtual int GetPartialParts()
        {
            return 1;
        }

        public virtual int GetPartialSize()
        {
            return 0;
        }

        // Serializes through OnRead. For every type except the eight listed, a result shorter than
        // Size has its shortfall passed, negated, to Mem.Resize: with Size 264 and 260 bytes from
        // OnRead, d is 4 and Resize gets -4. The listed types return exactly what OnRead produced,
        // and no branch acts on a result that is already Size or longer.
        public byte[] ToBuffer()
        {
            _dataBuffer = this.OnRead();
            
            if (_typ != DeviceBlockBaseTyp.Rs485 && 
                _typ != DeviceBlockBaseTyp.ShlsMars &&
                _typ != DeviceBlockBaseTyp.OutputsMars &&
                _typ != DeviceBlockBaseTyp.RcdMars &&
                _typ != DeviceBlockBaseTyp.SibCalib_0_0 &&
                _typ != DeviceBlockBaseTyp.Outputs2 && 
                _typ != DeviceBlockBaseTyp.Outputs2Remote &&
                _typ != DeviceBlockBaseTyp.ShlsRemote &&
                _dataBuffer.Length < Size)
            {
                int d = (Size - _dataBuffer.Length);
                _dataBuffer = Mem.Resize(_dataBuffer, -d);
            }
            
            return _dataBuffer;
        }

        // Passes buffer to OnWrite only when it is non-null and its length equals Size; otherwise
        // the block keeps its current values and nothing reports the rejection. For example, a
        // 100-byte buffer for a block whose Size is 72 is dropped. The ten types checked below
        // have usedSize forced to Size, so for them any non-null buffer reaches OnWrite whatever
        // its length.
        public void FromBuffer(byte[] buffer)
        {
            int usedSize = buffer != null ? buffer.Length : 0;
            
            if (_typ == DeviceBlockBaseTyp.Rs485)
                usedSize = Size;

            if (_typ == DeviceBlockBaseTyp.ShlsMars)
                usedSize = Size;

            if (_typ == DeviceBlockBaseTyp.OutputsMars)
                usedSize = Size;

            if (_typ == DeviceBlockBaseTyp.RcdMars)
                usedSize = Size;

            if (_typ == DeviceBlockBaseTyp.SibCalib_0_0 )
                usedSize = Size;

            if (_typ == DeviceBlockBaseTyp.Outputs2 )
                usedSize = Size;

            if (_typ == DeviceBlockBaseTyp.Outputs2Remote )
                usedSize = Size;

            if (_typ == DeviceBlockBaseTyp.ShlsRemote)
                usedSize = Size;

            if (_typ == DeviceBlockBaseTyp.Version )
                usedSize = Size;

            if (_typ == DeviceBlockBaseTyp.Telem )
                usedSize = Size;

            if (buffer != null && usedSize == Size)
            {
                this.OnWrite(buffer);
            }
        }

        // OnFactory resets the subclass fields, OnRead returns the block's wire bytes and OnWrite
        // parses them back.
        protected abstract void OnFactory();
        protected abstract bool OnWrite(byte[] buffer);
        protected abstract byte[] OnRead();
    }

    /// <summary>
    /// Holds two phone numbers, each stored as a fixed 16-byte string, which gives the 32-byte
    /// TOTAL_SIZE.
    /// </summary>
    public class DeviceBlockEndPoint
    {
        private string[] _phones;
        const int PHONE_COUNT = 2;
        public const int PHONE_SIZE = 16;
        public const int TOTAL_SIZE = 32;

        public string[] Phones
        {
            get { return _phones; }
            set { _phones = value; }
        }

        /// <summary>
        /// Computed on each access: getting encodes Phones, and setting decodes into the existing
        /// Phones array.
        /// </summary>
        [XmlIgnore]
        public byte[] Buffer
        {
            get { return this.Read(); }
            set { this.Write(value); }
        }

        public DeviceBlockEndPoint()
        {
            Phones = new string[PHONE_COUNT];
            for (int i = 0; i < PHONE_COUNT; i++)
                Phones[i] = "";
        }

        public void Factory()
        {
            for (int i = 0; i < PHONE_COUNT; i++)
                Phones[i] = "";
        }

        /// <summary>
        /// Null entries are replaced with empty strings before encoding, so reading Buffer can
        /// change the Phones array. Each entry takes PHONE_SIZE bytes, in index order.
        /// </summary>
        private byte[] Read()
        {
            var bl = new ByteList();
            for (int i = 0; i < PHONE_COUNT; i++)
            {
                if (Phones[i] == null)
                    Phones[i] = "";
             
                bl.AddString(Phones[i], PHONE_SIZE);
            }
            
            return bl.Buffer;
        }

        /// <summary>
        /// Reads PHONE_COUNT strings of PHONE_SIZE bytes each into the existing array, and needs
        /// Phones to still have at least two slots.
        /// </summary>
        private void Write(byte[] buffer)
        {
            var bl = new ByteList(buffer);
            for (int i = 0; i < PHONE_COUNT; i++)
                Phones[i] = bl.GetString(PHONE_SIZE, null);
        }
    }
}
