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
