// Stand-in for an alarm panel (device): the panel's state and its answers to commands, shared by the
// framed link (Connection.cs) and the Drasaren API (DrasarenApi.cs). Keeps block bytes per RS-485 address
// and per block; a block's read and write commands and its size come from the core's DeviceBlockBaseTable.
using SolteRex;

namespace PanelStandIn;

/// <summary>One link session: the framed link logs in with the link password, the Drasaren service is trusted.</summary>
class Session
{
    public bool IsAuthorized;
}

partial class Panel
{
    // link commands (LinkBase / MirevelDeviceConnect), not configuration blocks
    const byte CMD_LINK_PASS = 0x01;
    const byte CMD_FACTORY = 0x02;
    // result codes (CommandResultType)
    const byte RESULT_OK = 0, RESULT_CMD_UNKNOWN = 1, RESULT_DEV_NO_ANSWER = 2, RESULT_ERROR = 30;

    readonly object _lock = new object();
    readonly int _typ;
    public readonly uint Serial;
    string _pass;
    readonly Dictionary<byte, int> _rs485; // RS-485 address -> type code of the peripheral there
    readonly byte[] _tm; // the Touch Memory key held to the reader, or null
    readonly Dictionary<(byte adr, byte cmd), byte[]> _blocks = new Dictionary<(byte, byte), byte[]>(); // by read command
    readonly Dictionary<byte, DeviceBlockBaseTyp> _byRead = new Dictionary<byte, DeviceBlockBaseTyp>();
    readonly Dictionary<byte, DeviceBlockBaseTyp> _byWrite = new Dictionary<byte, DeviceBlockBaseTyp>();

    public Panel(int typ, uint serial, string pass, Dictionary<byte, int> rs485, byte[] tm)
    {
        _tm = tm;
        _typ = typ;
        Serial = serial;
        _pass = pass;
        _rs485 = rs485;
        foreach (DeviceBlockBaseTyp t in Enum.GetValues<DeviceBlockBaseTyp>())
        {
            try
            {
                _byRead[Low(t, false)] = t;
                _byWrite[Low(t, true)] = t;
            }
            catch (KeyNotFoundException)
            {
                // the table has no row for this block type
            }
        }
        // the link password is the one the password block holds
        _blocks[(0, Low(DeviceBlockBaseTyp.Pass, false))] = new DeviceBlockPass { Pass = pass }.ToBuffer();
        // the RS-485 table names the panel in its partition 1, then each peripheral as the master of the next one
        var table = new DeviceBlockRs485();
        table.Devices[0] = new DeviceBlockRs485Device { Razdel = 1, Code = (MirevelDeviceTyp)typ };
        int i = 0;
        foreach (var (adr, code) in rs485)
        {
            i++;
            table.Devices[i] = new DeviceBlockRs485Device { Adr = adr, Razdel = (byte)(1 + i), Master = 1, Code = (MirevelDeviceTyp)code };
        }
        _blocks[(0, Low(DeviceBlockBaseTyp.Rs485, false))] = table.ToBuffer();
    }

    static byte Low(DeviceBlockBaseTyp t, bool isWrite) => (byte)DeviceBlockBaseTable.GetCommandCode(t, isWrite);

    /// <summary>Answers a command subpacket [adr, cmd, data] with [adr, cmd, result, payload].</summary>
    public byte[] Execute(Session session, byte[] request)
    {
        byte adr = request[0], cmd = request[1];
        byte[] data = request.AsSpan(2).ToArray();
        byte result;
        byte[] payload = Array.Empty<byte>();
        lock (_lock)
        {
            result = Run(session, adr, cmd, data, ref payload);
        }
        return new[] { adr, cmd, result }.Concat(payload).ToArray();
    }

    byte Run(Session session, byte adr, byte cmd, byte[] data, ref byte[] payload)
    {
        if (adr != 0 && !_rs485.ContainsKey(adr)) return RESULT_DEV_NO_ANSWER;

        if (cmd == CMD_LINK_PASS)
        {
            // an empty link password leaves the link open
            session.IsAuthorized = _pass == "" || Conv.DeviceEncoding.GetString(data) == _pass;
            return session.IsAuthorized ? RESULT_OK : RESULT_ERROR;
        }
        if (cmd == CMD_FACTORY)
        {
            _blocks.Clear();
            _pass = "";
            return RESULT_OK;
        }
        if (_byRead.TryGetValue(cmd, out var typ) && typ == DeviceBlockBaseTyp.Version)
        {
            // the version is given to anyone, before the link password
            var ver = new DeviceBlockVersion { Hi = 1, Lo = 0, Lit = 1, DeviceTyp = (MirevelDeviceTyp)(adr == 0 ? _typ : _rs485[adr]),
                Serial = adr == 0 ? Serial : Serial * 1000 + adr };
            payload = Slice(ver.ToBuffer(), data);
            return RESULT_OK;
        }
        if (!session.IsAuthorized) return RESULT_ERROR;

        if (_byRead.TryGetValue(cmd, out typ))
        {
            // request: offset, length (2 bytes LE each); unwritten bytes read as zeros
            _blocks.TryGetValue((adr, cmd), out var stored);
            payload = Slice(stored ?? Array.Empty<byte>(), data);
            return RESULT_OK;
        }
        if (_byWrite.TryGetValue(cmd, out typ))
        {
            // request: offset (2 bytes LE), bytes
            byte read = Low(typ, false);
            int offset = BitConverter.ToUInt16(data, 0);
            _blocks.TryGetValue((adr, read), out var stored);
            var block = new byte[Math.Max(stored?.Length ?? 0, offset + data.Length - 2)];
            stored?.CopyTo(block, 0);
            Array.Copy(data, 2, block, offset, data.Length - 2);
            _blocks[(adr, read)] = block;
            if (adr == 0 && typ == DeviceBlockBaseTyp.Pass)
            {
                // a written link password holds from the next session on
                var pass = new DeviceBlockPass();
                pass.FromBuffer(block);
                _pass = pass.Pass;
            }
            return RESULT_OK;
        }
        // journal, diagnostics, service and control commands (PanelService.cs)
        return RunService(adr, cmd, data, ref payload);
    }

    static byte[] Slice(byte[] stored, byte[] request)
    {
        int offset = BitConverter.ToUInt16(request, 0), length = BitConverter.ToUInt16(request, 2);
        var part = new byte[length];
        if (offset < stored.Length) Array.Copy(stored, offset, part, 0, Math.Min(length, stored.Length - offset));
        return part;
    }
}
