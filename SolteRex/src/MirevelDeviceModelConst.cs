using System;
using System.Collections.Generic;
using System.Linq;

namespace SolteRex
{
    /// <summary>
    /// Постоянные свойства типов устройств: блоки конфигурации, число шлейфов, выходов, ключей,
    /// каналы связи, журналы, слоты и подчиненные устройства RS-485. Types are grouped into
    /// families; a type in no family is a plain device holding only its version block.
    /// </summary>
    public static class MirevelDeviceModelConst
    {
        /// <summary>
        /// Вид датчика в списке найденных: ключ, датчик температуры воздуха, датчик телеметрии.
        /// </summary>
        public enum KeysTipsIndex : byte
        {
            Key = 0,
            Air = 1,
            TelemEx = 2,
        }

        #region Семейства

        // Приборы GSM/Ethernet с радиорасширителем (the types the blocks' firmware tables name).
        private static readonly MirevelDeviceTyp[] _panels =
        {
            MirevelDeviceTyp.STEMAX_MX810, MirevelDeviceTyp.STEMAX_MX820, MirevelDeviceTyp.STEMAX_MX830,
            MirevelDeviceTyp.STEMAX_MX840, MirevelDeviceTyp.STEMAX_ESP, MirevelDeviceTyp.STEMAX_SX410,
            MirevelDeviceTyp.STEMAX_SX810, MirevelDeviceTyp.STEMAX_SX812, MirevelDeviceTyp.STEMAX_SX820,
            MirevelDeviceTyp.STEMAX_SX830, MirevelDeviceTyp.STEMAX_RX410, MirevelDeviceTyp.STEMAX_TX440,
            MirevelDeviceTyp.STEMAX_ZE10, MirevelDeviceTyp.Mirag_S4, MirevelDeviceTyp.Mirag_M8_04,
            MirevelDeviceTyp.Mirag_A4_04, MirevelDeviceTyp.Mirag_A8_04, MirevelDeviceTyp.Mirag_DT_03,
            MirevelDeviceTyp.LiviSmartHub,
        };

        // Mirag_ types of the earlier series and the radio receivers: a radio or wired expander, no IP channels.
        private static readonly MirevelDeviceTyp[] _mirages =
        {
            MirevelDeviceTyp.Mirag_A4_02, MirevelDeviceTyp.Mirag_A4_03, MirevelDeviceTyp.Mirag_A8_01,
            MirevelDeviceTyp.Mirag_A8_03, MirevelDeviceTyp.Mirag_AXR_01, MirevelDeviceTyp.Mirag_GE_RX4_01,
            MirevelDeviceTyp.Mirag_GE_RX4_02, MirevelDeviceTyp.Mirag_GE_iX_01, MirevelDeviceTyp.Mirag_M4_03,
            MirevelDeviceTyp.Mirag_M8_03, MirevelDeviceTyp.Mirag_M8_10, MirevelDeviceTyp.Mirag_M8_11,
            MirevelDeviceTyp.Mirag_SD_02, MirevelDeviceTyp.Mirag_T4_02, MirevelDeviceTyp.Mirag_T4_04,
            MirevelDeviceTyp.Mirag_iT_01, MirevelDeviceTyp.Mirag_TR_433L, MirevelDeviceTyp.Stemax_TR_Astra,
            MirevelDeviceTyp.Stemax_TR_Pyronix,
        };

        // SIB types: two module slots, addresses 129 and 130.
        private static readonly MirevelDeviceTyp[] _siberia =
        {
            MirevelDeviceTyp.SIB, MirevelDeviceTyp.SibOpto, MirevelDeviceTyp.Sib3,
        };

        // Клавиатуры и пульты на линии RS-485.
        private static readonly MirevelDeviceTyp[] _keypads =
        {
            MirevelDeviceTyp.RemoteControlLight, MirevelDeviceTyp.RemoteControlLightPlus, MirevelDeviceTyp.RemoteControlLight2,
            MirevelDeviceTyp.RemoteControlLightPlus2, MirevelDeviceTyp.RemoteControlZone, MirevelDeviceTyp.RemoteControlPro,
            MirevelDeviceTyp.RemoteControlZoneX5, MirevelDeviceTyp.RemoteControlZone3, MirevelDeviceTyp.RemoteControlZone4,
            MirevelDeviceTyp.RemoteControlVr, MirevelDeviceTyp.RemoteControlZoneX38, MirevelDeviceTyp.RemoteControlProX38,
            MirevelDeviceTyp.RemoteControlZoneX3, MirevelDeviceTyp.RemoteControlProX3, MirevelDeviceTyp.RemoteControlZone3X3,
            MirevelDeviceTyp.RemoteControlZone4X3, MirevelDeviceTyp.RemoteControlZone8X4, MirevelDeviceTyp.RemoteControlLight4X3,
            MirevelDeviceTyp.RemoteControlLight8X4, MirevelDeviceTyp.RemoteControlLight8X10, MirevelDeviceTyp.RemoteControl,
            MirevelDeviceTyp.RemoteControlZone8X10, MirevelDeviceTyp.Stim, MirevelDeviceTyp.StimM, MirevelDeviceTyp.ControlBoard,
            MirevelDeviceTyp.MirevelC5, MirevelDeviceTyp.MirevelSmartKeyVirt, MirevelDeviceTyp.MirevelSoftKb,
            MirevelDeviceTyp.ControlBoardVirt, MirevelDeviceTyp.MirevelKeypad, MirevelDeviceTyp.MirevelKeypad2,
        };

        // Keypads and modules with the Mars set of blocks (DeviceBlockKeysMars).
        private static readonly MirevelDeviceTyp[] _mars =
        {
            MirevelDeviceTyp.Pulsar9_10, MirevelDeviceTyp.Pulsar9_20, MirevelDeviceTyp.MirajBleto2_20, MirevelDeviceTyp.T42,
            MirevelDeviceTyp.MIR_MARS, MirevelDeviceTyp.RIP_MARS, MirevelDeviceTyp.PSU_RS_MARS, MirevelDeviceTyp.RCD_SPVL,
            MirevelDeviceTyp.MARSE, MirevelDeviceTyp.Mars200, MirevelDeviceTyp.Mars200GP, MirevelDeviceTyp.Mars200_Var2,
        };

        // Блоки реле на линии RS-485; the 12-relay block holds a second relay group.
        private static readonly MirevelDeviceTyp[] _relays =
        {
            MirevelDeviceTyp.Relay18, MirevelDeviceTyp.RelayC, MirevelDeviceTyp.Relay8Rs2C, MirevelDeviceTyp.Relay8RsC,
            MirevelDeviceTyp.Relay2Rs, MirevelDeviceTyp.RelayCPlus, MirevelDeviceTyp.Relay8Rs1, MirevelDeviceTyp.Relay8Rs1C,
            MirevelDeviceTyp.Relay2RsPlus, MirevelDeviceTyp.Relay8Rs3Power, MirevelDeviceTyp.Relay12Rs3Power,
            MirevelDeviceTyp.RelayZe, MirevelDeviceTyp.Relay6Rs3, MirevelDeviceTyp.Relay4Rs3, MirevelDeviceTyp.Relay8Rs,
            MirevelDeviceTyp.Relay8Rs3C,
        };

        // Трекеры: GPS/GLONASS with EGTS.
        private static readonly MirevelDeviceTyp[] _trackers =
        {
            MirevelDeviceTyp.Averest_GPS_GPRS_3G, MirevelDeviceTyp.Burevestnik_GRPC, MirevelDeviceTyp.RadioTrack,
            MirevelDeviceTyp.RadioTrack2, MirevelDeviceTyp.MayakMini, MirevelDeviceTyp.Mayak, MirevelDeviceTyp.Mayak2,
        };

        // Кнопки тревожной сигнализации (КТС).
        private static readonly MirevelDeviceTyp[] _kts =
        {
            MirevelDeviceTyp.Kts, MirevelDeviceTyp.Kts32, MirevelDeviceTyp.KtsGsm, MirevelDeviceTyp.KtsGsm8,
            MirevelDeviceTyp.KtsGsm32, MirevelDeviceTyp.KtsUsb, MirevelDeviceTyp.KtsUsb8, MirevelDeviceTyp.KtsUsb32,
            MirevelDeviceTyp.KtsUsbLife,
        };

        // Модули СМКУ и радиорасширители на линии RS-485.
        private static readonly MirevelDeviceTyp[] _smku =
        {
            MirevelDeviceTyp.Smku, MirevelDeviceTyp.SMKU, MirevelDeviceTyp.SmRzo,
        };

        // Пульт централизованного наблюдения.
        private static readonly MirevelDeviceTyp[] _pcn =
        {
            MirevelDeviceTyp.PCN_т,
        };

        // Старшие модели, the only ones with the second radio expander and the remote loop table.
        private static readonly MirevelDeviceTyp[] _panelsTop =
        {
            MirevelDeviceTyp.STEMAX_MX830, MirevelDeviceTyp.STEMAX_MX840,
        };

        private static bool Is(MirevelDeviceTyp typ, MirevelDeviceTyp[] family)
        {
            return family.Contains(typ);
        }

        // Приборы с полным набором блоков: _panels, _mirages, _siberia and AXD.
        private static bool IsPanel(MirevelDeviceTyp typ)
        {
            return Is(typ, _panels) || Is(typ, _mirages) || Is(typ, _siberia) || IsAxd(typ);
        }

        #endregion

        /// <summary>
        /// Блоки, из которых состоит конфигурация устройства данного типа, in the order they are
        /// created (Partite comes before Partite2, which reads it).
        /// </summary>
        public static List<DeviceBlockBaseTyp> GetBaseBlocks(MirevelDeviceTyp typ)
        {
            var list = new List<DeviceBlockBaseTyp>() { DeviceBlockBaseTyp.Version };

            if (IsPanel(typ))
            {
                list.AddRange(new[] {
                    DeviceBlockBaseTyp.Sn, DeviceBlockBaseTyp.Pass, DeviceBlockBaseTyp.Strings, DeviceBlockBaseTyp.Users,
                    DeviceBlockBaseTyp.Rcd, DeviceBlockBaseTyp.Keys, DeviceBlockBaseTyp.Keys2, DeviceBlockBaseTyp.TranscodKeys,
                    DeviceBlockBaseTyp.Dallas, DeviceBlockBaseTyp.Rs485, DeviceBlockBaseTyp.Log, DeviceBlockBaseTyp.Softwdt,
                    DeviceBlockBaseTyp.Calibr, DeviceBlockBaseTyp.Shls, DeviceBlockBaseTyp.Outputs, DeviceBlockBaseTyp.Outputs2,
                    DeviceBlockBaseTyp.Partite, DeviceBlockBaseTyp.Partite2, DeviceBlockBaseTyp.Partite3,
                    DeviceBlockBaseTyp.Schedules, DeviceBlockBaseTyp.Power, DeviceBlockBaseTyp.Tamper, DeviceBlockBaseTyp.Relays,
                    DeviceBlockBaseTyp.Dvn, DeviceBlockBaseTyp.Data, DeviceBlockBaseTyp.Sms, DeviceBlockBaseTyp.Voice,
                });
                if (!Is(typ, _mirages))
                {
                    // IP channels and their DNS names, Ethernet, Wi-Fi, telemetry.
                    list.AddRange(new[] {
                        DeviceBlockBaseTyp.Sti, DeviceBlockBaseTyp.Mi, DeviceBlockBaseTyp.Mi2, DeviceBlockBaseTyp.Dns,
                        DeviceBlockBaseTyp.Dns2, DeviceBlockBaseTyp.Eth, DeviceBlockBaseTyp.Eth2, DeviceBlockBaseTyp.Wifi,
                        DeviceBlockBaseTyp.Telecom, DeviceBlockBaseTyp.Tranzit, DeviceBlockBaseTyp.Presence,
                        DeviceBlockBaseTyp.Telem, DeviceBlockBaseTyp.TelemEx, DeviceBlockBaseTyp.TelemEasy,
                    });
                }
                if (GetOutputsCountRemote(typ) > 0)
                    list.Add(DeviceBlockBaseTyp.Outputs2Remote);
                if (Is(typ, _panelsTop))
                    list.AddRange(new[] { DeviceBlockBaseTyp.ShlsRemote, DeviceBlockBaseTyp.Dvn2, DeviceBlockBaseTyp.Dvn3, DeviceBlockBaseTyp.Dvn4 });
                if (typ == MirevelDeviceTyp.STEMAX_TX440)
                    list.Add(DeviceBlockBaseTyp.DvnEx);
                // Livi hubs carry a second expander block for the Ze radio system.
                if (typ == MirevelDeviceTyp.LiviSmartHub || typ == MirevelDeviceTyp.STEMAX_MX840)
                    list.Add(DeviceBlockBaseTyp.DvnZe);
            }
            else if (Is(typ, _keypads))
            {
                list.AddRange(new[] { DeviceBlockBaseTyp.Rcd, DeviceBlockBaseTyp.Keys, DeviceBlockBaseTyp.Keys2 });
            }
            else if (Is(typ, _mars))
            {
                list.AddRange(new[] {
                    DeviceBlockBaseTyp.PassMars, DeviceBlockBaseTyp.RcdMars, DeviceBlockBaseTyp.KeysMars, DeviceBlockBaseTyp.ShlsMars,
                    DeviceBlockBaseTyp.OutputsMars, DeviceBlockBaseTyp.TamperMars, DeviceBlockBaseTyp.RelaysPanel,
                    DeviceBlockBaseTyp.MiMars,
                });
            }
            else if (Is(typ, _relays))
            {
                list.Add(DeviceBlockBaseTyp.Relays);
                if (typ == MirevelDeviceTyp.Relay12Rs3Power)
                    list.Add(DeviceBlockBaseTyp.Relays2);
            }
            else if (Is(typ, _trackers))
            {
                list.AddRange(new[] {
                    DeviceBlockBaseTyp.Sn, DeviceBlockBaseTyp.Pass, DeviceBlockBaseTyp.Log, DeviceBlockBaseTyp.Power,
                    DeviceBlockBaseTyp.Mi, DeviceBlockBaseTyp.Mi2, DeviceBlockBaseTyp.Dns, DeviceBlockBaseTyp.Sms,
                    DeviceBlockBaseTyp.Egts, DeviceBlockBaseTyp.SibTrack, DeviceBlockBaseTyp.SibTrack2,
                });
            }
            else if (Is(typ, _kts))
            {
                list.AddRange(new[] { DeviceBlockBaseTyp.Pass, DeviceBlockBaseTyp.Kts, DeviceBlockBaseTyp.Sms, DeviceBlockBaseTyp.Voice });
            }
            else if (Is(typ, _smku))
            {
                list.Add(DeviceBlockBaseTyp.Smku);
            }

            return list;
        }

        // Приборы, поставляемые под марками AXD (ThisAppSupportedDevices).
        private static bool IsAxd(MirevelDeviceTyp typ)
        {
            return typ.ToString().StartsWith("AXD_");
        }

        /// <summary>
        /// Число проводных шлейфов: the digit after the series letter for the 4- and 8-loop
        /// models, none on radio-only devices, 8 on the rest of the panels.
        /// </summary>
        public static int GetShlsCount(MirevelDeviceTyp typ)
        {
            switch (typ)
            {
                case MirevelDeviceTyp.Mirag_A4_02:
                case MirevelDeviceTyp.Mirag_A4_03:
                case MirevelDeviceTyp.Mirag_A4_04:
                case MirevelDeviceTyp.Mirag_M4_03:
                case MirevelDeviceTyp.Mirag_T4_02:
                case MirevelDeviceTyp.Mirag_T4_04:
                case MirevelDeviceTyp.Mirag_S4:
                case MirevelDeviceTyp.Mirag_GE_RX4_01:
                case MirevelDeviceTyp.Mirag_GE_RX4_02:
                case MirevelDeviceTyp.STEMAX_SX410:
                case MirevelDeviceTyp.STEMAX_RX410:
                case MirevelDeviceTyp.STEMAX_TX440:
                    return 4;
                case MirevelDeviceTyp.LiviSmartHub:
                case MirevelDeviceTyp.STEMAX_ESP:
                case MirevelDeviceTyp.STEMAX_ZE10:
                case MirevelDeviceTyp.Mirag_AXR_01:
                case MirevelDeviceTyp.Mirag_TR_433L:
                case MirevelDeviceTyp.Stemax_TR_Astra:
                case MirevelDeviceTyp.Stemax_TR_Pyronix:
                    return 0;
            }
            if (IsPanel(typ))
                return 8;
            if (Is(typ, _mars))
                return 4;
            return 0;
        }

        /// <summary>
        /// Число проводных выходов: half the wired loops; the remote outputs of the A4-04 and
        /// A8-04 are numbered after 3 and 4 wired ones (61 + 3 = 60 + 4 = 64).
        /// </summary>
        public static int GetOutputsCount(MirevelDeviceTyp typ)
        {
            if (typ == MirevelDeviceTyp.Mirag_A4_04) return 3;
            if (typ == MirevelDeviceTyp.Mirag_A8_04) return 4;
            return GetShlsCount(typ) / 2;
        }

        /// <summary>
        /// Число радиовыходов, the room DeviceBlockOutputs2Remote keeps for the type.
        /// </summary>
        public static int GetOutputsCountRemote(MirevelDeviceTyp typ)
        {
            switch (typ)
            {
                case MirevelDeviceTyp.STEMAX_SX410:
                case MirevelDeviceTyp.Mirag_S4:
                case MirevelDeviceTyp.STEMAX_RX410:
                case MirevelDeviceTyp.STEMAX_SX810:
                case MirevelDeviceTyp.STEMAX_SX812:
                case MirevelDeviceTyp.STEMAX_SX820:
                case MirevelDeviceTyp.STEMAX_MX810:
                case MirevelDeviceTyp.STEMAX_ESP:
                case MirevelDeviceTyp.Mirag_M8_04:
                case MirevelDeviceTyp.STEMAX_MX820:
                case MirevelDeviceTyp.STEMAX_MX830:
                    return 16;
                case MirevelDeviceTyp.Mirag_A4_04:
                    return 61;
                case MirevelDeviceTyp.Mirag_A8_04:
                    return 60;
                case MirevelDeviceTyp.LiviSmartHub:
                case MirevelDeviceTyp.STEMAX_MX840:
                    return 64;
            }
            return 0;
        }

        /// <summary>
        /// Число ключей: the 32 of DeviceBlockKeys or DeviceBlockKeysMars (BlockKeys2 adds 68 more
        /// where the firmware has it).
        /// </summary>
        public static int GetKeysCount(MirevelDeviceTyp typ)
        {
            var blocks = GetBaseBlocks(typ);
            if (blocks.Contains(DeviceBlockBaseTyp.Keys) || blocks.Contains(DeviceBlockBaseTyp.KeysMars))
                return 32;
            return 0;
        }

        /// <summary>
        /// Can the device read a key presented to its reader: every type with the ordinary key block.
        /// </summary>
        public static bool GetKeysReadable(MirevelDeviceTyp typ)
        {
            return GetBaseBlocks(typ).Contains(DeviceBlockBaseTyp.Keys);
        }

        /// <summary>
        /// Журналы: the work records of every device with a configuration of its own, and the
        /// service records where it has a service log block.
        /// </summary>
        public static List<MirevelDeviceModelConstJournal> GetJournals(MirevelDeviceTyp typ)
        {
            var list = new List<MirevelDeviceModelConstJournal>();
            var blocks = GetBaseBlocks(typ);
            if (blocks.Count > 1)
                list.Add(new MirevelDeviceModelConstJournal("Рабочие записи", 0));
            if (blocks.Contains(DeviceBlockBaseTyp.Log))
                list.Add(new MirevelDeviceModelConstJournal("Сервисные записи", 1));
            return list;
        }

        /// <summary>
        /// Каналы оповещения, one for each channel block the type holds.
        /// </summary>
        public static List<StiType> GetStiTypes(MirevelDeviceTyp typ)
        {
            var list = new List<StiType>();
            var blocks = GetBaseBlocks(typ);
            if (blocks.Contains(DeviceBlockBaseTyp.Mi)) list.Add(StiType.TcpIp);
            if (blocks.Contains(DeviceBlockBaseTyp.Mi2)) list.Add(StiType.TcpIpMi2);
            if (blocks.Contains(DeviceBlockBaseTyp.MiMars)) list.Add(StiType.TcpIpMars);
            if (blocks.Contains(DeviceBlockBaseTyp.Eth)) list.Add(StiType.Ethernet);
            if (blocks.Contains(DeviceBlockBaseTyp.Wifi)) list.Add(StiType.Ethernet_Wifi);
            if (blocks.Contains(DeviceBlockBaseTyp.Eth2)) list.Add(StiType.GsmEth2);
            if (blocks.Contains(DeviceBlockBaseTyp.Data)) list.Add(StiType.Data);
            if (blocks.Contains(DeviceBlockBaseTyp.Sms)) list.Add(StiType.Sms);
            if (blocks.Contains(DeviceBlockBaseTyp.Voice)) list.Add(StiType.Voice);
            if (blocks.Contains(DeviceBlockBaseTyp.Telecom)) list.Add(StiType.Telecom);
            if (blocks.Contains(DeviceBlockBaseTyp.Tranzit)) list.Add(StiType.Tranzit);
            return list;
        }

        /// <summary>
        /// Слоты модулей расширения: the two slots of the _siberia types (addresses 129 and 130);
        /// no other type has any.
        /// </summary>
        public static List<MirevelSlot> GetSlots(MirevelDeviceTyp typ)
        {
            if (Is(typ, _siberia))
                return new List<MirevelSlot>() { MirevelSlot.SlotA, MirevelSlot.SlotB };
            return new List<MirevelSlot>();
        }

        /// <summary>
        /// Устройства, которые можно подключить к линии RS-485 прибора; null for a type with no
        /// RS-485 table.
        /// </summary>
        public static List<MirevelDeviceTyp> GetChildsRs485(MirevelDeviceTyp typ)
        {
            if (!GetBaseBlocks(typ).Contains(DeviceBlockBaseTyp.Rs485))
                return null;

            var list = new List<MirevelDeviceTyp>();
            list.AddRange(_keypads);
            list.AddRange(_relays);
            list.AddRange(_smku);
            list.AddRange(_mars);
            return list;
        }

        /// <summary>
        /// Устройства, добавляемые в конфигурацию самостоятельно (not through a panel).
        /// </summary>
        public static List<MirevelDeviceTyp> GetAloneDevices()
        {
            var list = new List<MirevelDeviceTyp>();
            foreach (MirevelDeviceTyp typ in Enum.GetValues(typeof(MirevelDeviceTyp)))
            {
                if (IsPanel(typ) || Is(typ, _trackers) || Is(typ, _kts) || Is(typ, _pcn))
                {
                    if (!list.Contains(typ))
                        list.Add(typ);
                }
            }
            return list;
        }

        /// <summary>
        /// Номер собственного раздела по умолчанию: 1, and 0 for the monitoring station, whose
        /// scheme is read from partition 0.
        /// </summary>
        public static int GetPartitionStartDefault(MirevelDeviceTyp typ)
        {
            if (Is(typ, _pcn))
                return 0;
            return 1;
        }
    }

    /// <summary>
    /// Названия типов устройств.
    /// </summary>
    public static class MirevelDevices
    {
        /// <summary>
        /// The type's text (its EnumText, else its name) with underscores shown as spaces.
        /// </summary>
        public static string GetDesc(MirevelDeviceTyp typ)
        {
            return typ.ToText().Replace('_', ' ');
        }

        /// <summary>
        /// The type whose GetDesc is desc; undefined when none is.
        /// </summary>
        public static MirevelDeviceTyp GetTyp(string desc)
        {
            foreach (MirevelDeviceTyp typ in Enum.GetValues(typeof(MirevelDeviceTyp)))
            {
                if (GetDesc(typ) == desc)
                    return typ;
            }
            return MirevelDeviceTyp.undefined;
        }

        /// <summary>
        /// Приборы "Сибирь", which carry modules in slots 129 and 130.
        /// </summary>
        public static bool IsSiberia(MirevelDeviceTyp typ)
        {
            return MirevelDeviceModelConst.GetSlots(typ).Count > 0;
        }
    }
}
