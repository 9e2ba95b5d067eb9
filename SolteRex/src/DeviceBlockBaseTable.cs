/*
 * Holds one static row per block type with its byte size, read command, write command and display
 * name, and answers lookups against that table. GetSize, GetCommandCode and GetDesc all index the
 * same dictionary, so a block type needs a row before any of them is called for it. In every row
 * the read code is even and the write code is the next number, and the rows are grouped by command
 * range.
 */
using System.Collections.Generic;

namespace SolteRex
{
    /// <summary>
    /// Size in bytes, read and write command and description of every block type. The command codes
    /// are the ones MirevelDeviceConnect sends for the block; only their low byte goes on the wire, so
    /// each code is unique in its low byte. MsrvCommandCode.NULL marks a block that is not read or
    /// written on its own.
    /// </summary>
    public static class DeviceBlockBaseTable
    {
        /// <summary>
        /// Row data stays private to the table; callers see it only through the three lookup
        /// methods.
        /// </summary>
        private class Row
        {
            /// <summary>
            /// Byte length of the block; for the blocks noted below as travelling at their own
            /// length, it is the largest length they take.
            /// </summary>
            public int Size;
            /// <summary>
            /// Command that fetches the block from the device; its low byte must not repeat in any
            /// other row.
            /// </summary>
            public int CmdRead;
            /// <summary>
            /// Command that sends the block to the device; in every row it is CmdRead + 1.
            /// </summary>
            public int CmdWrite;
            /// <summary>
            /// Text shown to the user for the block.
            /// </summary>
            public string Desc;

            /// <summary>
            /// Argument order is size, read code, write code, description, matching every entry
            /// below.
            /// </summary>
            public Row(int size, int cmdRead, int cmdWrite, string desc)
            {
                Size = size;
                CmdRead = cmdRead;
                CmdWrite = cmdWrite;
                Desc = desc;
            }
        }

        /// <summary>
        /// The collection initializer calls Add for each entry, so a repeated key throws while the
        /// static field is initialized, and the class then fails on first use.
        /// </summary>
        private static readonly Dictionary<DeviceBlockBaseTyp, Row> _rows = new Dictionary<DeviceBlockBaseTyp, Row>
        {
            // Identity, keys, users, strings, channels (commands 0x20-0x4F)
            { DeviceBlockBaseTyp.Version, new Row(16, 0x20, 0x21, "Версия ПО") },
            { DeviceBlockBaseTyp.Sn, new Row(16, 0x22, 0x23, "Серийный номер") },
            { DeviceBlockBaseTyp.Pass, new Row(32, 0x24, 0x25, "Пароль связи") },
            { DeviceBlockBaseTyp.PassMars, new Row(32, 0x26, 0x27, "Пароль связи Марс") },
            { DeviceBlockBaseTyp.Strings, new Row(592, 0x28, 0x29, "Строки") },
            { DeviceBlockBaseTyp.Users, new Row(336, 0x2A, 0x2B, "Пользователи") },
            { DeviceBlockBaseTyp.Keys, new Row(264, 0x2C, 0x2D, "Ключи 1-32") },
            { DeviceBlockBaseTyp.Keys2, new Row(552, 0x2E, 0x2F, "Ключи 33-100") },
            { DeviceBlockBaseTyp.KeysMars, new Row(264, 0x30, 0x31, "Ключи Марс") },
            { DeviceBlockBaseTyp.TranscodKeys, new Row(64, 0x32, 0x33, "Перекодировка ключей") },
            { DeviceBlockBaseTyp.Dallas, new Row(72, 0x34, 0x35, "Датчики температуры") },
            { DeviceBlockBaseTyp.Rs485, new Row(168, 0x36, 0x37, "Устройства RS-485") },
            { DeviceBlockBaseTyp.Log, new Row(80, 0x38, 0x39, "Сервисный журнал") },
            { DeviceBlockBaseTyp.Softwdt, new Row(16, 0x3A, 0x3B, "Сторожевой таймер") },
            { DeviceBlockBaseTyp.Calibr, new Row(32, 0x3C, 0x3D, "Калибровка") },
            { DeviceBlockBaseTyp.Data, new Row(144, 0x3E, 0x3F, "Канал передачи данных") },
            { DeviceBlockBaseTyp.Sms, new Row(48, 0x40, 0x41, "Канал SMS") },
            { DeviceBlockBaseTyp.Voice, new Row(80, 0x42, 0x43, "Голосовой канал") },
            { DeviceBlockBaseTyp.Mi, new Row(352, 0x44, 0x45, "Канал TCP/IP 1") },
            { DeviceBlockBaseTyp.Mi2, new Row(352, 0x46, 0x47, "Канал TCP/IP 2") },
            { DeviceBlockBaseTyp.MiMars, new Row(336, 0x48, 0x49, "Канал Марс") },
            { DeviceBlockBaseTyp.Dns, new Row(816, 0x4A, 0x4B, "DNS-имена серверов") },
            { DeviceBlockBaseTyp.Dns2, new Row(816, 0x4C, 0x4D, "DNS-имена серверов 2") },
            // The 8-bit table travels as 256 bytes, the 16-bit one as 1024.
            { DeviceBlockBaseTyp.ShlsRemote, new Row(1024, 0x4E, 0x4F, "Индексы дистанционных шлейфов") },

            // Outputs, partitions, loops, relays, power (commands 0x50-0x7F)
            { DeviceBlockBaseTyp.Rcd, new Row(29, 0x50, 0x51, "Параметры ДУ") },
            { DeviceBlockBaseTyp.Shls, new Row(45, 0x52, 0x53, "Шлейфы") },
            { DeviceBlockBaseTyp.Sti, new Row(217, 0x54, 0x55, "СПИ") },
            { DeviceBlockBaseTyp.Schedules, new Row(64, 0x56, 0x57, "Расписания") },
            { DeviceBlockBaseTyp.Power, new Row(8, 0x58, 0x59, "Питание") },
            { DeviceBlockBaseTyp.Outputs, new Row(449, 0x5A, 0x5B, "Выходы") },
            { DeviceBlockBaseTyp.Tamper, new Row(2, 0x5C, 0x5D, "Тампер") },
            { DeviceBlockBaseTyp.Partite, new Row(457, 0x5E, 0x5F, "Разделы") },
            { DeviceBlockBaseTyp.Partite2, new Row(133, 0x60, 0x61, "Разделы 2") },
            { DeviceBlockBaseTyp.Partite3, new Row(1016, 0x62, 0x63, "Разделы 3") },
            { DeviceBlockBaseTyp.Relays, new Row(97, 0x64, 0x65, "Группа управления") },
            { DeviceBlockBaseTyp.Relays2, new Row(97, 0x66, 0x67, "Группа управления 2") },
            { DeviceBlockBaseTyp.Kts, new Row(16, 0x68, 0x69, "КТС") },
            // The Mars outputs, RCD and loops and both Outputs2 blocks travel at their own
            // length; their sizes are the largest they take.
            { DeviceBlockBaseTyp.ShlsMars, new Row(45, 0x6A, 0x6B, "Шлейфы Марс") },
            { DeviceBlockBaseTyp.RelaysPanel, new Row(3, 0x6C, 0x6D, "Реле прибора") },
            { DeviceBlockBaseTyp.TamperMars, new Row(2, 0x6E, 0x6F, "Тампер Марс") },
            { DeviceBlockBaseTyp.OutputsMars, new Row(449, 0x70, 0x71, "Выходы Марс") },
            { DeviceBlockBaseTyp.RcdMars, new Row(16, 0x72, 0x73, "Параметры ДУ Марс") },
            { DeviceBlockBaseTyp.Smku, new Row(74, 0x74, 0x75, "СМКУ") },
            { DeviceBlockBaseTyp.Presence, new Row(16, 0x76, 0x77, "Присутствие") },
            { DeviceBlockBaseTyp.Outputs2, new Row(1248, 0x78, 0x79, "Исполнительные выходы") },
            { DeviceBlockBaseTyp.Outputs2Remote, new Row(9760, 0x7A, 0x7B, "Исполнительные выходы радиоустройств") },

            // Radio and RS-485 extensions, network (commands 0x80-0xAF)
            { DeviceBlockBaseTyp.Dvn, new Row(1024, 0x80, 0x81, "Радиорасширитель") },
            { DeviceBlockBaseTyp.Dvn2, new Row(1024, 0x82, 0x83, "Радиорасширитель 2") },
            { DeviceBlockBaseTyp.Dvn3, new Row(1024, 0x84, 0x85, "Радиорасширитель 3") },
            { DeviceBlockBaseTyp.Dvn4, new Row(1024, 0x86, 0x87, "Радиорасширитель 4") },
            { DeviceBlockBaseTyp.DvnZe, new Row(1024, 0x88, 0x89, "Расширители зон Ze") },
            { DeviceBlockBaseTyp.DvnEx, new Row(DeviceBlockDvnEx.TOTAL_SIZE, 0x8A, 0x8B, "Радиорасширитель, доп. параметры") },
            { DeviceBlockBaseTyp.Eth, new Row(64, 0x8C, 0x8D, "Канал Ethernet") },
            { DeviceBlockBaseTyp.Eth2, new Row(64, 0x8E, 0x8F, "Канал Ethernet 2") },
            { DeviceBlockBaseTyp.Wifi, new Row(128, 0x90, 0x91, "Wi-Fi") },
            { DeviceBlockBaseTyp.Tranzit, new Row(32, 0x92, 0x93, "Транзитный сервер") },
            { DeviceBlockBaseTyp.Telecom, new Row(64, 0x94, 0x95, "Голосовой модуль") },
            { DeviceBlockBaseTyp.Egts, new Row(256, 0x96, 0x97, "Протокол ЕГТС") },
            { DeviceBlockBaseTyp.SibTrack, new Row(256, 0x98, 0x99, "Трекер") },
            { DeviceBlockBaseTyp.SibTrack2, new Row(256, 0x9A, 0x9B, "Трекер 2") },
            { DeviceBlockBaseTyp.Telem, new Row(256, 0x9C, 0x9D, "Телеметрия") },
            { DeviceBlockBaseTyp.TelemEx, new Row(512, 0x9E, 0x9F, "Телеметрия, расширенная") },
            { DeviceBlockBaseTyp.TelemEasy, new Row(512, 0xA0, 0xA1, "Телеметрия Easy") },

        };

        /// <summary>
        /// Returns the byte length from the table; for example, Version gives 16 and ShlsRemote
        /// gives 1024.
        /// </summary>
        public static int GetSize(DeviceBlockBaseTyp typ)
        {
            // A block type with no row makes the dictionary indexer throw KeyNotFoundException
            // instead of returning a default.
            return _rows[typ].Size;
        }

        /// <summary>
        /// Picks the write code when isWrite is true and the read code otherwise, then casts it;
        /// for example, Sn gives 0x22 for reading and 0x23 for writing.
        /// </summary>
        public static MsrvCommandCode GetCommandCode(DeviceBlockBaseTyp typ, bool isWrite)
        {
            // The cast to an enum does not check that the number is a defined MsrvCommandCode
            // member, so a code with no matching member still converts.
            return (MsrvCommandCode)(isWrite ? _rows[typ].CmdWrite : _rows[typ].CmdRead);
        }

        /// <summary>
        /// Returns the display name stored with the row; like GetSize, it throws for a type with no
        /// row.
        /// </summary>
        public static string GetDesc(DeviceBlockBaseTyp typ)
        {
            return _rows[typ].Desc;
        }
    }
}
