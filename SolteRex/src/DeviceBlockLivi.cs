/*
 * Maps the LiVi radio sensor settings between a 964-byte device image and editable objects.
 * DeviceBlockLivi holds the device serial number and 64 DeviceBlockLiviSensor records, and
 * concatenates their 15-byte buffers in index order. Each record decodes its last eight bytes in
 * one of two ways, chosen by its own type and channel number. Key fob channels other than 0 carry
 * four button settings, and every other record carries a parameter byte, a loop block and reserved
 * bytes. The same test guards both Read and Write, which keeps the two encodings in step.
 */
using System;
using System.Xml.Serialization;

namespace SolteRex
{
    //***********************************************************************************
    /// <summary>
    /// Канал радиодатчика LiVi. Layout: тип (2 байта, 0 - место свободно), серийный номер датчика
    /// (4 байта), номер канала (0 - основной), затем 8 байт: у датчика - параметр (биты 0-5 - номер
    /// выхода реле, розетки, сирены), шлейф (5 байт) и 2 байта резерва; у второго канала брелока -
    /// по два байта на кнопку 1-4: действие (биты 0-3), нажатие (биты 4-6), принуждение (бит 7) и
    /// параметр (раздел для постановки, выход для управления): 15 байт.
    /// </summary>
    public class DeviceBlockLiviSensor
    {
        /// <summary>
        /// 2 type bytes + 4 serial bytes + 1 channel byte + 8 tail bytes. Both branches of Read
        /// emit 8 tail bytes: 1 + 5 + 2 with a loop block of the layout's 5 bytes, or 4 × 2 for the
        /// buttons.
        /// </summary>
        public const int TOTAL_SIZE = 15;
        private const int RESERVED_SIZE = 2;
        private const int BUTTONS_COUNT = 4;

        // Коды типов датчиков LiVi (LTyp), которые программа различает.
        private const ushort LTYP_KEYFOB = 4097;         // брелок (второй канал - настройки кнопок)
        private const ushort LTYP_OUTLET = 4098;         // радиорозетка
        private const ushort LTYP_SIREN = 4099;          // сирена
        private const ushort LTYP_TS = 4101;             // датчик температуры (внутренний и два внешних)
        private const ushort LTYP_HTS = 4102;            // датчик температуры и влажности
        private const ushort LTYP_GLASS = 4103;          // разбитие стекла + геркон, два канала
        private const ushort LTYP_WATER_LEAK = 4104;     // протечка воды LEDW-WS601, каналы A и B
        private const ushort LTYP_WATER_LEAK_WIRE = 4111;// протечка воды по проводу LDWS-WS603, каналы A и B
        private const ushort LTYP_RELAY = 4117;          // реле LRM-RL401.2
        private const ushort LTYP_RELAY_RL = 4118;       // реле LRM-RL401, каналы R и L
        private const ushort LTYP_SIREN_24V = 4119;      // сирена с питанием 24 В

        /// <summary>
        /// A value of 0 here marks a free slot; GetChannelBySerial and GetStateInfo of
        /// DeviceBlockLivi skip such records.
        /// </summary>
        private ushort _lTyp;
        private uint _lSrl;
        private byte _lNumCh;
        private byte _lPrm;
        private DeviceBlockShl _shl;
        private byte[] _reserved;
        /// <summary>
        /// Per-button settings, indexed 0..3 for buttons 1..4. They are allocated at field
        /// initialization, so they exist before the constructor's Factory call fills them.
        /// </summary>
        private EAction[] _kfAction = new EAction[BUTTONS_COUNT];
        private ELiviState[] _kfState = new ELiviState[BUTTONS_COUNT];
        private bool[] _kfDuress = new bool[BUTTONS_COUNT];
        /// <summary>
        /// _kfParamOut and _kfParamRaz share one byte on the device: Write stores that byte into
        /// both, and Read picks one of them by the button's action.
        /// </summary>
        private byte[] _kfParamOut = new byte[BUTTONS_COUNT];
        private int[] _kfParamRaz = new int[BUTTONS_COUNT];
        //-----------------------------------------------------------------------------------
        public ushort LTyp
        {
            get { return _lTyp; }
            set { _lTyp = value; }
        }
        //-----------------------------------------------------------------------------------
        public uint LSrl
        {
            get { return _lSrl; }
            set { _lSrl = value; }
        }
        //-----------------------------------------------------------------------------------
        public byte LNumCh
        {
            get { return _lNumCh; }
            set { _lNumCh = value; }
        }
        //-----------------------------------------------------------------------------------
        public byte LPrm
        {
            get { return _lPrm; }
            set { _lPrm = value; }
        }
        //-----------------------------------------------------------------------------------
        public DeviceBlockShl Shl
        {
            get { return _shl; }
            set { _shl = value; }
        }
        //-----------------------------------------------------------------------------------
        public byte[] Reserved
        {
            get { return _reserved; }
            set { _reserved = value; }
        }
        //-----------------------------------------------------------------------------------
        // Настройки кнопок брелока (хранятся во втором канале брелока).
        public EAction KFAction1 { get { return _kfAction[0]; } set { _kfAction[0] = value; } }
        public EAction KFAction2 { get { return _kfAction[1]; } set { _kfAction[1] = value; } }
        public EAction KFAction3 { get { return _kfAction[2]; } set { _kfAction[2] = value; } }
        public EAction KFAction4 { get { return _kfAction[3]; } set { _kfAction[3] = value; } }
        public ELiviState KFState1 { get { return _kfState[0]; } set { _kfState[0] = value; } }
        public ELiviState KFState2 { get { return _kfState[1]; } set { _kfState[1] = value; } }
        public ELiviState KFState3 { get { return _kfState[2]; } set { _kfState[2] = value; } }
        public ELiviState KFState4 { get { return _kfState[3]; } set { _kfState[3] = value; } }
        public bool KFDuress1 { get { return _kfDuress[0]; } set { _kfDuress[0] = value; } }
        public bool KFDuress2 { get { return _kfDuress[1]; } set { _kfDuress[1] = value; } }
        public bool KFDuress3 { get { return _kfDuress[2]; } set { _kfDuress[2] = value; } }
        public bool KFDuress4 { get { return _kfDuress[3]; } set { _kfDuress[3] = value; } }
        public byte KFParamOut1 { get { return _kfParamOut[0]; } set { _kfParamOut[0] = value; } }
        public byte KFParamOut2 { get { return _kfParamOut[1]; } set { _kfParamOut[1] = value; } }
        public byte KFParamOut3 { get { return _kfParamOut[2]; } set { _kfParamOut[2] = value; } }
        public byte KFParamOut4 { get { return _kfParamOut[3]; } set { _kfParamOut[3] = value; } }
        /// <summary>
        /// Stored as int but written as a single byte, so only the low eight bits reach the device:
        /// 300 is written as 44.
        /// </summary>
        public int KFParamRaz1 { get { return _kfParamRaz[0]; } set { _kfParamRaz[0] = value; } }
        public int KFParamRaz2 { get { return _kfParamRaz[1]; } set { _kfParamRaz[1] = value; } }
        public int KFParamRaz3 { get { return _kfParamRaz[2]; } set { _kfParamRaz[2] = value; } }
        public int KFParamRaz4 { get { return _kfParamRaz[3]; } set { _kfParamRaz[3] = value; } }
        //-----------------------------------------------------------------------------------
        [XmlIgnore] public bool LiviIsKeyFob { get { return LTyp == LTYP_KEYFOB; } }
        [XmlIgnore] public bool LiviIsOutlet { get { return LTyp == LTYP_OUTLET; } }
        /// <summary>
        /// Two type codes count as a siren, the ordinary one and the 24 V one. LiviIsRelay matches
        /// only LTYP_RELAY, while LTYP_RELAY_RL counts only as multichannel.
        /// </summary>
        [XmlIgnore] public bool LiviIsSiren { get { return LTyp == LTYP_SIREN || LTyp == LTYP_SIREN_24V; } }
        [XmlIgnore] public bool LiviIsRelay { get { return LTyp == LTYP_RELAY; } }
        [XmlIgnore] public bool LiviIsTS { get { return LTyp == LTYP_TS; } }
        [XmlIgnore] public bool LiviIsHTS { get { return LTyp == LTYP_HTS; } }
        [XmlIgnore] public bool LiviIsGlass { get { return LTyp == LTYP_GLASS; } }
        [XmlIgnore] public bool LiviIsWaterLeak { get { return LTyp == LTYP_WATER_LEAK; } }
        /// <summary>
        /// Каналы датчика регистрируются отдельными записями с тем же серийным номером.
        /// </summary>
        [XmlIgnore]
        public bool LiviIsMultichannel
        {
            // Radio water leak, wire water leak, glass break and the R/L relay are the four types
            // reported as multichannel.
            get { return LiviIsWaterLeak || LiviIsGlass || LTyp == LTYP_WATER_LEAK_WIRE || LTyp == LTYP_RELAY_RL; }
        }
        //-----------------------------------------------------------------------------------
        [XmlIgnore]
        public byte[] Buffer
        {
            // Every get builds a fresh array from the fields, and every set decodes one. XmlIgnore
            // keeps the raw bytes out of XML, where the separate public properties are serialized
            // instead.
            get { return Read(); }
            set { Write(value); }
        }
        //-----------------------------------------------------------------------------------
        public DeviceBlockLiviSensor()
        {
            // Shl must exist before Factory runs, because Factory resets it through Shl.Factory
            // rather than replacing it.
            Shl = new DeviceBlockShl();
            Factory();
        }
        //-----------------------------------------------------------------------------------
        public void Factory()
        {
            LTyp = 0;
            LSrl = 0;
            LNumCh = 0;
            LPrm = 0;
            Shl.Factory();
            // A new zeroed array replaces the reserved bytes instead of the old one being cleared.
            Reserved = new byte[RESERVED_SIZE];
            for (int i = 0; i < BUTTONS_COUNT; i++)
            {
                _kfAction[i] = EAction.None;
                _kfState[i] = ELiviState.None;
                _kfDuress[i] = false;
                _kfParamOut[i] = 0;
                _kfParamRaz[i] = 0;
            }
        }
        //-----------------------------------------------------------------------------------
        private byte[] Read()
        {
            ByteList bl = new ByteList();

            // Type and serial are little-endian: type 4097 (0x1001) is written as bytes 01 10.
            bl.AddByte16(LTyp, Endianess.Little);
            bl.AddByte32(LSrl, Endianess.Little);
            bl.AddByte8(LNumCh);

            // Channel 0 of a key fob is its main record and uses the ordinary tail; only a key
            // fob's other channels hold button settings.
            if (LiviIsKeyFob && LNumCh != 0)
            {
                for (int i = 0; i < BUTTONS_COUNT; i++)
                {
                    // Action goes in bits 0-3, press state in bits 4-6 and duress in bit 7. Action
                    // 3 and state 2 with duress give 0x03 | 0x20 | 0x80 = 0xA3. Higher bits of the
                    // enum values are masked off.
                    int flags = ((int)_kfAction[i] & 0x0F) | (((int)_kfState[i] & 0x07) << 4) | (_kfDuress[i] ? 0x80 : 0);
                    bl.AddByte8((byte)flags);
                    // For an output action the byte is the output number, otherwise it is the
                    // partition number; only the chosen one is written.
                    bl.AddByte8(_kfAction[i] == EAction.Out ? _kfParamOut[i] : (byte)_kfParamRaz[i]);
                }
            }
            else
            {
                bl.AddByte8(LPrm);
                bl.AddBufferLimited(Shl.Buffer, DeviceBlockShl.TOTAL_SIZE);
                bl.AddBufferLimited(Reserved, RESERVED_SIZE);
            }

            return bl.Buffer;
        }
        //-----------------------------------------------------------------------------------
        private void Write(byte[] buffer)
        {
            ByteList bl = new ByteList(buffer);

            // Type and channel are read first because they decide how the remaining eight bytes
            // are decoded.
            LTyp = bl.GetByte16(Endianess.Little);
            LSrl = bl.GetByte32(Endianess.Little);
            LNumCh = bl.GetByte8();

            // Only one of the two branches runs, so the fields of the other encoding keep their
            // earlier values rather than being reset.
            if (LiviIsKeyFob && LNumCh != 0)
            {
                for (int i = 0; i < BUTTONS_COUNT; i++)
                {
                    // 0xA3 decodes back to action 3, state (0xA3 >> 4) & 7 = 2 and duress set.
                    byte flags = bl.GetByte8();
                    byte param = bl.GetByte8();
                    _kfAction[i] = (EAction)(flags & 0x0F);
                    _kfState[i] = (ELiviState)((flags >> 4) & 0x07);
                    _kfDuress[i] = (flags & 0x80) != 0;
                    // The byte itself does not say which meaning it has, so both arrays take it
                    // and Read later selects one by the action.
                    _kfParamOut[i] = param;
                    _kfParamRaz[i] = param;
                }
            }
            else
            {
                LPrm = bl.GetByte8();
                Shl.Buffer = bl.GetBuffer(DeviceBlockShl.TOTAL_SIZE);
                Reserved = bl.GetBuffer(RESERVED_SIZE);
            }
        }
    }

    //***********************************************************************************
    /// <summary>
    /// Настройки радиодатчиков LiVi. Layout: серийный номер прибора, для которого записаны датчики
    /// (4 байта; 0 - не задан), затем 64 канала по 15 байт: 964 байта.
    /// </summary>
    public class DeviceBlockLivi : ModuleNotifyBase
    {
        /// <summary>
        /// 64 records × 15 bytes after the 4-byte serial give the 964-byte block.
        /// </summary>
        private const int SENSORS_COUNT = 64;

        private uint _snChange;
        private DeviceBlockLiviSensor[] _sensors;
        //-----------------------------------------------------------------------------------
        public uint SnChange
        {
            get { return _snChange; }
            set { _snChange = value; }
        }
        //-----------------------------------------------------------------------------------
        public DeviceBlockLiviSensor[] Sensors
        {
            get { return _sensors; }
            set { _sensors = value; }
        }
        //-----------------------------------------------------------------------------------
        [XmlIgnore]
        public byte[] Buffer
        {
            get { return Read(); }
            set { Write(value); }
        }
        //-----------------------------------------------------------------------------------
        public DeviceBlockLivi()
            : base()
        {
            // Every slot gets an object up front, so Read, Write, Factory and the lookups index
            // Sensors without null checks. All these loops run to SENSORS_COUNT, so a replacement
            // array must keep 64 non-null entries.
            Sensors = new DeviceBlockLiviSensor[SENSORS_COUNT];
            for (int i = 0; i < SENSORS_COUNT; i++)
                Sensors[i] = new DeviceBlockLiviSensor();
        }
        //-----------------------------------------------------------------------------------
        public void Factory()
        {
            SnChange = 0;
            for (int i = 0; i < SENSORS_COUNT; i++)
                Sensors[i].Factory();
        }
        //-----------------------------------------------------------------------------------
        /// <summary>
        /// Канал ch датчика с серийным номером lSerial; null, если такого нет.
        /// </summary>
        public DeviceBlockLiviSensor GetChannelBySerial(uint lSerial, int ch)
        {
            for (int i = 0; i < SENSORS_COUNT; i++)
            {
                // Free slots (LTyp 0) are skipped even when their serial and channel match, and
                // the first match in index order wins. ch is compared with the byte LNumCh, so a
                // ch outside 0..255 finds nothing and the method returns null.
                if (Sensors[i].LTyp != 0 && Sensors[i].LSrl == lSerial && Sensors[i].LNumCh == ch)
                    return Sensors[i];
            }

            return null;
        }
        //-----------------------------------------------------------------------------------
        /// <summary>
        /// Текст состояния датчика idx; пустой для свободного места.
        /// </summary>
        public string GetStateInfo(DiagShlState state, int idx)
        {
            // Bounds are checked before Sensors[idx] is touched. An index of -1 or 64, or a free
            // slot, gives an empty string instead of the state text.
            if (idx < 0 || idx >= SENSORS_COUNT || Sensors[idx].LTyp == 0)
                return "";

            // The text comes only from state; the sensor record serves just to tell a used slot
            // from a free one.
            return state.ToText();
        }
        //-----------------------------------------------------------------------------------
        private byte[] Read()
        {
            ByteList bl = new ByteList();

            bl.AddByte32(SnChange, Endianess.Little);
            for (int i = 0; i < SENSORS_COUNT; i++)
                bl.AddBuffer(Sensors[i].Buffer);

            return bl.Buffer;
        }
        //-----------------------------------------------------------------------------------
        private void Write(byte[] buffer)
        {
            ByteList bl = new ByteList(buffer);

            SnChange = bl.GetByte32(Endianess.Little);
            for (int i = 0; i < SENSORS_COUNT; i++)
                Sensors[i].Buffer = bl.GetBuffer(DeviceBlockLiviSensor.TOTAL_SIZE);
        }
    }
}
