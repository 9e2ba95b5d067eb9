// Stand-in for the monitoring-station (PCN) server: the devices it serves (data.json "devices": serial, type,
// and the address, port and link password of the panel that answers for it, as stubs/Panel on 127.0.0.1).
// IoCtrl 300 lists them: per device uint32 serial, int32 type code, byte online (its panel takes a connection).
// IoCtrl 301 relays a command to a device: data = uint32 serial, extra = the frame of LinkBase (0x7E, length LE16,
// subpacket, data, CRC-16 LE); the session keeps its own connection to the panel, logged in with the device's
// link password, and the answer is the panel's answer frame.
using System.Net.Sockets;
using System.Text;

namespace PcnServer;

class Device { public uint Serial; public int Type, Port; public string Host = "127.0.0.1", Pass = ""; }

static class Relay
{
    public const int CodeList = 300, CodeCommand = 301;
    const int TimeoutMs = 3000;
    const byte SubpacketCommand = 0, CmdLinkPass = 0x01;

    public static Answer List(Device[] devices) =>
        Answer.Ok(devices.SelectMany(d => BitConverter.GetBytes(d.Serial).Concat(BitConverter.GetBytes(d.Type))
            .Append((byte)(IsOnline(d) ? 1 : 0))).ToArray());

    public static Answer Command(Session session, Device[] devices, byte[] data, byte[] frame)
    {
        var device = data.Length >= 4 ? devices.FirstOrDefault(d => d.Serial == BitConverter.ToUInt32(data, 0)) : null;
        if (device == null)
            return Answer.Error(Station.ErrNotFound, "Прибор не найден на сервере");
        try
        {
            if (!session.Relays.TryGetValue(device.Serial, out var panel))
            {
                if ((panel = Open(device)) == null)
                    return Answer.Error(Station.ErrRights, "Прибор " + device.Serial + " не принял пароль связи сервера");
                session.Relays[device.Serial] = panel;
            }
            panel.GetStream().Write(frame);
            return Answer.Ok(ReadFrame(panel.GetStream()));
        }
        catch (Exception ex) when (ex is IOException or SocketException or AggregateException)
        {
            Close(session, device.Serial);
            return Answer.Error(Station.ErrOffline, "Прибор " + device.Serial + " не на связи");
        }
    }

    /// <summary>Closes the session's connections to panels (one, or all when serial is null).</summary>
    public static void Close(Session session, uint? serial = null)
    {
        foreach (var key in session.Relays.Keys.Where(k => serial == null || k == serial).ToArray())
        {
            session.Relays[key].Dispose();
            session.Relays.Remove(key);
        }
    }

    static bool IsOnline(Device d)
    {
        using var probe = new TcpClient();
        try { return probe.ConnectAsync(d.Host, d.Port).Wait(500); }
        catch (AggregateException) { return false; }
    }

    /// <summary>Connects to the device's panel and logs in with its link password; null if the panel refuses it.</summary>
    static TcpClient Open(Device device)
    {
        var panel = new TcpClient { ReceiveTimeout = TimeoutMs, SendTimeout = TimeoutMs };
        if (!panel.ConnectAsync(device.Host, device.Port).Wait(TimeoutMs))
        {
            panel.Dispose();
            throw new IOException("no connection");
        }
        var stream = panel.GetStream();
        stream.Write(Frame([SubpacketCommand, 0, CmdLinkPass, .. Encoding.ASCII.GetBytes(device.Pass)]));
        var answer = ReadFrame(stream);
        if (answer.Length >= 7 && answer[6] == 0) // 0x7E, length, subpacket, adr, cmd, result
            return panel;
        panel.Dispose();
        return null;
    }

    static byte[] ReadFrame(NetworkStream stream)
    {
        int start;
        while ((start = stream.ReadByte()) != 0x7E)
            if (start < 0) throw new IOException("closed");
        var len = new byte[2];
        stream.ReadExactly(len);
        var rest = new byte[(len[0] | len[1] << 8) + 2];
        stream.ReadExactly(rest);
        return [0x7E, .. len, .. rest];
    }

    static byte[] Frame(byte[] body)
    {
        byte[] counted = [(byte)body.Length, (byte)(body.Length >> 8), .. body];
        return [0x7E, .. counted, .. BitConverter.GetBytes(Crc16(counted))];
    }

    static ushort Crc16(byte[] data)
    {
        ushort crc = 0xFFFF;
        foreach (byte b in data)
        {
            crc ^= (ushort)(b << 8);
            for (int i = 0; i < 8; i++)
                crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
        }
        return crc;
    }
}
