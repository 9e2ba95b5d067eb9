// Stand-in for the monitoring-station (PCN) server: one ProtoMscLib channel. Frame both ways:
// int32 length of the rest, int32 seq, byte op, int32 client, int32 code, data (little-endian).
// Requests op 1 create client, 2 connect (name\0password\0), 3 disconnect, 4 IoCtrl (int32 length of
// data, data, then the extra in-data), 5 read event; answer op 0x80 with the request's seq, code 0 and
// data, or an error code and its text in UTF-8; service event op 0x81, seq 0.
using System.Net.Sockets;
using System.Text;

namespace PcnServer;

class Connection(TcpClient tcp, Station station)
{
    const byte OpCreateClient = 1, OpConnect = 2, OpDisconnect = 3, OpIoCtrl = 4, OpReadEvent = 5;
    const byte OpAnswer = 0x80, OpService = 0x81;

    readonly NetworkStream _stream = tcp.GetStream();
    readonly Dictionary<int, Session> _clients = new();

    public void Run()
    {
        try
        {
            while (true)
            {
                var head = ReadExactly(17);
                int seq = BitConverter.ToInt32(head, 4), client = BitConverter.ToInt32(head, 9), code = BitConverter.ToInt32(head, 13);
                byte op = head[8];
                var data = ReadExactly(BitConverter.ToInt32(head, 0) - 13);
                Answer answer;
                if (op == OpCreateClient)
                {
                    var created = station.CreateClient(this);
                    _clients[created.Client] = created;
                    client = created.Client;
                    answer = Answer.Ok([]);
                }
                else if (!_clients.TryGetValue(client, out var session))
                    answer = Answer.Error(Station.ErrClient, "Неизвестный клиент " + client);
                else if (op == OpConnect)
                {
                    var parts = Encoding.UTF8.GetString(data).Split('\0');
                    answer = station.Connect(session, parts[0], parts.Length > 1 ? parts[1] : "");
                }
                else if (op == OpDisconnect)
                    answer = station.Disconnect(session);
                else if (session.User == null)
                    answer = Answer.Error(Station.ErrClient, "Клиент " + client + " не авторизован");
                else if (op == OpIoCtrl && data.Length >= 4 && BitConverter.ToInt32(data, 0) <= data.Length - 4)
                {
                    int n = BitConverter.ToInt32(data, 0);
                    answer = station.IoCtrl(session, code, data[4..(4 + n)], data[(4 + n)..]);
                }
                else if (op == OpReadEvent)
                    answer = station.ReadEvent(session);
                else
                    answer = Answer.Error(Station.ErrRequest, "Неверный запрос");
                Send(seq, OpAnswer, client, answer.Code, answer.Data);
            }
        }
        catch (Exception)
        {
            // the channel is closed
        }
        foreach (var session in _clients.Values)
            station.Drop(session);
        tcp.Close();
    }

    /// <summary>Pushes a service event to a client of this channel.</summary>
    public void Service(int client, int code, byte[] data)
    {
        try { Send(0, OpService, client, code, data); }
        catch (Exception) { /* the reader sees the channel closed */ }
    }

    void Send(int seq, byte op, int client, int code, byte[] data)
    {
        var frame = new byte[17 + data.Length];
        BitConverter.GetBytes(13 + data.Length).CopyTo(frame, 0);
        BitConverter.GetBytes(seq).CopyTo(frame, 4);
        frame[8] = op;
        BitConverter.GetBytes(client).CopyTo(frame, 9);
        BitConverter.GetBytes(code).CopyTo(frame, 13);
        data.CopyTo(frame, 17);
        lock (_stream)
            _stream.Write(frame);
    }

    byte[] ReadExactly(int count)
    {
        var buf = new byte[count];
        _stream.ReadExactly(buf);
        return buf;
    }
}
