// Stand-in for an alarm panel (device): one TCP client of the panel. Reads frames
// (0x7E, length LE16, subpacket, data, CRC-16 CCITT LE over length..data), answers command subpackets
// through Panel.Execute in the same framing; the session logs in with the link password.
using System.Net.Sockets;

namespace PanelStandIn;

class Connection
{
    readonly TcpClient _client;
    readonly Panel _panel;
    readonly Session _session = new Session();

    public Connection(TcpClient client, Panel panel)
    {
        _client = client;
        _panel = panel;
    }

    public void Run()
    {
        using (_client)
        {
            var stream = _client.GetStream();
            try
            {
                while (true)
                {
                    int start = stream.ReadByte();
                    if (start < 0) return;
                    if (start != 0x7E) continue;
                    var len = ReadExact(stream, 2);
                    var rest = ReadExact(stream, (len[0] | len[1] << 8) + 2);
                    var body = rest.AsSpan(0, rest.Length - 2).ToArray();
                    if (Crc16(len.Concat(body).ToArray()) != BitConverter.ToUInt16(rest, rest.Length - 2) || body.Length < 3)
                        continue; // a broken frame gets no answer, as on a noisy line
                    var answer = new[] { body[0] }.Concat(_panel.Execute(_session, body.AsSpan(1).ToArray())).ToArray();
                    var frame = new byte[] { (byte)answer.Length, (byte)(answer.Length >> 8) }.Concat(answer).ToArray();
                    stream.Write(new byte[] { 0x7E }.Concat(frame).Concat(BitConverter.GetBytes(Crc16(frame))).ToArray());
                }
            }
            catch (IOException)
            {
                // the configurator went away
            }
        }
    }

    static byte[] ReadExact(Stream stream, int count)
    {
        var buffer = new byte[count];
        stream.ReadExactly(buffer);
        return buffer;
    }

    /// <summary>CRC-16, polynomial 0x1021: start 0xFFFF for the link's frames, 0 for XMODEM (Bootloader).</summary>
    internal static ushort Crc16(ReadOnlySpan<byte> data, ushort init = 0xFFFF)
    {
        ushort crc = init;
        foreach (byte b in data)
        {
            crc ^= (ushort)(b << 8);
            for (int i = 0; i < 8; i++)
                crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
        }
        return crc;
    }
}
