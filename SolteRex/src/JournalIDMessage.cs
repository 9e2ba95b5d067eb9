/*
 * Keeps one table of journal event codes, each with a Russian, English and Turkish text, and
 * builds from it three read-only lists, one per language. Journal's event-text lookup picks a list
 * by UI culture and scans it in order, stopping at the first entry whose code equals the ushort
 * read from a journal record. Codes from three enums share the table and are reduced to plain
 * numbers, so entries are matched only by number and not by enum type. The lists are built once
 * during type initialization from the table declared above them. IsEventSupportedByDevice is
 * separate from the texts: it decides from a device type's zone count, output count and base
 * blocks whether an optional event can occur on that type.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SolteRex
{
    //***********************************************************************************
    /// <summary>
    ///  Тексты событий журнала прибора по их кодам (JournalIDEventCode, EventCode2, EventCode -
    ///  одна нумерация) на русском, английском и турецком, и какие необязательные события
    ///  есть у типа прибора.
    /// </summary>
    public static class JournalIDMessage
    {
        /// <summary>
        /// One code and text pair in a language list; Journal compares _nEventID with the code from
        /// a record and shows _szMessage for the first match, so if two entries share a number the
        /// earlier one in the table wins.
        /// </summary>
        public struct JournalIDMessageStruct
        {
            public ushort _nEventID;
            public string _szMessage;

            /// <summary>
            /// Both fields are set from the table entry; List creates every element through this
            /// constructor, so no list entry has a null message unless the table itself holds one.
            /// </summary>
            public JournalIDMessageStruct(ushort nEventID, string szMessage)
            {
                _nEventID = nEventID;
                _szMessage = szMessage;
            }
        }

        // Код события и его тексты: русский, английский, турецкий.
        private static readonly Tuple<Enum, string, string, string>[] _texts =
        {
            T(JournalIDEventCode.SetGuardStateByLocalButton, "Постановка/снятие кнопкой на приборе", "Arm/disarm by the panel button", "Panel butonuyla kurma/devreden çıkarma"),
            T(JournalIDEventCode.SetGuardStateOnByKey, "Постановка на охрану ключом", "Armed by key", "Anahtarla kuruldu"),
            T(JournalIDEventCode.SetGuardStateOffByKey, "Снятие с охраны ключом", "Disarmed by key", "Anahtarla devreden çıkarıldı"),
            T(JournalIDEventCode.ShtOn, "Шлейф взят на охрану", "Zone armed", "Bölge kuruldu"),
            T(JournalIDEventCode.ShtOff, "Шлейф снят с охраны", "Zone disarmed", "Bölge devreden çıkarıldı"),
            T(JournalIDEventCode.ShortAlarm, "Кратковременная тревога", "Short alarm", "Kısa alarm"),
            T(JournalIDEventCode.KzAlarm, "Тревога: короткое замыкание шлейфа", "Alarm: zone short circuit", "Alarm: bölge kısa devresi"),
            T(JournalIDEventCode.AlarmZone, "Тревога в зоне", "Zone alarm", "Bölge alarmı"),
            T(JournalIDEventCode.AlarmAN2NormalizeTechnologic, "Восстановление технологического входа AN2", "Technological input AN2 restored", "Teknolojik giriş AN2 normale döndü"),
            T(JournalIDEventCode.Fire1, "Пожар 1", "Fire 1", "Yangın 1"),
            T(JournalIDEventCode.Fire2, "Пожар 2", "Fire 2", "Yangın 2"),
            T(JournalIDEventCode.GuardAlarm, "Охранная тревога", "Intrusion alarm", "Hırsız alarmı"),
            T(JournalIDEventCode.AlarmCL, "Тревога контрольной линии", "Control line alarm", "Kontrol hattı alarmı"),
            T(JournalIDEventCode.Attention, "Внимание", "Attention", "Dikkat"),
            T(JournalIDEventCode.FireAlarm, "Пожарная тревога", "Fire alarm", "Yangın alarmı"),
            T(JournalIDEventCode.Start1, "Пуск 1", "Start 1", "Başlatma 1"),
            T(JournalIDEventCode.Release1, "Выпуск ОТВ 1", "Agent release 1", "Söndürücü boşaltma 1"),
            T(JournalIDEventCode.Fault1, "Неисправность направления 1", "Direction 1 fault", "Yön 1 arızası"),
            T(JournalIDEventCode.Start2, "Пуск 2", "Start 2", "Başlatma 2"),
            T(JournalIDEventCode.Release2, "Выпуск ОТВ 2", "Agent release 2", "Söndürücü boşaltma 2"),
            T(JournalIDEventCode.Fault2, "Неисправность направления 2", "Direction 2 fault", "Yön 2 arızası"),
            T(JournalIDEventCode.Discharge1, "Разгерметизация 1", "Discharge 1", "Basınç kaybı 1"),
            T(JournalIDEventCode.Discharge2, "Разгерметизация 2", "Discharge 2", "Basınç kaybı 2"),
            T(JournalIDEventCode.R0, "Автоматика отключена", "Automatic mode off", "Otomatik mod kapalı"),
            T(JournalIDEventCode.Pro1, "Ручной пуск 1", "Manual start 1", "Manuel başlatma 1"),
            T(JournalIDEventCode.FireOn, "Пожаротушение включено", "Extinguishing on", "Söndürme açık"),
            T(JournalIDEventCode.StartD, "Дистанционный пуск", "Remote start", "Uzaktan başlatma"),
            T(JournalIDEventCode.StopD, "Дистанционный останов", "Remote stop", "Uzaktan durdurma"),
            T(JournalIDEventCode.KZ, "Короткое замыкание", "Short circuit", "Kısa devre"),
            T(JournalIDEventCode.Bisy, "Линия занята", "Line busy", "Hat meşgul"),
            T(JournalIDEventCode.OBR, "Обрыв", "Open circuit", "Hat kopukluğu"),
            T(JournalIDEventCode.Isp0, "Неисправность исполнительного устройства", "Actuator fault", "Aktüatör arızası"),
            T(JournalIDEventCode.Fault, "Неисправность", "Fault", "Arıza"),
            T(JournalIDEventCode.Isp1, "Исполнительное устройство исправно", "Actuator OK", "Aktüatör normal"),
            T(JournalIDEventCode.FaultAN2, "Неисправность входа AN2", "Input AN2 fault", "AN2 girişi arızası"),
            T(JournalIDEventCode.FaultAN1, "Неисправность входа AN1", "Input AN1 fault", "AN1 girişi arızası"),
            T(JournalIDEventCode.FaultCL, "Неисправность контрольной линии", "Control line fault", "Kontrol hattı arızası"),
            T(JournalIDEventCode.FaultPC, "Неисправность связи с ПЦН", "Monitoring station link fault", "İzleme merkezi bağlantı arızası"),
            T(JournalIDEventCode.FaultTermo, "Неисправность термодатчика", "Temperature sensor fault", "Sıcaklık sensörü arızası"),
            T(JournalIDEventCode.Overload, "Перегрузка выхода", "Output overload", "Çıkış aşırı yükü"),
            T(JournalIDEventCode.FaultPowerSupply, "Неисправность источника питания", "Power supply fault", "Güç kaynağı arızası"),
            T(JournalIDEventCode.LineEIA3, "Неисправность линии EIA 3", "EIA line 3 fault", "EIA hattı 3 arızası"),
            T(JournalIDEventCode.LineEIA1, "Неисправность линии EIA 1", "EIA line 1 fault", "EIA hattı 1 arızası"),
            T(JournalIDEventCode.DoorStatus, "Вскрытие дверцы", "Door opened", "Kapak açıldı"),
            T(JournalIDEventCode.FaultBat, "Неисправность батареи", "Battery fault", "Batarya arızası"),
            T(JournalIDEventCode.FaultAN3, "Неисправность входа AN3", "Input AN3 fault", "AN3 girişi arızası"),
            T(JournalIDEventCode.FaultAN4, "Неисправность входа AN4", "Input AN4 fault", "AN4 girişi arızası"),
            T(JournalIDEventCode.DoorStatus2, "Вскрытие дверцы 2", "Door 2 opened", "Kapak 2 açıldı"),
            T(JournalIDEventCode.FaultBat2, "Неисправность батареи 2", "Battery 2 fault", "Batarya 2 arızası"),
            T(JournalIDEventCode.FaultSensor1, "Неисправность датчика 1", "Sensor 1 fault", "Sensör 1 arızası"),
            T(JournalIDEventCode.FaultSensor2, "Неисправность датчика 2", "Sensor 2 fault", "Sensör 2 arızası"),
            T(JournalIDEventCode.UPR3TechnologyAlarm, "Технологическая тревога УПР3", "UPR3 technological alarm", "UPR3 teknolojik alarmı"),
            T(JournalIDEventCode.UPR3TechnologyAlarmNormalize, "Восстановление технологической тревоги УПР3", "UPR3 technological alarm restored", "UPR3 teknolojik alarmı normale döndü"),
            T(JournalIDEventCode.CableFaultUPDA, "Неисправность кабеля УПДА", "UPDA cable fault", "UPDA kablo arızası"),
            T(JournalIDEventCode.CableFaultUM24PU, "Неисправность кабеля УМ24ПУ", "UM24PU cable fault", "UM24PU kablo arızası"),
            T(JournalIDEventCode.P1FaultUM24PU, "Неисправность П1 УМ24ПУ", "UM24PU P1 fault", "UM24PU P1 arızası"),
            T(JournalIDEventCode.P2FaultUM24PU, "Неисправность П2 УМ24ПУ", "UM24PU P2 fault", "UM24PU P2 arızası"),
            T(JournalIDEventCode.TechnologyUM24PU, "Технологический вход УМ24ПУ", "UM24PU technological input", "UM24PU teknolojik girişi"),
            T(JournalIDEventCode.TechnologyInvertedUM24PU, "Инверсный технологический вход УМ24ПУ", "UM24PU inverted technological input", "UM24PU ters teknolojik girişi"),
            T(JournalIDEventCode.RemoteControlConnect, "Подключение пульта управления", "Control panel connected", "Kontrol paneli bağlandı"),
            T(JournalIDEventCode.RemoteControlDisconnect, "Отключение пульта управления", "Control panel disconnected", "Kontrol paneli ayrıldı"),
            T(JournalIDEventCode.DejDeactivation, "Выключение дежурного режима", "Standby mode off", "Nöbet modu kapalı"),
            T(JournalIDEventCode.DejActivation, "Включение дежурного режима", "Standby mode on", "Nöbet modu açık"),

            T(EventCode2.IndicationPCN_Fire, "Индикация пожара от ПЦН", "Fire indication from the monitoring station", "İzleme merkezinden yangın göstergesi"),
            T(EventCode2.SilencePCN_Fire, "Отключение звука пожара от ПЦН", "Fire silenced by the monitoring station", "İzleme merkezi yangın sesini kapattı"),
            T(EventCode2.Restore_Tamper, "Восстановление тампера", "Tamper restored", "Sabotaj normale döndü"),
            T(EventCode2.ResetPCN, "Сброс от ПЦН", "Reset by the monitoring station", "İzleme merkezinden sıfırlama"),
            T(EventCode2.ResetRemote, "Сброс с пульта", "Reset from the keypad", "Tuş takımından sıfırlama"),
            T(EventCode2.Malfunction_FireLine, "Неисправность пожарного шлейфа", "Fire zone fault", "Yangın bölgesi arızası"),
            T(EventCode2.Malfunction_TamperLine, "Неисправность шлейфа тампера", "Tamper zone fault", "Sabotaj bölgesi arızası"),
            T(EventCode2.Malfunction_Key, "Неисправность ключа", "Key fault", "Anahtar arızası"),
            T(EventCode2.Malfunction_Tamper, "Неисправность тампера", "Tamper fault", "Sabotaj arızası"),
            T(EventCode2.Malfunction_AKB, "Неисправность аккумулятора", "Battery fault", "Akü arızası"),
            T(EventCode2.EndMal_AKB, "Аккумулятор исправен", "Battery fault cleared", "Akü arızası giderildi"),
            T(EventCode2.EndMal_Key, "Ключ исправен", "Key fault cleared", "Anahtar arızası giderildi"),
            T(EventCode2.Alarm_Tamper, "Тревога тампера", "Tamper alarm", "Sabotaj alarmı"),
            T(EventCode2.Alarm_Key, "Тревога ключа", "Key alarm", "Anahtar alarmı"),
            T(EventCode2.Alarm_TamperLine, "Тревога шлейфа тампера", "Tamper zone alarm", "Sabotaj bölgesi alarmı"),
            T(EventCode2.Alarm_Fire, "Пожарная тревога", "Fire alarm", "Yangın alarmı"),
            T(EventCode2.Alarm_Zone, "Тревога в зоне", "Zone alarm", "Bölge alarmı"),
            T(EventCode2.Alarm_Anti_Robbery, "Тревога нападения", "Hold-up alarm", "Soygun alarmı"),
            T(EventCode2.Alarm_Anti_Robbery24, "Тревога нападения (круглосуточная зона)", "Hold-up alarm (24-hour zone)", "Soygun alarmı (24 saat bölge)"),
            T(EventCode2.Alarm_Anti_Robbery24_2, "Тревога нападения (круглосуточная зона 2)", "Hold-up alarm (24-hour zone 2)", "Soygun alarmı (24 saat bölge 2)"),
            T(EventCode2.SilenceTamper, "Отключение звука тампера", "Tamper silenced", "Sabotaj sesi kapatıldı"),
            T(EventCode2.SelenceAlarmRobbery, "Отключение звука тревоги нападения", "Hold-up alarm silenced", "Soygun alarmı sesi kapatıldı"),
            T(EventCode2.SelenceAlarm_Anti_Robbery24, "Отключение звука тревоги нападения (круглосуточная зона)", "Hold-up alarm silenced (24-hour zone)", "Soygun alarmı sesi kapatıldı (24 saat bölge)"),
            T(EventCode2.SelenceAlarm_Anti_Robbery24_2, "Отключение звука тревоги нападения (круглосуточная зона 2)", "Hold-up alarm silenced (24-hour zone 2)", "Soygun alarmı sesi kapatıldı (24 saat bölge 2)"),
            T(EventCode2.SelenceAlarm_Anti_Robbery2, "Отключение звука тревоги нападения 2", "Hold-up alarm 2 silenced", "Soygun alarmı 2 sesi kapatıldı"),

            T(EventCode.Zone_SiensOff, "Отключение сирены зоны", "Zone siren off", "Bölge sireni kapatıldı"),
        };

        /// <summary>
        /// Auto-property initializers run in textual order together with the other static
        /// initializers, so _texts is already filled when these lines run. If these lists were
        /// declared above the table, List would get a null array and type initialization would
        /// fail. Each list takes one tuple item, in table order: Item2 for Russian, Item3 for
        /// English and Item4 for Turkish.
        /// </summary>
        public static IList<JournalIDMessageStruct> EvRu { get; } = List(t => t.Item2);
        /// <summary>
        /// Journal uses this English list for every UI culture other than ru-RU and tr-TR.
        /// </summary>
        public static IList<JournalIDMessageStruct> EvEn { get; } = List(t => t.Item3);
        public static IList<JournalIDMessageStruct> EvTr { get; } = List(t => t.Item4);

        //-----------------------------------------------------------------------------------
        /// <summary>
        /// Есть ли у прибора этого типа необязательное событие: события шлейфов и входов AN -
        /// при проводных шлейфах (AN3, AN4 - при четырех и более), пожаротушения - при выходах
        /// (второго направления - при двух и более), питания - при блоке питания, линий
        /// связи - при RS-485, ПЦН и контрольной линии - при IP-каналах, занятости линии - при
        /// голосовом канале, датчиков - при термодатчиках Dallas. Прочие события есть всегда.
        /// </summary>
        public static bool IsEventSupportedByDevice(MirevelDeviceTyp typ, JournalIDEventCode code)
        {
            // The three facts describe the device type and are fetched on every call, even for
            // codes that end at the final return; each case below checks only one of them.
            List<DeviceBlockBaseTyp> blocks = MirevelDeviceModelConst.GetBaseBlocks(typ);
            // shls is compared with the input number: with shls = 2, FaultAN1 and FaultAN2 pass (2
            // >= 1, 2 >= 2), while FaultAN3 and FaultAN4 do not.
            int shls = MirevelDeviceModelConst.GetShlsCount(typ);
            // outs decides the extinguishing directions: with outs = 1, Start1 passes (1 >= 1) and
            // Start2 fails (1 < 2); with outs = 0 both fail.
            int outs = MirevelDeviceModelConst.GetOutputsCount(typ);

            // Codes without a case fall through to the final true. For example, Release1, Fault1,
            // Fire1 and FireAlarm are reported as possible on every device type, whatever its
            // outputs or zones.
            switch (code)
            {
                // Short-alarm, short-circuit, open-circuit and AN1 events need at least one wired
                // zone, so a type with no zones never shows them.
                case JournalIDEventCode.ShortAlarm:
                case JournalIDEventCode.KZ:
                case JournalIDEventCode.OBR:
                case JournalIDEventCode.FaultAN1:
                    return shls >= 1;
                // Both AN2 events, including restore of the AN2 technological input, need two
                // zones.
                case JournalIDEventCode.AlarmAN2NormalizeTechnologic:
                case JournalIDEventCode.FaultAN2:
                    return shls >= 2;
                // FaultAN3 is allowed from three zones and FaultAN4, below, from four, one step
                // per input.
                case JournalIDEventCode.FaultAN3:
                    return shls >= 3;
                case JournalIDEventCode.FaultAN4:
                    return shls >= 4;
                // These first-direction extinguishing and actuator events need any output at all.
                case JournalIDEventCode.Start1:
                case JournalIDEventCode.Discharge1:
                case JournalIDEventCode.R0:
                case JournalIDEventCode.Pro1:
                case JournalIDEventCode.FireOn:
                case JournalIDEventCode.StartD:
                case JournalIDEventCode.StopD:
                case JournalIDEventCode.Isp0:
                case JournalIDEventCode.Isp1:
                    return outs >= 1;
                // Second-direction events need at least two outputs.
                case JournalIDEventCode.Start2:
                case JournalIDEventCode.Release2:
                case JournalIDEventCode.Fault2:
                case JournalIDEventCode.Discharge2:
                    return outs >= 2;
                // Temperature, overload, supply, door and battery events depend only on the Power
                // block, not on any count, so the two battery and two door codes always share one
                // result.
                case JournalIDEventCode.FaultTermo:
                case JournalIDEventCode.Overload:
                case JournalIDEventCode.FaultPowerSupply:
                case JournalIDEventCode.DoorStatus:
                case JournalIDEventCode.FaultBat:
                case JournalIDEventCode.DoorStatus2:
                case JournalIDEventCode.FaultBat2:
                    // Contains compares enum values, so the block only has to appear in the type's
                    // list; its position and repeats do not matter.
                    return blocks.Contains(DeviceBlockBaseTyp.Power);
                // EIA line faults need the Rs485 block.
                case JournalIDEventCode.LineEIA1:
                case JournalIDEventCode.LineEIA3:
                    return blocks.Contains(DeviceBlockBaseTyp.Rs485);
                // Control-line and monitoring-station link faults need the Sti block.
                case JournalIDEventCode.FaultCL:
                case JournalIDEventCode.FaultPC:
                    return blocks.Contains(DeviceBlockBaseTyp.Sti);
                // Line-busy needs the Voice block.
                case JournalIDEventCode.Bisy:
                    return blocks.Contains(DeviceBlockBaseTyp.Voice);
                // Both sensor faults need the Dallas block.
                case JournalIDEventCode.FaultSensor1:
                case JournalIDEventCode.FaultSensor2:
                    return blocks.Contains(DeviceBlockBaseTyp.Dallas);
            }
            // Reached only by codes that match no case; for those the method never returns false.
            return true;
        }
        //-----------------------------------------------------------------------------------
        private static Tuple<Enum, string, string, string> T(Enum code, string ru, string en, string tr)
        {
            // The Enum parameter type boxes the code, which lets values of JournalIDEventCode,
            // EventCode2 and EventCode sit in one array next to each other.
            return Tuple.Create(code, ru, en, tr);
        }
        //-----------------------------------------------------------------------------------
        private static IList<JournalIDMessageStruct> List(Func<Tuple<Enum, string, string, string>, string> text)
        {
            // Convert.ToUInt16 reads the underlying number of the boxed enum, so the three enums
            // merge into one number space. A value outside 0..65535 would throw OverflowException
            // and fail type initialization. ToList gives each language its own new list, and
            // AsReadOnly wraps it so callers cannot add or remove entries. The table order is
            // kept, and it matters because the lookup stops at the first equal code.
            return _texts.Select(t => new JournalIDMessageStruct(Convert.ToUInt16(t.Item1), text(t))).ToList().AsReadOnly();
        }
    }
}
