/*
 * Describes one output's configuration in two layers and converts each layer to a fixed-size byte
 * record. CommonBlockOutput holds the parameters every output block shares, and DeviceBlockOutput2
 * wraps one of them with circuit-control flags and three lists of event codes. Each class's Buffer
 * property runs its private Read or Write. DeviceBlockOutput2 places the common record first by
 * going through CommonDataBlock.Buffer. Its Name, Tactic and WorkTime pass through to that shared
 * object. ApplyTactic and CopyConfig fill the event lists, while EvIsEnabled and IsSameOutputs2
 * look codes up in them.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Xml.Serialization;

namespace SolteRex
{
    //***********************************************************************************
    /// <summary>
    /// Общие параметры выхода, одинаковые для всех блоков выходов: тактика, имя, задержки и
    /// режим работы (времена в мс, UInt32.MaxValue - постоянно).
    /// Layout: tactic, work mode (0 - constant, else pulses), control, invert (1 byte each), delay
    /// in seconds, delay before, work time, pulse on time, pulse off time (32 bits each,
    /// little-endian), name as a fixed 32-byte string: 56 bytes.
    /// </summary>
    public class CommonBlockOutput
    {
        public const int NAME_SIZE = 32;
        /// <summary>
        /// Four one-byte fields, five four-byte times and the 32-byte name give 4 + 20 + 32 = 56
        /// bytes. Read and Write must keep to this count, and DeviceBlockOutput2 reserves exactly
        /// this much for the common record.
        /// </summary>
        public const int TOTAL_SIZE = 4 + 5 * 4 + NAME_SIZE;

        private OutputTactic _tactic;
        private byte _workMode;
        private byte _control;
        private byte _invert;
        private UInt32 _delaySec;
        private UInt32 _delayBefore;
        private UInt32 _workTime;
        private UInt32 _workTimeOn1;
        private UInt32 _workTimeOff1;
        private string _name;
        //-----------------------------------------------------------------------------------
        public OutputTactic Tactic
        {
            get { return _tactic; }
            set { _tactic = value; }
        }
        //-----------------------------------------------------------------------------------
        public byte WorkMode
        {
            get { return _workMode; }
            set { _workMode = value; }
        }
        //-----------------------------------------------------------------------------------
        // Контроль цепи выхода.
        public byte Control
        {
            get { return _control; }
            set { _control = value; }
        }
        //-----------------------------------------------------------------------------------
        public byte Invert
        {
            get { return _invert; }
            set { _invert = value; }
        }
        //-----------------------------------------------------------------------------------
        // Задержка ручных тактик, с.
        public UInt32 DelaySec
        {
            get { return _delaySec; }
            set { _delaySec = value; }
        }
        //-----------------------------------------------------------------------------------
        public UInt32 DelayBefore
        {
            get { return _delayBefore; }
            set { _delayBefore = value; }
        }
        //-----------------------------------------------------------------------------------
        public UInt32 WorkTime
        {
            get { return _workTime; }
            set { _workTime = value; }
        }
        //-----------------------------------------------------------------------------------
        public UInt32 WorkTimeOn1
        {
            get { return _workTimeOn1; }
            set { _workTimeOn1 = value; }
        }
        //-----------------------------------------------------------------------------------
        public UInt32 WorkTimeOff1
        {
            get { return _workTimeOff1; }
            set { _workTimeOff1 = value; }
        }
        //-----------------------------------------------------------------------------------
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        //-----------------------------------------------------------------------------------
        [XmlIgnore]
        public byte[] Buffer
        {
            // Each get builds a new array from the current fields, and each set parses a buffer
            // into them. The property is kept out of XML so the same values are not saved twice,
            // once as properties and once as bytes.
            get { return Read(); }
            set { Write(value); }
        }
        //-----------------------------------------------------------------------------------
        public CommonBlockOutput()
        {
            // Only the name is set here. The other fields stay at their zero defaults until
            // Factory or Write runs, so a fresh object has WorkTime 0 rather than UInt32.MaxValue
            // and pulse times of 0 rather than 1000.
            Name = "";
        }
        //-----------------------------------------------------------------------------------
        public void Factory()
        {
            // Not configured, unnamed, switched on for good with no delay; the pulse times are
            // those a switch to pulse mode starts from.
            Tactic = OutputTactic.Unknown;
            Name = "";
            WorkMode = 0;
            Control = 0;
            Invert = 0;
            DelaySec = 0;
            DelayBefore = 0;
            WorkTime = UInt32.MaxValue;
            WorkTimeOn1 = 1000;
            WorkTimeOff1 = 1000;
        }
        //-----------------------------------------------------------------------------------
        private byte[] Read()
        {
            ByteList bl = new ByteList();

            // Fields go out in layout order. The tactic is at offset 0, the mode, control and
            // invert bytes at 1 to 3, the five times at 4, 8, 12, 16 and 20, and the name from 24
            // to 55.
            bl.AddByte8((byte)Tactic);
            bl.AddByte8(WorkMode);
            bl.AddByte8(Control);
            bl.AddByte8(Invert);
            // Times are written least significant byte first. The factory 1000 of WorkTimeOn1
            // becomes E8 03 00 00, and UInt32.MaxValue becomes FF FF FF FF.
            bl.AddByte32(DelaySec, Endianess.Little);
            bl.AddByte32(DelayBefore, Endianess.Little);
            bl.AddByte32(WorkTime, Endianess.Little);
            bl.AddByte32(WorkTimeOn1, Endianess.Little);
            bl.AddByte32(WorkTimeOff1, Endianess.Little);
            bl.AddString(Name, NAME_SIZE);

            return bl.Buffer;
        }
        //-----------------------------------------------------------------------------------
        private void Write(byte[] buffer)
        {
            ByteList bl = new ByteList(buffer);

            // Any byte value becomes an OutputTactic, whether the enum names it or not, and Read
            // writes the same byte back.
            Tactic = (OutputTactic)bl.GetByte8();
            WorkMode = bl.GetByte8();
            Control = bl.GetByte8();
            Invert = bl.GetByte8();
            DelaySec = bl.GetByte32(Endianess.Little);
            DelayBefore = bl.GetByte32(Endianess.Little);
            WorkTime = bl.GetByte32(Endianess.Little);
            WorkTimeOn1 = bl.GetByte32(Endianess.Little);
            WorkTimeOff1 = bl.GetByte32(Endianess.Little);
            // Mirrors Read field for field. A change to the order or size in one must be made in
            // the other and in TOTAL_SIZE.
            Name = bl.GetString(NAME_SIZE, null);
        }
    }

    //***********************************************************************************
    /// <summary>
    /// Выход: общие параметры, контроль цепи и реакция на события (до EVENTS_COUNT событий
    /// включения, выключения и безусловного выключения), плюс состояние его строки в окне
    /// (видимость настроек, список тактик). The same record serves every output block and the
    /// user reaction templates saved to files.
    /// Layout: common part (CommonBlockOutput, 56 bytes), control break, control short, control
    /// when active, restart on new event (1 byte each), activation, deactivation and
    /// unconditional deactivation event codes (15 x 16 bits each, little-endian, 0 - empty),
    /// 2 reserved bytes: 152 bytes.
    /// </summary>
    public class DeviceBlockOutput2
    {
        /// <summary>
        /// Every event list has this many slots both on the wire and in memory. The constructor
        /// sizes the arrays with it, and all loops below walk this many slots.
        /// </summary>
        public const int EVENTS_COUNT = 15;
        public const int TOTAL_SIZE = 152;
        /// <summary>
        /// This is whatever the common record, the control bytes and the event lists leave of the
        /// 152 bytes: 152 - 56 - 4 - 3 * 15 * 2 = 2.
        /// </summary>
        private const int RESERVED_SIZE = TOTAL_SIZE - CommonBlockOutput.TOTAL_SIZE - 4 - 3 * EVENTS_COUNT * 2;

        private int _index;
        private string _tacticName;
        /// <summary>
        /// Owns the common parameters. Name, Tactic and WorkTime below read and write through it,
        /// so it must be set before they are used.
        /// </summary>
        private CommonBlockOutput _commonDataBlock;
        private byte _controlBreak;
        private byte _controlShort;
        private byte _controlWhenActive;
        private byte _restartOnNewEvent;
        private ushort[] _evActivation;
        private ushort[] _evDeactivation;
        private ushort[] _evDeactivationAlways;
        private bool _isTelemExSupported;
        /// <summary>
        /// The Visibility fields are row state for the window only and take no part in Read or
        /// Write.
        /// </summary>
        private Visibility _controlBreakVisible;
        private Visibility _controlShortVisible;
        private Visibility _controlWhenActiveVisible;
        private Visibility _restartOnNewEventVisible;
        private Visibility _invertVisible;
        private ObservableCollection<string> _tacticItems;
        //-----------------------------------------------------------------------------------
        // Номер выхода в системе (с 1).
        public int Index
        {
            get { return _index; }
            set { _index = value; }
        }
        //-----------------------------------------------------------------------------------
        // Имя шаблона реакции.
        public string TacticName
        {
            get { return _tacticName; }
            set { _tacticName = value; }
        }
        //-----------------------------------------------------------------------------------
        public CommonBlockOutput CommonDataBlock
        {
            get { return _commonDataBlock; }
            set { _commonDataBlock = value; }
        }
        //-----------------------------------------------------------------------------------
        [XmlIgnore]
        public string Name
        {
            // Marked XmlIgnore because the value is already saved inside CommonDataBlock. The same
            // holds for Tactic and WorkTime below.
            get { return CommonDataBlock.Name; }
            set { CommonDataBlock.Name = value; }
        }
        //-----------------------------------------------------------------------------------
        [XmlIgnore]
        public OutputTactic Tactic
        {
            get { return CommonDataBlock.Tactic; }
            set { CommonDataBlock.Tactic = value; }
        }
        //-----------------------------------------------------------------------------------
        [XmlIgnore]
        public UInt32 WorkTime
        {
            get { return CommonDataBlock.WorkTime; }
            set { CommonDataBlock.WorkTime = value; }
        }
        //-----------------------------------------------------------------------------------
        // Контроль цепи на обрыв.
        public byte ControlBreak
        {
            get { return _controlBreak; }
            set { _controlBreak = value; }
        }
        //-----------------------------------------------------------------------------------
        // Контроль цепи на короткое замыкание.
        public byte ControlShort
        {
            get { return _controlShort; }
            set { _controlShort = value; }
        }
        //-----------------------------------------------------------------------------------
        // Контроль цепи только во включённом состоянии.
        public byte ControlWhenActive
        {
            get { return _controlWhenActive; }
            set { _controlWhenActive = value; }
        }
        //-----------------------------------------------------------------------------------
        // Перезапуск времени работы по новому событию.
        public byte RestartOnNewEvent
        {
            get { return _restartOnNewEvent; }
            set { _restartOnNewEvent = value; }
        }
        //-----------------------------------------------------------------------------------
        public ushort[] EvActivation
        {
            // Each list holds up to EVENTS_COUNT event codes, with 0 marking an empty slot. The
            // setters accept any array, but every loop here walks EVENTS_COUNT slots, so a
            // replacement must be at least that long.
            get { return _evActivation; }
            set { _evActivation = value; }
        }
        //-----------------------------------------------------------------------------------
        public ushort[] EvDeactivation
        {
            get { return _evDeactivation; }
            set { _evDeactivation = value; }
        }
        //-----------------------------------------------------------------------------------
        public ushort[] EvDeactivationAlways
        {
            get { return _evDeactivationAlways; }
            set { _evDeactivationAlways = value; }
        }
        //-----------------------------------------------------------------------------------
        // Выход может работать термостатом (телеметрия Ex).
        public bool IsTelemExSupported
        {
            get { return _isTelemExSupported; }
            set { _isTelemExSupported = value; }
        }
        //-----------------------------------------------------------------------------------
        public Visibility ControlBreakVisible
        {
            get { return _controlBreakVisible; }
            set { _controlBreakVisible = value; }
        }
        //-----------------------------------------------------------------------------------
        public Visibility ControlShortVisible
        {
            get { return _controlShortVisible; }
            set { _controlShortVisible = value; }
        }
        //-----------------------------------------------------------------------------------
        public Visibility ControlWhenActiveVisible
        {
            get { return _controlWhenActiveVisible; }
            set { _controlWhenActiveVisible = value; }
        }
        //-----------------------------------------------------------------------------------
        public Visibility RestartOnNewEventVisible
        {
            get { return _restartOnNewEventVisible; }
            set { _restartOnNewEventVisible = value; }
        }
        //-----------------------------------------------------------------------------------
        public Visibility InvertVisible
        {
            get { return _invertVisible; }
            set { _invertVisible = value; }
        }
        //-----------------------------------------------------------------------------------
        // Тактики, которые можно выбрать для выхода; заполняет блок выходов.
        [XmlIgnore]
        public ObservableCollection<string> TacticItems
        {
            get { return _tacticItems; }
            set { _tacticItems = value; }
        }
        //-----------------------------------------------------------------------------------
        [XmlIgnore]
        public byte[] Buffer
        {
            // Getting it produces the 152-byte record from the current state. Setting it parses
            // such a record, including the embedded common one.
            get { return Read(); }
            set { Write(value); }
        }
        //-----------------------------------------------------------------------------------
        public DeviceBlockOutput2()
        {
            // Every array and the common record are created here, so the event methods, Read and
            // Write can index them at once. Each Visibility starts Collapsed until the owning
            // block sets it.
            TacticName = "";
            CommonDataBlock = new CommonBlockOutput();
            EvActivation = new ushort[EVENTS_COUNT];
            EvDeactivation = new ushort[EVENTS_COUNT];
            EvDeactivationAlways = new ushort[EVENTS_COUNT];
            ControlBreakVisible = Visibility.Collapsed;
            ControlShortVisible = Visibility.Collapsed;
            ControlWhenActiveVisible = Visibility.Collapsed;
            RestartOnNewEventVisible = Visibility.Collapsed;
            InvertVisible = Visibility.Collapsed;
            TacticItems = new ObservableCollection<string>();
        }
        //-----------------------------------------------------------------------------------
        // The output's settings go back to factory values; its number, template name and the
        // state of its row in the window are kept.
        public void Factory()
        {
            CommonDataBlock.Factory();
            ControlBreak = 0;
            ControlShort = 0;
            ControlWhenActive = 0;
            RestartOnNewEvent = 0;
            EvClearAll();
        }
        //-----------------------------------------------------------------------------------
        public void EvClearAll()
        {
            // Slots are zeroed in place rather than the arrays being replaced, so any other
            // reference to these arrays sees the cleared lists too.
            for (int i = 0; i < EVENTS_COUNT; i++)
            {
                EvActivation[i] = 0;
                EvDeactivation[i] = 0;
                EvDeactivationAlways[i] = 0;
            }
        }
        //-----------------------------------------------------------------------------------
        public bool EvIsEnabled(ushort[] events, ushort code)
        {
            // 0 marks an empty slot, never an event.
            if (code == 0)
                return false;

            // Array.IndexOf finds the code in any slot, so order and gaps do not matter. For code
            // 5 and the list {0, 7, 5, 0, ...}, it finds index 2 and returns true.
            return Array.IndexOf(events, code) >= 0;
        }
        //-----------------------------------------------------------------------------------
        /// <summary>
        /// Sets the tactic and the reaction it stands for: the lists are cleared, and the
        /// predefined reactions (siren, fault, technological) fill them with their events. Every
        /// other tactic is carried out by the device itself and keeps the lists empty.
        /// </summary>
        public void ApplyTactic(OutputTactic tactic)
        {
            // Clearing first means events of the previous tactic never remain. Each predefined
            // reaction then fills its lists from slot 0, and the slots after its last code stay 0.
            EvClearAll();
            Tactic = tactic;

            // Siren and Fault each take 5 activation slots, 2 deactivation slots and 1
            // unconditional slot of the 15. TechReaction takes 2 activation and 2 deactivation
            // slots and leaves the unconditional list empty.
            if (tactic == OutputTactic.Siren)
            {
                EvActivation[0] = (ushort)EventCode2.Alarm_Zone;
                EvActivation[1] = (ushort)EventCode2.Alarm_Fire;
                EvActivation[2] = (ushort)EventCode2.Alarm_Tamper;
                EvActivation[3] = (ushort)EventCode2.Alarm_TamperLine;
                EvActivation[4] = (ushort)EventCode2.Alarm_Key;
                EvDeactivation[0] = (ushort)EventCode2.SilenceTamper;
                EvDeactivation[1] = (ushort)EventCode2.SelenceAlarmRobbery;
                EvDeactivationAlways[0] = (ushort)EventCode2.ResetRemote;
            }
            else if (tactic == OutputTactic.Fault)
            {
                EvActivation[0] = (ushort)EventCode2.Malfunction_AKB;
                EvActivation[1] = (ushort)EventCode2.Malfunction_Key;
                EvActivation[2] = (ushort)EventCode2.Malfunction_Tamper;
                EvActivation[3] = (ushort)EventCode2.Malfunction_FireLine;
                EvActivation[4] = (ushort)EventCode2.Malfunction_TamperLine;
                EvDeactivation[0] = (ushort)EventCode2.EndMal_AKB;
                EvDeactivation[1] = (ushort)EventCode2.EndMal_Key;
                EvDeactivationAlways[0] = (ushort)EventCode2.ResetRemote;
            }
            else if (tactic == OutputTactic.TechReaction)
            {
                // TechReaction takes its codes from JournalIDEventCode rather than EventCode2.
                // Both are cast to the same 16-bit slot type, so the lists can carry either kind.
                EvActivation[0] = (ushort)JournalIDEventCode.UPR3TechnologyAlarm;
                EvActivation[1] = (ushort)JournalIDEventCode.TechnologyUM24PU;
                EvDeactivation[0] = (ushort)JournalIDEventCode.UPR3TechnologyAlarmNormalize;
                EvDeactivation[1] = (ushort)JournalIDEventCode.TechnologyInvertedUM24PU;
            }
        }
        //-----------------------------------------------------------------------------------
        /// <summary>
        /// Takes over another output's reaction: its tactic and its three event lists.
        /// </summary>
        public void CopyConfig(DeviceBlockOutput2 source)
        {
            // Tactic goes through CommonDataBlock, while the control flags, times and name stay
            // this output's own. Array.Copy overwrites all 15 slots, so slots that are empty in
            // the source are emptied here too.
            Tactic = source.Tactic;
            Array.Copy(source.EvActivation, EvActivation, EVENTS_COUNT);
            Array.Copy(source.EvDeactivation, EvDeactivation, EVENTS_COUNT);
            Array.Copy(source.EvDeactivationAlways, EvDeactivationAlways, EVENTS_COUNT);
        }
        //-----------------------------------------------------------------------------------
        /// <summary>
        /// True when every event this output reacts to is in the same list of the other one, in
        /// any slot; callers compare both ways for equality. The event codes mean the same for
        /// every device type, so devTyp narrows nothing here.
        /// </summary>
        public bool IsSameOutputs2(MirevelDeviceTyp devTyp, DeviceBlockOutput2 other)
        {
            // Walks every slot of this output and skips empty ones. For this activation list {3,
            // 9} and the other's {9, 3, 4}, the check passes. In the reverse direction 4 is not
            // found and it fails, which is why one call cannot show equality. Duplicates pass too:
            // {3, 3} against {3} is true.
            for (int i = 0; i < EVENTS_COUNT; i++)
            {
                if (EvActivation[i] != 0 && !other.EvIsEnabled(other.EvActivation, EvActivation[i]))
                    return false;
                if (EvDeactivation[i] != 0 && !other.EvIsEnabled(other.EvDeactivation, EvDeactivation[i]))
                    return false;
                if (EvDeactivationAlways[i] != 0 && !other.EvIsEnabled(other.EvDeactivationAlways, EvDeactivationAlways[i]))
                    return false;
            }
            // Reached when no event of this output is missing from the other one. Two outputs
            // whose lists are all empty always pass.
            return true;
        }
        //-----------------------------------------------------------------------------------
        private byte[] Read()
        {
            ByteList bl = new ByteList();

            // The common record comes first at offsets 0 to 55, followed by the four control bytes
            // at 56 to 59.
            bl.AddBufferLimited(CommonDataBlock.Buffer, CommonBlockOutput.TOTAL_SIZE);
            bl.AddByte8(ControlBreak);
            bl.AddByte8(ControlShort);
            bl.AddByte8(ControlWhenActive);
            bl.AddByte8(RestartOnNewEvent);
            // Each list takes 15 little-endian 16-bit codes, 30 bytes in all. Activation starts at
            // 60, deactivation at 90 and unconditional deactivation at 120.
            for (int i = 0; i < EVENTS_COUNT; i++)
                bl.AddByte16(EvActivation[i], Endianess.Little);
            for (int i = 0; i < EVENTS_COUNT; i++)
                bl.AddByte16(EvDeactivation[i], Endianess.Little);
            for (int i = 0; i < EVENTS_COUNT; i++)
                bl.AddByte16(EvDeactivationAlways[i], Endianess.Little);
            // The reserved tail at 150 and 151 is always written as zeros, since no field holds
            // it.
            bl.AddBuffer(new byte[RESERVED_SIZE]);

            return bl.Buffer;
        }
        //-----------------------------------------------------------------------------------
        private void Write(byte[] buffer)
        {
            ByteList bl = new ByteList(buffer);

            // The first 56 bytes are handed to the common record's own parser, so each layout is
            // kept in one place.
            CommonDataBlock.Buffer = bl.GetBuffer(CommonBlockOutput.TOTAL_SIZE);
            ControlBreak = bl.GetByte8();
            ControlShort = bl.GetByte8();
            ControlWhenActive = bl.GetByte8();
            RestartOnNewEvent = bl.GetByte8();
            // The lists are filled in place from offset 60. The two reserved bytes at the end are
            // not read, so every field this class keeps lies in the first 150 bytes.
            for (int i = 0; i < EVENTS_COUNT; i++)
                EvActivation[i] = bl.GetByte16(Endianess.Little);
            for (int i = 0; i < EVENTS_COUNT; i++)
                EvDeactivation[i] = bl.GetByte16(Endianess.Little);
            for (int i = 0; i < EVENTS_COUNT; i++)
                EvDeactivationAlways[i] = bl.GetByte16(Endianess.Little);
        }
    }
}
