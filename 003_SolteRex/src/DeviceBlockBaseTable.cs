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
        private class Row
        {
            public int Size;
            public int CmdRead;
            public int CmdWrite;
            public string Desc;

            public Row(int size, int cmdRead, int cmdWrite, string desc)
            {
                Size = size;
                CmdRead = cmdRead;
                CmdWrite = cmdWrite;
                Desc = desc;
            }
        }

        private static readonly Dictionary<DeviceBlockBaseTyp, Row> _rows = new Dictionary<DeviceBlockBaseTyp, Row>
        {
            // Identity, keys, users, strings, channels (commands 0x20-0x4F)

            // Outputs, partitions, loops, relays, power (commands 0x50-0x7F)
            { DeviceBlockBaseTyp.Rcd, new Row(29, 0x50, 0x51, "Параметры ДУ") },
            { DeviceBlockBaseTyp.Shls, new Row(45, 0x52, 0x53, "Шлейфы") },
            { DeviceBlockBaseTyp.Sti, new Row(17, 0x54, 0x55, "СПИ") },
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

        };

        public static int GetSize(DeviceBlockBaseTyp typ)
        {
            return _rows[typ].Size;
        }

        public static MsrvCommandCode GetCommandCode(DeviceBlockBaseTyp typ, bool isWrite)
        {
            return (MsrvCommandCode)(isWrite ? _rows[typ].CmdWrite : _rows[typ].CmdRead);
        }

        public static string GetDesc(DeviceBlockBaseTyp typ)
        {
            return _rows[typ].Desc;
        }
    }
}
