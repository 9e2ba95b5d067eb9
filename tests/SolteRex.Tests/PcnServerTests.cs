using System.Collections.Concurrent;
using System.Diagnostics;
using System.Text;
using System.Xml;
using Xunit;

namespace SolteRex.Tests;

/// <summary>Starts the monitoring-station stand-in (stubs/PcnServer, built before the tests) on a free port.</summary>
public sealed class PcnServerFixture : IDisposable
{
    public readonly int Port;
    readonly Process _server;

    public PcnServerFixture() : this("") { }

    /// <summary>args: more arguments of the server, e.g. --data FILE</summary>
    internal PcnServerFixture(string args)
    {
        Port = StandIn.FreePort();
        _server = StandIn.Start("PcnServer", $"--port {Port} {args}", out _); // "listening on ..."
    }

    public void Dispose()
    {
        _server.Kill();
        _server.Dispose();
    }
}

public class PcnServerTests : IClassFixture<PcnServerFixture>, IDisposable
{
    readonly ProtoMscLib _lib = new();

    public PcnServerTests(PcnServerFixture server) => Assert.True(_lib.Open("127.0.0.1", server.Port), _lib.LastError.Message);

    public void Dispose() => _lib.Close();

    int Login(string name, string password)
    {
        int client = _lib.CreateClient();
        Assert.True(_lib.MscConnect(client, name, password), _lib.LastError.Message);
        return client;
    }

    byte[] IoCtrl(int client, int code, params int[] args)
    {
        byte[] answer = null;
        Assert.True(_lib.MscIoCtrl(client, code, args.SelectMany(BitConverter.GetBytes).ToArray(), ref answer), _lib.LastError.Message);
        return answer;
    }

    static XmlElement Xml(byte[] data)
    {
        var doc = new XmlDocument();
        doc.LoadXml(Encoding.UTF8.GetString(data).TrimEnd('\0'));
        return doc.DocumentElement;
    }

    static string Var(XmlNode item, string name) => item.SelectSingleNode($"var[@name='{name}']").InnerText;

    [Fact]
    public void LoginReadsTheUserAndListsHisObjects()
    {
        int client = Login("operator", "1111");
        var user = Xml(IoCtrl(client, 21)).ChildNodes.Cast<XmlNode>().Single(); // not an admin: himself only
        Assert.Equal("Rights=01003\r\n", Var(user, "Settings"));
        var ids = IoCtrl(client, 0).Chunk(4).Select(b => BitConverter.ToInt32(b)).ToArray();
        Assert.Equal(new[] { 101, 102 }, ids); // group 1 only
        var obj = Xml(IoCtrl(client, 2, 102)).FirstChild;
        Assert.Equal("Склад", Var(obj, "Name"));
        Assert.Contains("SubPath=Склады\r\n", Var(obj, "Settings"));
    }

    [Fact]
    public void WrongPasswordIsRefusedWithTheServersMessage()
    {
        int client = _lib.CreateClient();
        Assert.False(_lib.MscConnect(client, "operator", "0000"));
        Assert.Equal("Неверное имя пользователя или пароль", _lib.LastError.Message);
    }

    [Fact]
    public void DisarmAndArmChangeTheStateAndQueueEvents()
    {
        int client = Login("operator", "1111");
        var pushed = new BlockingCollection<int>();
        _lib.EventService += (id, code, info) => { if (id == client) pushed.Add(code); };

        IoCtrl(client, 402, 101, 12, 0);
        var ev = Xml(Encoding.UTF8.GetBytes(_lib.MscReadEvent(client))).FirstChild;
        Assert.Equal(("14", "0"), (Var(ev, "SubType"), Var(ev, "ObjectState")));
        Assert.Equal("QueueEmpty", _lib.MscReadEvent(client));
        Assert.Equal("0", Var(Xml(IoCtrl(client, 2, 101)).FirstChild, "State"));

        IoCtrl(client, 402, 101, 13, 0);
        ev = Xml(Encoding.UTF8.GetBytes(_lib.MscReadEvent(client))).FirstChild;
        Assert.Equal(("13", "65536"), (Var(ev, "SubType"), Var(ev, "ObjectState")));
        Assert.True(pushed.TryTake(out var service, 5000));
        Assert.Equal(2, service); // object changed
    }

    [Fact]
    public void EventQueryAppliesTheWhereTail()
    {
        int client = Login("operator", "1111");
        const string day = "BETWEEN '2024-05-06 00:00:00' AND '2024-05-06 23:59:59'";
        var where = "object_id=101 AND (event_type=3 AND ((event_subtype=13 OR event_subtype=14))) " +
                    $"AND ((event_create_time {day}) OR ((event_create_time < '2001.01.01 00:00:00') AND (event_time {day}))) ORDER BY event_id";
        byte[] answer = null;
        Assert.True(_lib.MscIoCtrl(client, 17, Encoding.ASCII.GetBytes(where + "\0"), ref answer), _lib.LastError.Message);
        var events = Xml(answer).ChildNodes.Cast<XmlNode>().ToArray();
        Assert.Equal(new[] { "2", "5" }, events.Select(e => Var(e, "ID")));
        Assert.Equal("0000140605E807", Var(events[1], "DateTime")); // 2024-05-06 20:00:00
    }
}
