/*
 * Keeps a shared library of named output-reaction templates stored as XML files in an "out"
 * folder, and models a device's block of outputs that is packed into and parsed from raw bytes.
 * ThisAppOutUserTactics builds the library the first time it is used: it recreates and saves seven
 * built-in templates, then appends the other templates it finds on disk. DeviceBlockOutputs2Remote
 * sizes its Outputs list from the device type and trims the transferred count by firmware version.
 * It reads and writes a 32-byte header plus 152 bytes per output, and refills each output's list
 * of tactic choices by asking the library which template that output matches. The four
 * DeviceBlockPartite classes are small fixed-layout records that turn their fields into bytes and
 * back through ByteList.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml.Serialization;
using MessageBox = System.Windows.MessageBox;
using Point = System.Windows.Point;
using Size = System.Windows.Size;
using Newtonsoft.Json;

namespace SolteRex
{
    /// <summary>
    /// Holds only static members, so the static constructor below runs on first use of the class
    /// and reads and writes the template folder before any member returns.
    /// </summary>
    public class ThisAppOutUserTactics
    {
        /// <summary>
        /// Template library shared by every caller. The seven built-in templates come first, in
        /// seeding order, followed by other templates in the order their files are listed.
        /// GetTemplateNameBySettings returns the first match, so this order decides which name wins
        /// when two templates match.
        /// </summary>
        public static ObservableCollection<DeviceBlockOutput2> BlockOutput2Coll;

        /// <summary>
        /// Subfolder name joined onto SLibX.DirName to form the template folder.
        /// </summary>
        private const string XML_DIR_NAME = "out";

        // STATIC MEMBERS
        static ThisAppOutUserTactics()
        {
            // Created before the seeding calls because each of them adds to it.
            BlockOutput2Coll = new ObservableCollection<DeviceBlockOutput2>();

            // LoadOutUserTacticCreateIfNotExist leaves each of these seven names out of its file
            // lookup. Every start therefore rebuilds them from factory settings and saves them,
            // overwriting any edited file with the same name.
            LoadOutUserTacticCreateIfNotExist("Не настроена");
            LoadOutUserTacticCreateIfNotExist("Технологическая");
            LoadOutUserTacticCreateIfNotExist(OutputTactic.Siren.ToText());
            LoadOutUserTacticCreateIfNotExist("Неисправность");
            LoadOutUserTacticCreateIfNotExist("Пожар ПЦН");
            LoadOutUserTacticCreateIfNotExist("Неисправность ПЦН");
            LoadOutUserTacticCreateIfNotExist("Тревога");

            // After seeding, every remaining XML file in the folder is loaded as an extra
            // template; if the folder does not exist the library holds just the seven built-ins.
            string extDirPath = GetOutput2FileDir();
            if (Directory.Exists(extDirPath) == true)
            {
                foreach (var file in Directory.GetFiles(extDirPath, "*.xml"))
                {
                    // A file whose load gives null is skipped; each file is deserialized in full
                    // even if it is later rejected by name.
                    DeviceBlockOutput2 bo = (DeviceBlockOutput2)Xmler.LoadSerialize(file, typeof(DeviceBlockOutput2));
                    if (bo is null) continue;
                    // Files carrying a built-in name are skipped because seeding has already added
                    // those templates, and adding them again would list them twice.
                    if (bo.TacticName == "Не настроена") continue;
                    if (bo.TacticName == "Технологическая") continue;
                    if (bo.TacticName == OutputTactic.Siren.ToText()) continue;
                    if (bo.TacticName == "Неисправность") continue;
                    if (bo.TacticName == "Пожар ПЦН") continue;
                    if (bo.TacticName == "Неисправность ПЦН") continue;
                    if (bo.TacticName == "Тревога") continue;
                    BlockOutput2Coll.Add(bo);
                }
            }
        }

        /// <summary>
        /// Names the library template whose settings an output's settings equal. Only outputs whose
        /// Tactic is UserReaction are compared. The first library entry for which IsSameOutputs2
        /// holds in both directions, entry against output and output against entry for devTyp,
        /// gives its TacticName, so a one-sided match is not enough. When nothing matches, or the
        /// tactic is another kind, the UserReaction text is returned; UpdateTacticItems prefixes
        /// either result with "*".
        /// </summary>
        public static string GetTemplateNameBySettings(MirevelDeviceTyp devTyp, DeviceBlockOutput2 blockOutput2)
        {
            if (blockOutput2.Tactic == OutputTactic.UserReaction)
            {
                foreach (DeviceBlockOutput2 item in BlockOutput2Coll)
                {
                    if (item.IsSameOutputs2(devTyp, blockOutput2) == true &&
                       blockOutput2.IsSameOutputs2(devTyp, item) == true)
                    {
                        return (item.TacticName);
                    }
                }
            }

            // Reached for non-user tactics as well as for user tactics with no matching template.
            return (OutputTactic.UserReaction.ToText());
        }

        private static string GetOutput2FileDir()
        {
            // The folder path depends only on SLibX.DirName, so save, delete and load all agree on
            // one location.
            string extDirPath = Path.Combine(SLibX.DirName, XML_DIR_NAME);
            return (extDirPath);
        }

        private static string GetOutput2FileName(string configName)
        {
            string extDirPath = GetOutput2FileDir();
            // The template name becomes the file name unchanged, e.g. "Тревога" maps to
            // Тревога.xml inside the out folder, so two templates with the same TacticName share
            // one file.
            string fullFilePath = Path.Combine(extDirPath, configName + ".xml");
            return (fullFilePath);
        }

        /// <summary>
        /// Writes a template to its file but does not add it to BlockOutput2Coll, so a caller
        /// storing a new template has to add it there too. The file name is taken from TacticName
        /// at the moment of the call. Renaming a template and saving it again writes a second file
        /// and leaves the one under the old name on disk.
        /// </summary>
        public static void Output2ConfigSave(DeviceBlockOutput2 blockOutput2)
        {
            string extDirPath = GetOutput2FileDir();
            if (Directory.Exists(extDirPath) == false)
            {
                // Created on demand so the first save works on a fresh install where the folder is
                // absent.
                Directory.CreateDirectory(extDirPath);
            }

            Xmler.SaveSerialize(GetOutput2FileName(blockOutput2.TacticName), blockOutput2);
        }

        public static void Output2ConfigDelete(DeviceBlockOutput2 blockOutput2)
        {
            // Removal is by reference, and the file is found by the current TacticName. Deleting a
            // built-in template lasts only until the next start, when seeding recreates and saves
            // it.
            BlockOutput2Coll.Remove(blockOutput2);
            Files.DeleteFile(GetOutput2FileName(blockOutput2.TacticName));
        }

        /// <summary>
        /// Adds one named template to BlockOutput2Coll. For a name outside the seven built-ins it
        /// loads the XML files one by one, adds the first whose TacticName equals configName, and
        /// returns without saving. For a built-in name, a missing folder or no matching file, it
        /// builds a new template from factory defaults, applies the preset for that name if there
        /// is one, then adds and saves it. A non-built-in name with no file therefore yields a
        /// factory-default template saved under that name.
        /// </summary>
        public static void LoadOutUserTacticCreateIfNotExist(string configName)
        {
            // Used for both the search and the new template; a file that is loaded but does not
            // match is discarded when it is replaced below.
            DeviceBlockOutput2 bo = null;

            string extDirPath = GetOutput2FileDir();
            // The folder check comes first, so on a fresh install no files are read and every name
            // falls through to creation.
            if (Directory.Exists(extDirPath) && configName != "Не настроена" &&
               configName != "Технологическая" && configName != OutputTactic.Siren.ToText() &&
               configName != "Неисправность" && configName != "Пожар ПЦН" &&
               configName != "Неисправность ПЦН" && configName != "Тревога")
            {
                foreach (var file in Directory.GetFiles(extDirPath, "*.xml"))
                {
                    bo = (DeviceBlockOutput2)Xmler.LoadSerialize(file, typeof(DeviceBlockOutput2));
                    // First match wins; files after it are not read, even if they carry the same
                    // TacticName.
                    if (bo != null && bo.TacticName == configName)
                    {
                        BlockOutput2Coll.Add(bo);
                        return;
                    }
                }
            }

            // Factory gives the baseline; the branches below change only what their preset needs.
            bo = new DeviceBlockOutput2();
            bo.Factory();
            bo.TacticName = configName;
            // The unconfigured template keeps the factory settings and is just marked as a user
            // reaction.
            if (bo.TacticName == "Не настроена")
            {
                bo.Tactic = OutputTactic.UserReaction;
            }
            else if (bo.TacticName == "Технологическая")
            {
                // ApplyTactic fills the preset's settings, then Tactic is set back to
                // UserReaction. The stored template is therefore a user reaction carrying the
                // preset's settings, not the preset tactic itself. The next two branches follow
                // the same pattern.
                bo.ApplyTactic(OutputTactic.TechReaction);
                bo.Tactic = OutputTactic.UserReaction;
            }
            else if (bo.TacticName == OutputTactic.Siren.ToText())
            {
                bo.ApplyTactic(OutputTactic.Siren);
                bo.Tactic = OutputTactic.UserReaction;
            }
            else if (bo.TacticName == "Неисправность")
            {
                bo.ApplyTactic(OutputTactic.Fault);
                bo.Tactic = OutputTactic.UserReaction;
            }
            else if (bo.TacticName == "Пожар ПЦН")
            {
                // The remaining three templates start from the UserReaction preset and then
                // overwrite chosen slots, indexed from 0, of three event-code arrays:
                // EvActivation, EvDeactivation and EvDeactivationAlways. Slots not written keep
                // whatever ApplyTactic left in them.
                bo.ApplyTactic(OutputTactic.UserReaction);
                bo.EvActivation[0] = (ushort)EventCode2.IndicationPCN_Fire;
                bo.EvDeactivation[0] = (ushort)EventCode2.SilencePCN_Fire;
                bo.EvDeactivationAlways[0] = (ushort)EventCode2.Restore_Tamper;
                bo.EvDeactivationAlways[1] = (ushort)EventCode2.ResetPCN;
                bo.EvDeactivationAlways[2] = (ushort)EventCode2.ResetRemote;
            }
            else if (bo.TacticName == "Неисправность ПЦН")
            {
                bo.ApplyTactic(OutputTactic.UserReaction);
                // This preset fills five activation slots (0 to 4), two deactivation slots and one
                // always-deactivation slot.
                bo.EvActivation[0] = (ushort)EventCode2.Malfunction_FireLine;
                bo.EvActivation[1] = (ushort)EventCode2.Malfunction_TamperLine;
                bo.EvActivation[2] = (ushort)EventCode2.Malfunction_Key;
                bo.EvActivation[3] = (ushort)EventCode2.Malfunction_Tamper;
                bo.EvActivation[4] = (ushort)EventCode2.Malfunction_AKB;
                bo.EvDeactivation[0] = (ushort)EventCode2.EndMal_AKB;
                bo.EvDeactivation[1] = (ushort)EventCode2.EndMal_Key;
                bo.EvDeactivationAlways[0] = (ushort)EventCode2.ResetPCN;
            }
            else if (bo.TacticName == "Тревога")
            {
                bo.ApplyTactic(OutputTactic.UserReaction);
                // This preset writes activation slots 0 to 7 and deactivation slots 0 to 5, so
                // those arrays need at least 8 and 6 entries or the assignment throws
                // IndexOutOfRangeException.
                bo.EvActivation[0] = (ushort)EventCode2.Alarm_Tamper;
                bo.EvActivation[1] = (ushort)EventCode2.Alarm_Key;
                bo.EvActivation[2] = (ushort)EventCode2.Alarm_TamperLine;
                bo.EvActivation[3] = (ushort)EventCode2.Alarm_Fire;
                bo.EvActivation[4] = (ushort)EventCode2.Alarm_Zone;
                bo.EvActivation[5] = (ushort)EventCode2.Alarm_Anti_Robbery;
                bo.EvActivation[6] = (ushort)EventCode2.Alarm_Anti_Robbery24;
                bo.EvActivation[7] = (ushort)EventCode2.Alarm_Anti_Robbery24_2;
                bo.EvDeactivation[0] = (ushort)EventCode2.SilenceTamper;
                bo.EvDeactivation[1] = (ushort)EventCode2.SelenceAlarmRobbery;
                // This slot takes its code from EventCode rather than EventCode2; only the ushort
                // value is stored.
                bo.EvDeactivation[2] = (ushort)EventCode.Zone_SiensOff;
                bo.EvDeactivation[3] = (ushort)EventCode2.SelenceAlarm_Anti_Robbery24;
                bo.EvDeactivation[4] = (ushort)EventCode2.SelenceAlarm_Anti_Robbery24_2;
                bo.EvDeactivation[5] = (ushort)EventCode2.SelenceAlarm_Anti_Robbery2;
                bo.EvDeactivationAlways[0] = (ushort)EventCode2.Restore_Tamper;
                bo.EvDeactivationAlways[1] = (ushort)EventCode2.ResetRemote;
                bo.EvDeactivationAlways[2] = (ushort)EventCode2.ResetPCN;
            }
            // Every path that reaches here both adds and saves, so the built-in templates are
            // rewritten on disk each time the library is built.
            BlockOutput2Coll.Add(bo);

            Output2ConfigSave(bo);
        }
    }

    // Исполнительные выходы - все \ для радиоустройств (передаются с помощью серии радиопоследовательностей).
    public class DeviceBlockOutputs2Remote : DeviceBlockBase
    {
        /// <summary>
        /// The header is one version byte plus these 31 reserved bytes, which makes the 32 that
        /// GetBlockSizeInBytes starts from.
        /// </summary>
        private const int RESERVED_SIZE = 31;

        /// <summary>
        /// Raw header bytes kept as received. OnRead writes them through AddBufferLimited with
        /// RESERVED_SIZE, while OnWrite takes exactly 31 bytes from the buffer.
        /// </summary>
        private byte[] _reserved;
        public byte[] Reserved
        {
            get
            {
                return (_reserved);
            }
            set
            {
                _reserved = value;
            }
        }

        /// <summary>
        /// Backing list whose length OnSetTypDevice sets to the block capacity for the device type;
        /// only the first GetOutCountLimitByVersion entries are sent or received. The list starts
        /// empty, so outputs exist only after a device type has been applied.
        /// </summary>
        private List<DeviceBlockOutput2> _outputs;
        public List<DeviceBlockOutput2> Outputs
        {
            get
            {
                return (_outputs);
            }
            set
            {
                _outputs = value;
            }
        }


        /// <summary>
        /// Set by OnSetVerDevice; UpdateTacticItems turns it into the visibility of each output's
        /// restart option.
        /// </summary>
        public bool IsRestartOnNewEventSupported
        {
            get;
            set;
        }


        /// <summary>
        /// Set by OnSetVerDevice; when true, UpdateTacticItems offers "Режим охраны" in each
        /// output's choice list.
        /// </summary>
        public bool IsTacticModeSupported
        {
            get;
            set;
        }

        // CONSTRUCTORS
        public DeviceBlockOutputs2Remote()
            : base(DeviceBlockBaseTyp.Outputs2Remote)
        {
            // A fresh block has a zeroed header, no outputs and both feature flags off until the
            // device type and version are applied.
            Reserved = new byte[RESERVED_SIZE];
            Outputs = new List<DeviceBlockOutput2>();
            IsRestartOnNewEventSupported = false;
            IsTacticModeSupported = false;
        }

        /// <summary>
        /// Resets the header to zeros and each output already in the list to factory settings.
        /// Outputs are not created here, so the device type has to be set first for this to affect
        /// any. The choice lists are rebuilt at the end from the current feature flags.
        /// </summary>
        protected override void OnFactory()
        {
            Reserved = new byte[RESERVED_SIZE];

            // Тактики выходов
            int count = Outputs.Count;
            for (int i = 0; i < count; i++)
            {
                Outputs[i].Factory();
                // Names are 1-based by position: the output at position 0 becomes "E1" and the one
                // at position 2 becomes "E3".
                Outputs[i].Name = "E" + (i + 1).ToString();
                Outputs[i].InvertVisible = Visibility.Visible;
                // Only these two device types mark outputs as supporting the extended telemetry
                // setting; the same two types get the Termostat choice in UpdateTacticItems.
                if (TypDevice == MirevelDeviceTyp.Mirag_A4_04 || TypDevice == MirevelDeviceTyp.Mirag_A8_04)
                {
                    Outputs[i].IsTelemExSupported = true;
                }
            }

            UpdateTacticItems();
        }

        /// <summary>
        /// Parses a block laid out as one version byte, 31 reserved bytes, then one 152-byte record
        /// per transferred output. With a limit of 5 that is 32 + 5 × 152 = 792 bytes. Returns true
        /// whatever the buffer held.
        /// </summary>
        protected override bool OnWrite(byte[] buffer)
        {
            ByteList bl = new ByteList(buffer);

            // Стартовый набор
            Version = bl.GetByte8();
            Reserved = bl.GetBuffer(RESERVED_SIZE);

            // Тактики выходов
            int count = GetOutCountLimitByVersion();
            // GetOutCountLimitByVersion has already grown Outputs if it was shorter than the
            // limit, so the indexing below stays within the list.
            for (int i = 0; i < count; i++)
            {
                // Each output parses its own 152-byte record. Output i starts at byte 32 + i ×
                // 152, so the third output starts at byte 336.
                Outputs[i].Buffer = bl.GetBuffer(152);
            }

            return (true);
        }
        /// <summary>
        /// Builds the same layout that OnWrite parses, with the same count of 152-byte output
        /// records.
        /// </summary>
        protected override byte[] OnRead()
        {
            ByteList bl = new ByteList();

            bl.AddByte8(Version);
            bl.AddBufferLimited(Reserved, RESERVED_SIZE);

            // The count depends on the current type and version, so reading after a version change
            // can give a shorter or longer block than the one last written.
            int count = GetOutCountLimitByVersion();
            for (int i = 0; i < count; i++)
            {
                bl.AddBuffer(Outputs[i].Buffer);
            }

            return (bl.Buffer);
        }

        /// <summary>
        /// Starts from the list capacity for the device type and lowers it for some types. For some
        /// the limit drops only when the version is known and old; for others it is a fixed figure.
        /// An unknown version keeps the higher limit. For example, a type with capacity 16 whose
        /// known version makes IsVerBelow(1, 8, 1) true gets 5 outputs, while the two types with
        /// capacities 61 and 60 are held at 16. Types absent from the capacity table get 0.
        /// </summary>
        public int GetOutCountLimitByVersion()
        {
            int limit = GetOutCountMaxInBlockBase();

            if (TypDevice == MirevelDeviceTyp.STEMAX_SX410)
            {
                if (IsVerKnown() && IsVerBelow(1, 8, 1))
                {
                    limit = 5;
                }
            }
            else if (TypDevice == MirevelDeviceTyp.Mirag_S4)
            {
                if (IsVerKnown() && IsVerBelow(1, 0, 1))
                {
                    limit = 5;
                }
            }
            else if (TypDevice == MirevelDeviceTyp.LiviSmartHub)
            {
                limit = 63;
            }
            else if (TypDevice == MirevelDeviceTyp.STEMAX_MX840)
            {
                limit = 58;
            }
            else if (TypDevice == MirevelDeviceTyp.STEMAX_SX810)
            {
                if (IsVerKnown() && IsVerBelow(1, 5, 1))
                {
                    limit = 4;
                }
            }
            else if (TypDevice == MirevelDeviceTyp.STEMAX_SX820)
            {
                if (IsVerKnown() && IsVerBelow(1, 4, 1))
                {
                    limit = 4;
                }
            }
            else if (TypDevice == MirevelDeviceTyp.Mirag_A4_04 || TypDevice == MirevelDeviceTyp.Mirag_A8_04)
            {
                limit = 16;
            }

            // Side effect: a list shorter than the limit is regrown to full capacity through
            // OnSetTypDevice. Every limit chosen above is at most that capacity, so afterwards the
            // list holds at least limit entries.
            if (Outputs.Count < limit)
            {
                OnSetTypDevice(TypDevice);
            }

            return (limit);
        }

        /// <summary>
        /// Capacity of the Outputs list per device type: 16, 60, 61 or 64 for the listed types and
        /// 0 for any other, which leaves such a device with no outputs and a 32-byte block.
        /// </summary>
        private int GetOutCountMaxInBlockBase()
        {
            int limit = 0;

            if (TypDevice == MirevelDeviceTyp.STEMAX_SX410 ||
                TypDevice == MirevelDeviceTyp.Mirag_S4 ||
                TypDevice == MirevelDeviceTyp.STEMAX_RX410 ||
                TypDevice == MirevelDeviceTyp.STEMAX_SX810 ||
                TypDevice == MirevelDeviceTyp.STEMAX_SX812 ||
                TypDevice == MirevelDeviceTyp.STEMAX_SX820)
            {
                limit = 16;
            }
            else if (TypDevice == MirevelDeviceTyp.STEMAX_MX810 || TypDevice == MirevelDeviceTyp.STEMAX_ESP ||
                     TypDevice == MirevelDeviceTyp.Mirag_M8_04 || TypDevice == MirevelDeviceTyp.STEMAX_MX820 ||
                     TypDevice == MirevelDeviceTyp.STEMAX_MX830)
            {
                limit = 16;
            }
            else if (TypDevice == MirevelDeviceTyp.Mirag_A4_04)
            {
                limit = 61;
            }
            else if (TypDevice == MirevelDeviceTyp.Mirag_A8_04)
            {
                limit = 60;
            }
            else if (TypDevice == MirevelDeviceTyp.LiviSmartHub ||
                     TypDevice == MirevelDeviceTyp.STEMAX_MX840)
            {
                limit = 64;
            }

            return (limit);
        }

        /// <summary>
        /// Grows or shrinks Outputs to the capacity for the TypDevice property. New outputs are
        /// appended at the end with Index = position + countRemote + 1, while existing ones keep
        /// their Index and settings. Example: if GetOutputsCount gives 4 and the list is empty, the
        /// first new output gets Index 5. For the six types that zero countRemote it gets Index 1.
        /// </summary>
        protected override void OnSetTypDevice(MirevelDeviceTyp typDevice)
        {
            int countInBlockMax = GetOutCountMaxInBlockBase();
            int countRemote = MirevelDeviceModelConst.GetOutputsCount(TypDevice);

            if (TypDevice == MirevelDeviceTyp.STEMAX_MX810 || TypDevice == MirevelDeviceTyp.STEMAX_ESP ||
                TypDevice == MirevelDeviceTyp.Mirag_M8_04 || TypDevice == MirevelDeviceTyp.STEMAX_MX820 ||
                TypDevice == MirevelDeviceTyp.STEMAX_MX830 || TypDevice == MirevelDeviceTyp.STEMAX_MX840)
            {
                // For these types the numbering does not skip the remote count, so indexes start
                // at 1.
                countRemote = 0;
            }

            int i;
            for (i = 0; i < countInBlockMax; i++)
            {
                // Adds only positions past the current end, so this loop leaves a list already at
                // capacity unchanged.
                if (i + 1 > Outputs.Count)
                {
                    DeviceBlockOutput2 output = new DeviceBlockOutput2();
                    output.Index = i + countRemote + 1;
                    Outputs.Add(output);
                }
            }

            // After the loop, i equals the capacity, so every entry from there to the end is
            // surplus. Items are collected first and removed afterwards so the list is not changed
            // while it is being walked.
            List<DeviceBlockOutput2> forRemove = new List<DeviceBlockOutput2>();
            while (i < Outputs.Count)
            {
                forRemove.Add(Outputs[i]);
                i++;
            }
            for (i = 0; i < forRemove.Count; i++)
            {
                Outputs.Remove(forRemove[i]);
            }
        }

        /// <summary>
        /// Sets the firmware-dependent flags for the device type. A flag is turned off only when
        /// the version is known and IsVerBelow reports it under the given major, minor and build
        /// triple, so an unknown version turns every such flag on. Some types have fixed values.
        /// Any type not listed is treated as supported, with restart-on-event off and tactic mode
        /// on. The choice lists are refreshed at the end so they reflect the new flags.
        /// </summary>
        protected override void OnSetVerDevice()
        {
            if (TypDevice == MirevelDeviceTyp.STEMAX_SX410)
            {
                if (IsVerKnown() && IsVerBelow(1, 3, 2))
                {
                    IsSupportedByFirmware = false;
                }
                else
                {
                    IsSupportedByFirmware = true;
                }

                // Restart-on-event and tactic mode share a threshold for this type, so they switch
                // together; most of the branches below pair them the same way.
                if (IsVerKnown() && IsVerBelow(1, 9, 3))
                {
                    IsRestartOnNewEventSupported = false;
                }
                else
                {
                    IsRestartOnNewEventSupported = true;
                }

                if (IsVerKnown() && IsVerBelow(1, 9, 3))
                {
                    IsTacticModeSupported = false;
                }
                else
                {
                    IsTacticModeSupported = true;
                }
            }
            else if (TypDevice == MirevelDeviceTyp.STEMAX_SX810)
            {
                if (IsVerKnown() && IsVerBelow(1, 1, 3))
                {
                    IsSupportedByFirmware = false;
                }
                else
                {
                    IsSupportedByFirmware = true;
                }

                if (IsVerKnown() && IsVerBelow(1, 6, 2))
                {
                    IsRestartOnNewEventSupported = false;
                }
                else
                {
                    IsRestartOnNewEventSupported = true;
                }

                if (IsVerKnown() && IsVerBelow(1, 6, 2))
                {
                    IsTacticModeSupported = false;
                }
                else
                {
                    IsTacticModeSupported = true;
                }
            }
            else if (TypDevice == MirevelDeviceTyp.STEMAX_SX812)
            {
                IsSupportedByFirmware = true;
                IsRestartOnNewEventSupported = true;
                IsTacticModeSupported = true;
            }
            else if (TypDevice == MirevelDeviceTyp.STEMAX_SX820)
            {
                if (IsVerKnown() && IsVerBelow(1, 0, 2))
                {
                    IsSupportedByFirmware = false;
                }
                else
                {
                    IsSupportedByFirmware = true;
                }

                if (IsVerKnown() && IsVerBelow(1, 4, 3))
                {
                    IsRestartOnNewEventSupported = false;
                }
                else
                {
                    IsRestartOnNewEventSupported = true;
                }

                if (IsVerKnown() && IsVerBelow(1, 4, 3))
                {
                    IsTacticModeSupported = false;
                }
                else
                {
                    IsTacticModeSupported = true;
                }
            }
            else if (TypDevice == MirevelDeviceTyp.STEMAX_MX810)
            {
                if (IsVerKnown() && IsVerBelow(1, 1, 1))
                {
                    IsSupportedByFirmware = false;
                }
                else
                {
                    IsSupportedByFirmware = true;
                }

                if (IsVerKnown() && IsVerBelow(1, 6, 5))
                {
                    IsRestartOnNewEventSupported = false;
                }
                else
                {
                    IsRestartOnNewEventSupported = true;
                }

                if (IsVerKnown() && IsVerBelow(1, 6, 5))
                {
                    IsTacticModeSupported = false;
                }
                else
                {
                    IsTacticModeSupported = true;
                }
            }
            else if (TypDevice == MirevelDeviceTyp.STEMAX_ESP)
            {
                IsSupportedByFirmware = true;
                IsRestartOnNewEventSupported = true;
                IsTacticModeSupported = true;
            }
            else if (TypDevice == MirevelDeviceTyp.STEMAX_MX820)
            {
                IsSupportedByFirmware = true;

                if (IsVerKnown() && IsVerBelow(1, 3, 3))
                {
                    IsRestartOnNewEventSupported = false;
                }
                else
                {
                    IsRestartOnNewEventSupported = true;
                }

                if (IsVerKnown() && IsVerBelow(1, 3, 3))
                {
                    IsTacticModeSupported = false;
                }
                else
                {
                    IsTacticModeSupported = true;
                }
            }
            else if (TypDevice == MirevelDeviceTyp.STEMAX_MX830)
            {
                IsSupportedByFirmware = true;

                if (IsVerKnown() && IsVerBelow(0, 0, 3))
                {
                    IsRestartOnNewEventSupported = false;
                }
                else
                {
                    IsRestartOnNewEventSupported = true;
                }

                if (IsVerKnown() && IsVerBelow(0, 0, 3))
                {
                    IsTacticModeSupported = false;
                }
                else
                {
                    IsTacticModeSupported = true;
                }
            }
            else if (TypDevice == MirevelDeviceTyp.Mirag_M8_04)
            {
                IsSupportedByFirmware = true;

                if (IsVerKnown() && IsVerBelow(1, 0, 2))
                {
                    IsRestartOnNewEventSupported = false;
                }
                else
                {
                    IsRestartOnNewEventSupported = true;
                }

                if (IsVerKnown() && IsVerBelow(1, 0, 2))
                {
                    IsTacticModeSupported = false;
                }
                else
                {
                    IsTacticModeSupported = true;
                }
            }
            else if (TypDevice == MirevelDeviceTyp.Mirag_S4)
            {
                IsSupportedByFirmware = true;

                if (IsVerKnown() && IsVerBelow(1, 0, 2))
                {
                    IsRestartOnNewEventSupported = false;
                }
                else
                {
                    IsRestartOnNewEventSupported = true;
                }

                if (IsVerKnown() && IsVerBelow(1, 0, 2))
                {
                    IsTacticModeSupported = false;
                }
                else
                {
                    IsTacticModeSupported = true;
                }
            }
            else if (TypDevice == MirevelDeviceTyp.STEMAX_RX410)
            {
                IsSupportedByFirmware = true;

                if (IsVerKnown() && IsVerBelow(0, 0, 3))
                {
                    IsRestartOnNewEventSupported = false;
                }
                else
                {
                    IsRestartOnNewEventSupported = true;
                }

                if (IsVerKnown() && IsVerBelow(0, 0, 3))
                {
                    IsTacticModeSupported = false;
                }
                else
                {
                    IsTacticModeSupported = true;
                }
            }
            else if (TypDevice == MirevelDeviceTyp.LiviSmartHub)
            {
                IsSupportedByFirmware = true;

                if (IsVerKnown() && IsVerBelow(1, 9, 9))
                {
                    IsRestartOnNewEventSupported = false;
                }
                else
                {
                    IsRestartOnNewEventSupported = true;
                }

                if (IsVerKnown() && IsVerBelow(1, 9, 9))
                {
                    IsTacticModeSupported = false;
                }
                else
                {
                    IsTacticModeSupported = true;
                }
            }
            else if (TypDevice == MirevelDeviceTyp.Mirag_A4_04)
            {
                IsSupportedByFirmware = true;
                // For this type restart-on-event is off whatever the version, while tactic mode
                // still depends on it.
                IsRestartOnNewEventSupported = false;

                if (IsVerKnown() && IsVerBelow(1, 1, 2))
                {
                    IsTacticModeSupported = false;
                }
                else
                {
                    IsTacticModeSupported = true;
                }
            }
            else if (TypDevice == MirevelDeviceTyp.Mirag_A8_04)
            {
                IsSupportedByFirmware = true;
                IsRestartOnNewEventSupported = false;

                if (IsVerKnown() && IsVerBelow(1, 0, 1))
                {
                    IsTacticModeSupported = false;
                }
                else
                {
                    IsTacticModeSupported = true;
                }
            }
            else if (TypDevice == MirevelDeviceTyp.STEMAX_MX840)
            {
                IsSupportedByFirmware = true;
                IsRestartOnNewEventSupported = true;
                IsTacticModeSupported = true;
            }
            else
            {
                // Default for device types not listed above.
                IsSupportedByFirmware = true;
                IsRestartOnNewEventSupported = false;
                IsTacticModeSupported = true;
            }

            UpdateTacticItems();
        }

        /// <summary>
        /// A 32-byte header plus 152 bytes per transferred output; for example, 16 outputs give 32
        /// + 16 × 152 = 2464 bytes.
        /// </summary>
        private int GetBlockSizeInBytes()
        {
            int size = 32;

            int count = GetOutCountLimitByVersion();
            for (int i = 0; i < count; i++)
            {
                size += 152;
            }

            return (size);
        }

        /// <summary>
        /// A block of up to 1024 bytes goes as one part; a larger one is split into 1024-byte
        /// parts, rounded up. Example: 2464 bytes is 2 full parts with 416 bytes left over, so 3
        /// parts; 63 outputs give 9608 bytes and 10 parts.
        /// </summary>
        public override int GetPartialParts()
        {
            int blockSize = GetBlockSizeInBytes();
            if (blockSize <= 1024)
            {
                return (1);
            }

            int div = blockSize / GetPartialSize();
            // Any leftover bytes need one more, partly filled, part.
            int remainder = (blockSize % GetPartialSize()) > 0 ? 1 : 0;
            return (div + remainder);
        }
        /// <summary>
        /// Returns 0 when the block fits in one part and 1024 otherwise, so 0 marks an unsplit
        /// block. GetPartialParts divides by this value only after ruling out the small case, which
        /// keeps it from dividing by 0.
        /// </summary>
        public override int GetPartialSize()
        {
            int blockSize = GetBlockSizeInBytes();
            if (blockSize <= 1024)
            {
                return (0);
            }

            return (1024);
        }

        /// <summary>
        /// Refreshes per-output UI data. First it sets the restart option's visibility on every
        /// output, then, for the listed device types, it rebuilds each output's list of tactic
        /// names. The user-template entry is "*" followed by the library template the output
        /// matches, or the UserReaction text when none does. It is computed at the time of the
        /// call, so it reflects the library and the output's settings as they stand then.
        /// </summary>
        public void UpdateTacticItems()
        {
            for (int i = 0; i < Outputs.Count; i++)
            {
                if (IsRestartOnNewEventSupported == true)
                {
                    Outputs[i].RestartOnNewEventVisible = Visibility.Visible;
                }
                else
                {
                    Outputs[i].RestartOnNewEventVisible = Visibility.Collapsed;
                }
            }

            if (TypDevice == MirevelDeviceTyp.STEMAX_SX410 ||
                TypDevice == MirevelDeviceTyp.Mirag_S4 ||
                TypDevice == MirevelDeviceTyp.LiviSmartHub ||
                TypDevice == MirevelDeviceTyp.STEMAX_RX410 ||
                TypDevice == MirevelDeviceTyp.Mirag_A4_04 ||
                TypDevice == MirevelDeviceTyp.Mirag_A8_04 ||
                TypDevice == MirevelDeviceTyp.STEMAX_SX810 ||
                TypDevice == MirevelDeviceTyp.STEMAX_SX812 ||
                TypDevice == MirevelDeviceTyp.STEMAX_SX820 ||
                TypDevice == MirevelDeviceTyp.STEMAX_MX810 ||
                TypDevice == MirevelDeviceTyp.STEMAX_ESP ||
                TypDevice == MirevelDeviceTyp.Mirag_M8_04 ||
                TypDevice == MirevelDeviceTyp.STEMAX_MX820 ||
                TypDevice == MirevelDeviceTyp.STEMAX_MX830 ||
                TypDevice == MirevelDeviceTyp.STEMAX_MX840
                )
            {
                int count = Outputs.Count;
                // For this type the standard list goes only to positions 0 to 10; the loop further
                // down fills other positions with its own lists.
                if (TypDevice == MirevelDeviceTyp.STEMAX_MX840)
                {
                    count = 11;
                }

                // Entries are added in a fixed order with the optional ones (tactic mode,
                // Termostat) in the middle, so the position of later entries shifts with the flags
                // and the device type.
                for (int i = 0; i < count; i++)
                {
                    Outputs[i].TacticItems.Clear();
                    Outputs[i].TacticItems.Add(OutputTactic.Siren.ToText());
                    Outputs[i].TacticItems.Add("Неисправность");
                    if (IsTacticModeSupported == true)
                    {
                        Outputs[i].TacticItems.Add("Режим охраны");
                    }
                    Outputs[i].TacticItems.Add("Технологическая");
                    if (TypDevice == MirevelDeviceTyp.Mirag_A4_04 || TypDevice == MirevelDeviceTyp.Mirag_A8_04)
                    {
                        Outputs[i].TacticItems.Add(OutputTactic.Termostat.ToText());
                    }
                    Outputs[i].TacticItems.Add("*" + ThisAppOutUserTactics.GetTemplateNameBySettings(TypDevice, Outputs[i]));
                    Outputs[i].TacticItems.Add(OutputTactic.Remote.ToText());
                    Outputs[i].TacticItems.Add(OutputTactic.Unknow.ToText());
                }

                if(TypDevice == MirevelDeviceTyp.STEMAX_MX840)
                {
                    // Walks from index top - 1 down to 1, cycling through three list layouts that
                    // differ only in whether Siren, "Неисправность" or "Режим охраны" comes first.
                    // j picks the layout and k counts completed cycles. Example with top = 20:
                    // index 19 gets layout 0, 18 layout 1, 17 layout 2, and 16 layout 0 again. The
                    // walk ends after 15 cycles, that is 45 outputs, or after index 1; index 0 is
                    // not visited.
                    int top = MirevelDeviceModelConst.GetOutputsCountRemote(TypDevice);
                    int j = 0;
                    int k = 0;
                    for (byte i = (byte)(top - 1); i > 0; i--)
                    {
                        if(k >= 15)
                        {
                            break;
                        }
                        switch (j)
                        {
                            case 0:
                                Outputs[i].TacticItems.Clear();
                                Outputs[i].TacticItems.Add("Режим охраны");
                                Outputs[i].TacticItems.Add(OutputTactic.Siren.ToText());
                                Outputs[i].TacticItems.Add("Неисправность");
                                Outputs[i].TacticItems.Add(OutputTactic.Fire.ToText());
                                Outputs[i].TacticItems.Add("Технологическая");
                                Outputs[i].TacticItems.Add(OutputTactic.LockGuard.ToText());
                                Outputs[i].TacticItems.Add(OutputTactic.OnlineStateAlarm.ToText());
                                Outputs[i].TacticItems.Add(OutputTactic.RelayFault.ToText());
                                // Template matching for these outputs uses a fixed device type
                                // instead of TypDevice.
                                Outputs[i].TacticItems.Add("*" + ThisAppOutUserTactics.GetTemplateNameBySettings(MirevelDeviceTyp.STEMAX_ZE10, Outputs[i]));
                                Outputs[i].TacticItems.Add(OutputTactic.Remote.ToText());
                                Outputs[i].TacticItems.Add(OutputTactic.Unknow.ToText());
                                j++;
                                break;
                            case 1:
                                Outputs[i].TacticItems.Clear();
                                Outputs[i].TacticItems.Add("Неисправность");
                                Outputs[i].TacticItems.Add(OutputTactic.Siren.ToText());
                                Outputs[i].TacticItems.Add("Режим охраны");
                                Outputs[i].TacticItems.Add(OutputTactic.Fire.ToText());
                                Outputs[i].TacticItems.Add("Технологическая");
                                Outputs[i].TacticItems.Add(OutputTactic.LockGuard.ToText());
                                Outputs[i].TacticItems.Add(OutputTactic.OnlineStateAlarm.ToText());
                                Outputs[i].TacticItems.Add(OutputTactic.RelayFault.ToText());
                                Outputs[i].TacticItems.Add("*" + ThisAppOutUserTactics.GetTemplateNameBySettings(MirevelDeviceTyp.STEMAX_ZE10, Outputs[i]));
                                Outputs[i].TacticItems.Add(OutputTactic.Remote.ToText());
                                Outputs[i].TacticItems.Add(OutputTactic.Unknow.ToText());
                                j++;
                                break;
                            case 2:
                            default:
                                Outputs[i].TacticItems.Clear();
                                Outputs[i].TacticItems.Add(OutputTactic.Siren.ToText());
                                Outputs[i].TacticItems.Add("Неисправность");
                                Outputs[i].TacticItems.Add("Режим охраны");
                                Outputs[i].TacticItems.Add(OutputTactic.Fire.ToText());
                                Outputs[i].TacticItems.Add("Технологическая");
                                Outputs[i].TacticItems.Add(OutputTactic.LockGuard.ToText());
                                Outputs[i].TacticItems.Add(OutputTactic.OnlineStateAlarm.ToText());
                                Outputs[i].TacticItems.Add(OutputTactic.RelayFault.ToText());
                                Outputs[i].TacticItems.Add("*" + ThisAppOutUserTactics.GetTemplateNameBySettings(MirevelDeviceTyp.STEMAX_ZE10, Outputs[i]));
                                Outputs[i].TacticItems.Add(OutputTactic.Remote.ToText());
                                Outputs[i].TacticItems.Add(OutputTactic.Unknow.ToText());
                                j = 0;
                                k++;
                                break;
                        }
                    }
                }
            }
        }
    }

    //-----------------------------------------------------------------------------
    public class DeviceBlockPartiteShl
    {
        /// <summary>
        /// One byte on the wire: the Razdel value.
        /// </summary>
        public const int TOTAL_SIZE = 1 + 0;

        private byte _razdel;
        public byte Razdel
        {
            get
            {
                return (_razdel);
            }
            set
            {
                _razdel = value;
            }
        }

        /// <summary>
        /// Computed from the fields on each get and parsed into them on set, so it holds no state
        /// of its own; XmlIgnore keeps it out of XML, where the fields are stored directly.
        /// </summary>
        [XmlIgnore]
        public byte[] Buffer
        {
            get
            {
                return (Read());
            }
            set
            {
                Write(value);
            }
        }

        // CONSTRUCTORS
        public DeviceBlockPartiteShl()
        {

        }

        /// <summary>
        /// Sets Razdel to 1; a freshly constructed record has Razdel 0 until this runs.
        /// </summary>
        public void Factory()
        {
            Razdel = 1;
        }

        private byte[] Read()
        {
            ByteList bl = new ByteList();

            bl.AddByte8(Razdel);

            return (bl.Buffer);
        }
        /// <summary>
        /// Reads one byte; any further bytes in the buffer are left unread.
        /// </summary>
        private void Write(byte[] buffer)
        {
            ByteList bl = new ByteList(buffer);

            Razdel = bl.GetByte8();
        }
    }
    /// <summary>
    /// Nine-byte record: the Razdel byte followed by 8 reserved bytes.
    /// </summary>
    public class DeviceBlockPartiteKey
    {
        private const int RESERVED_SIZE = 8;

        public const int TOTAL_SIZE = 1 + RESERVED_SIZE + 0;

        private byte _razdel;
        public byte Razdel
        {
            get
            {
                return (_razdel);
            }
            set
            {
                _razdel = value;
            }
        }

        private byte[] _reserved;
        public byte[] Reserved
        {
            get
            {
                return (_reserved);
            }
            set
            {
                _reserved = value;
            }
        }

        [XmlIgnore]
        public byte[] Buffer
        {
            get
            {
                return (Read());
            }
            set
            {
                Write(value);
            }
        }

        // CONSTRUCTORS
        public DeviceBlockPartiteKey()
        {
            Reserved = new byte[RESERVED_SIZE];
        }

        /// <summary>
        /// Zeroes the reserved bytes and sets Razdel to 1.
        /// </summary>
        public void Factory()
        {
            Reserved = new byte[RESERVED_SIZE];

            Razdel = 1;
        }

        private byte[] Read()
        {
            ByteList bl = new ByteList();

            bl.AddByte8(Razdel);
            // Reserved is appended at its current length, so Buffer is 9 bytes only while Reserved
            // keeps 8 entries; Write always takes exactly 8.
            bl.AddBuffer(Reserved);

            return (bl.Buffer);
        }
        private void Write(byte[] buffer)
        {
            ByteList bl = new ByteList(buffer);

            Razdel = bl.GetByte8();
            Reserved = bl.GetBuffer(RESERVED_SIZE);
        }
    }
    /// <summary>
    /// Four-byte record holding MaskRazdel as a little-endian 32-bit value.
    /// </summary>
    public class DeviceBlockPartiteOutput
    {
        public const int TOTAL_SIZE = 4 + 0;

        private uint _maskRazdel;
        public uint MaskRazdel
        {
            get
            {
                return (_maskRazdel);
            }
            set
            {
                _maskRazdel = value;
            }
        }

        [XmlIgnore]
        public byte[] Buffer
        {
            get
            {
                return (Read());
            }
            set
            {
                Write(value);
            }
        }

        // CONSTRUCTORS
        public DeviceBlockPartiteOutput()
        {

        }

        /// <summary>
        /// The default mask 2 has only bit 1 set and is sent as bytes 02 00 00 00.
        /// </summary>
        public void Factory()
        {
            MaskRazdel = 2;
        }

        private byte[] Read()
        {
            ByteList bl = new ByteList();

            bl.AddByte32(MaskRazdel, Endianess.Little);

            return (bl.Buffer);
        }
        private void Write(byte[] buffer)
        {
            ByteList bl = new ByteList(buffer);

            // Reads the first four bytes back in the same byte order, so Buffer round-trips the
            // mask.
            MaskRazdel = bl.GetByte32(Endianess.Little);
        }
    }
    /// <summary>
    /// Four-byte record: Typ as one byte, Parent as one signed byte, then MaskParent as a
    /// little-endian 16-bit value.
    /// </summary>
    public class DeviceBlockPartiteRazdel
    {
        public const int TOTAL_SIZE = 1 + 1 + 2 + 0;

        private MirevelPartitionTyp _typ;
        public MirevelPartitionTyp Typ
        {
            get
            {
                return (_typ);
            }
            set
            {
                _typ = value;
            }
        }

        private sbyte _parent;
        public sbyte Parent
        {
            get
            {
                return (_parent);
            }
            set
            {
                _parent = value;
            }
        }

        private ushort _maskParent;
        public ushort MaskParent
        {
            get
            {
                return (_maskParent);
            }
            set
            {
                _maskParent = value;
            }
        }

        [XmlIgnore]
        public byte[] Buffer
        {
            get
            {
                return (Read());
            }
            set
            {
                Write(value);
            }
        }

        // CONSTRUCTORS
        public DeviceBlockPartiteRazdel()
        {

        }

        public void Factory()
        {
            Typ = MirevelPartitionTyp.Unknow;
            // The cast in Read writes -1 as byte 0xFF, and the sbyte cast in Write turns it back
            // into -1, so the defaults end in bytes FF 00 00.
            Parent = -1;
            MaskParent = 0;
        }

        private byte[] Read()
        {
            ByteList bl = new ByteList();

            bl.AddByte8((byte)Typ);
            bl.AddByte8((byte)Parent);
            // Little-endian, so a MaskParent of 0x0102 is sent as 02 then 01.
            bl.AddByte16(MaskParent, Endianess.Little);

            return (bl.Buffer);
        }
        private void Write(byte[] buffer)
        {
            ByteList bl = new ByteList(buffer);

            // Any byte value is accepted as a Typ, including values that no named enum member has.
            Typ = (MirevelPartitionTyp)bl.GetByte8();
            Parent = (sbyte)bl.GetByte8();
            MaskParent = bl.GetByte16(Endianess.Little);
        }

        /// <summary>
        /// Sets Typ to Normal under the given parent and clears the parent mask; Factory instead
        /// gives Typ Unknow with Parent -1.
        /// </summary>
        public void SetRazdel(sbyte parentRazdel)
        {
            Typ = MirevelPartitionTyp.Normal;
            Parent = parentRazdel;
            MaskParent = 0x0000;
        }
    }
}
