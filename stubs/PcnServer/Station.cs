// Stand-in for the monitoring-station (PCN) server: its data (data.json: users, groups, objects with
// sensors and contacts, events, devices), its client sessions and the IoCtrl codes, answered in the XML the web
// account parses (<list><item><var name="...">value</var>...</item></list>, UTF-8, ending in \0;
// CRLF in texts as &#13;&#10;, dates as 7-byte hex: sec, min, hour, day, month, year LE16).
// Events also live in an in-memory SQLite table, so the WHERE tail of code 17 runs as given.
using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Xml;
using Microsoft.Data.Sqlite;

namespace PcnServer;

class User { public int Id, Role; public string Name = "", Password = "", Descr = "", Settings = ""; public int[] Groups = []; }
class Group { public int Id, Number, Type; public string Name = "", Descr = "", Settings = ""; }
class Sensor { public int Id, Number, Type, State; public string Name = ""; }
class Contact { public int Id, Number, Type; public string Name = "", Settings = ""; }
class PcnObject
{
    public int Id, Group, Number, Partition, Type;
    public long State;
    public DateTime? Capture;
    public string Name = "", Descr = "", Settings = "";
    public Sensor[] Sensors = [];
    public Contact[] Contacts = [];
}
class PcnEvent
{
    public int Id, Type, SubType, Object, Sensor = 65535;
    public long State, StateChange;
    public DateTime Time;
    public DateTime? CreateTime;
    public string Info = "", Data = "";
}
class DataSet { public User[] Users = []; public Group[] Groups = []; public PcnObject[] Objects = []; public List<PcnEvent> Events = []; public Device[] Devices = []; }

/// <summary>A client of the server: the user logged in on it and its queue of events to read.</summary>
class Session(int client, Connection connection)
{
    public readonly int Client = client;
    public readonly Connection Connection = connection;
    public User User;
    public readonly Queue<string> Events = new();
    public readonly Dictionary<uint, System.Net.Sockets.TcpClient> Relays = new(); // by device serial
}

record Answer(int Code, byte[] Data)
{
    public static Answer Ok(byte[] data) => new(0, data);
    public static Answer Error(int code, string message) => new(code, Encoding.UTF8.GetBytes(message));
}

class Station
{
    public const int ErrLogin = 1, ErrClient = 2, ErrRights = 3, ErrNotFound = 4, ErrRequest = 5, ErrOffline = 6;
    const int ServiceObjectChanged = 2, CmdDisarm = 12, CmdArm = 13;

    readonly DataSet _data;
    readonly SqliteConnection _db = new("Data Source=:memory:");
    readonly List<Session> _sessions = [];
    int _lastClient;

    Station(DataSet data)
    {
        _data = data;
        _db.Open();
        Exec("CREATE TABLE events (event_id INTEGER PRIMARY KEY, event_time TEXT, event_create_time TEXT, " +
             "event_type INTEGER, event_subtype INTEGER, object_id INTEGER, object_group_id INTEGER, sensor_number INTEGER)");
        Exec("CREATE TABLE user_groups (user_id INTEGER, group_id INTEGER)");
        foreach (var u in data.Users)
            foreach (var g in VisibleGroups(u))
                Exec("INSERT INTO user_groups VALUES ($u, $g)", ("$u", u.Id), ("$g", g.Id));
        foreach (var e in data.Events)
            Store(e);
    }

    public static Station Load(string path) =>
        new(JsonSerializer.Deserialize<DataSet>(File.ReadAllText(path),
            new JsonSerializerOptions { PropertyNameCaseInsensitive = true, IncludeFields = true }));

    public Session CreateClient(Connection connection)
    {
        lock (this)
        {
            var session = new Session(++_lastClient, connection);
            _sessions.Add(session);
            return session;
        }
    }

    public void Drop(Session session)
    {
        lock (this) _sessions.Remove(session);
        Relay.Close(session);
    }

    public Answer Connect(Session session, string name, string password)
    {
        lock (this)
        {
            var user = _data.Users.FirstOrDefault(u => u.Name == name);
            if (user == null || user.Password != password)
                return Answer.Error(ErrLogin, "Неверное имя пользователя или пароль");
            session.User = user;
            session.Events.Clear();
            return Answer.Ok([]);
        }
    }

    public Answer Disconnect(Session session)
    {
        lock (this)
        {
            session.User = null;
            session.Events.Clear();
            Relay.Close(session);
            return Answer.Ok([]);
        }
    }

    public Answer ReadEvent(Session session)
    {
        lock (this)
            return Answer.Ok(session.Events.TryDequeue(out var xml) ? Encoding.UTF8.GetBytes(xml) : []);
    }

    public Answer IoCtrl(Session session, int code, byte[] data, byte[] extra)
    {
        // devices: outside the lock, a panel's answer keeps only this session waiting
        if (code == Relay.CodeList)
            return Relay.List(_data.Devices);
        if (code == Relay.CodeCommand)
            return Relay.Command(session, _data.Devices, data, extra);
        lock (this)
        {
            var user = session.User;
            PcnObject obj = null;
            if ((code is 2 or 8 or 9 or 203 or 402) && (obj = FindObject(user, data)) == null)
                return Answer.Error(ErrNotFound, "Объект не найден");
            switch (code)
            {
                case 0: // ID объектов
                    return Answer.Ok(VisibleObjects(user).SelectMany(o => BitConverter.GetBytes(o.Id)).ToArray());
                case 14: // ID групп
                    return Answer.Ok(VisibleGroups(user).SelectMany(g => BitConverter.GetBytes(g.Id)).ToArray());
                case 2: // объект
                    return Answer.Ok(List("objectlist", ObjectXml(obj)));
                case 15: // группа
                    var group = data.Length >= 4 ? VisibleGroups(user).FirstOrDefault(g => g.Id == BitConverter.ToInt32(data, 0)) : null;
                    return group == null ? Answer.Error(ErrNotFound, "Группа не найдена")
                        : Answer.Ok(List("grouplist", Rec("group", ("StructVer", 1), ("ID", group.Id), ("Type", group.Type),
                            ("Name", group.Name), ("Descr", group.Descr), ("Settings", group.Settings), ("Number", group.Number))));
                case 8: // шлейфы (датчики) объекта
                    return Answer.Ok(List("sensorlist", obj.Sensors.Select(s => Rec("sensor", ("StructVer", 1), ("ID", s.Id),
                        ("Number", s.Number), ("ObjectID", obj.Id), ("Type", s.Type), ("Name", s.Name), ("State", s.State))).ToArray()));
                case 9: // контактные лица объекта
                    return Answer.Ok(List("clientlist", obj.Contacts.Select(c => ContactXml(obj, c)).ToArray()));
                case 17: // события по условию WHERE
                    return QueryEvents(user, Text(data));
                case 21: // пользователи: администратору все, иначе он сам
                    return Answer.Ok(List("userlist", _data.Users.Where(u => IsAdmin(user) || u == user).Select(u => Rec("user",
                        ("StructVer", 1), ("ID", u.Id), ("Role", u.Role), ("Name", u.Name), ("Descr", u.Descr), ("Settings", u.Settings))).ToArray()));
                case 203: // запись контактного лица
                    return SetContacts(obj, Text(extra));
                case 402: // команда объекту
                    return Command(user, obj, data.Length >= 8 ? BitConverter.ToInt32(data, 4) : -1);
            }
            return Answer.Error(ErrRequest, "Неизвестный код запроса " + code);
        }
    }

    Answer QueryEvents(User user, string where)
    {
        var ids = new List<long>();
        try
        {
            using var cmd = _db.CreateCommand();
            cmd.CommandText = "SELECT event_id FROM (SELECT * FROM events WHERE object_group_id IN " +
                              "(SELECT group_id FROM user_groups WHERE user_id = $user)) WHERE " + where;
            cmd.Parameters.AddWithValue("$user", user.Id);
            using var reader = cmd.ExecuteReader();
            while (reader.Read())
                ids.Add(reader.GetInt64(0));
        }
        catch (SqliteException ex)
        {
            return Answer.Error(ErrRequest, "Ошибка запроса событий: " + ex.Message);
        }
        return Answer.Ok(List("eventlist", ids.Select(id => EventXml(_data.Events.First(e => e.Id == id))).ToArray()));
    }

    Answer SetContacts(PcnObject obj, string xml)
    {
        var doc = new XmlDocument();
        try { doc.LoadXml(xml); }
        catch (XmlException ex) { return Answer.Error(ErrRequest, "Неверный XML контактного лица: " + ex.Message); }
        foreach (XmlNode node in doc.DocumentElement.ChildNodes)
        {
            var vars = node.ChildNodes.Cast<XmlNode>().ToDictionary(v => v.Attributes["name"].Value, v => v.InnerText);
            var contact = obj.Contacts.FirstOrDefault(c => vars.TryGetValue("ID", out var id) && id == c.Id.ToString());
            if (contact == null)
                return Answer.Error(ErrNotFound, "Контактное лицо не найдено");
            contact.Name = vars.GetValueOrDefault("Name", contact.Name);
            contact.Settings = vars.GetValueOrDefault("Settings", contact.Settings);
        }
        return Answer.Ok([]);
    }

    /// <summary>Arms/disarms the object: its state bit 16 changes, and every client that sees the
    /// object gets the event in its queue and the changed object as service event 2.</summary>
    Answer Command(User user, PcnObject obj, int command)
    {
        if (user.Role == 0)
            return Answer.Error(ErrRights, "Недостаточно прав для управления объектом");
        if (command != CmdArm && command != CmdDisarm)
            return Answer.Error(ErrRequest, "Неизвестная команда " + command);
        bool arm = command == CmdArm;
        obj.State = arm ? obj.State | 0x10000 : obj.State & ~0x10000L;
        var now = DateTime.Now;
        obj.Capture = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second);
        var ev = new PcnEvent
        {
            Id = _data.Events.Select(e => e.Id).DefaultIfEmpty().Max() + 1, Time = obj.Capture.Value, Type = 3, SubType = arm ? 13 : 14,
            Object = obj.Id, State = obj.State, StateChange = 0x10000,
            Data = Convert.ToHexString(Encoding.UTF8.GetBytes(user.Name))
        };
        _data.Events.Add(ev);
        Store(ev);
        var eventXml = "<eventlist>" + EventXml(ev) + "</eventlist>";
        var objectXml = List("objectlist", ObjectXml(obj));
        foreach (var s in _sessions.Where(s => s.User != null && VisibleObjects(s.User).Contains(obj)))
        {
            s.Events.Enqueue(eventXml);
            s.Connection.Service(s.Client, ServiceObjectChanged, objectXml);
        }
        return Answer.Ok([]);
    }

    static bool IsAdmin(User u) => u.Role is 1 or 3;
    IEnumerable<Group> VisibleGroups(User u) => _data.Groups.Where(g => IsAdmin(u) || u.Groups.Contains(g.Id));
    IEnumerable<PcnObject> VisibleObjects(User u) => _data.Objects.Where(o => IsAdmin(u) || u.Groups.Contains(o.Group));
    PcnObject FindObject(User u, byte[] data) =>
        data.Length >= 4 ? VisibleObjects(u).FirstOrDefault(o => o.Id == BitConverter.ToInt32(data, 0)) : null;

    void Store(PcnEvent e) =>
        Exec("INSERT INTO events VALUES ($id, $time, $create, $type, $subtype, $object, $group, $sensor)",
            ("$id", e.Id), ("$time", SqlTime(e.Time)), ("$create", SqlTime(e.CreateTime ?? e.Time)), ("$type", e.Type),
            ("$subtype", e.SubType), ("$object", e.Object), ("$group", _data.Objects.First(o => o.Id == e.Object).Group),
            ("$sensor", e.Sensor));

    void Exec(string sql, params (string name, object value)[] args)
    {
        using var cmd = _db.CreateCommand();
        cmd.CommandText = sql;
        foreach (var (name, value) in args)
            cmd.Parameters.AddWithValue(name, value);
        cmd.ExecuteNonQuery();
    }

    string ObjectXml(PcnObject o) => Rec("object", new (string, object)[] {
        ("StructVer", 1), ("ID", o.Id), ("Group", o.Group), ("Number", o.Number), ("Partition", o.Partition), ("Type", o.Type),
        ("Name", o.Name), ("Descr", o.Descr), ("Settings", o.Settings), ("State", o.State) }
        .Concat(o.Capture == null ? [] : [("CaptureDateTime", HexDate(o.Capture.Value))]).ToArray());

    static string ContactXml(PcnObject o, Contact c) => Rec("client", ("StructVer", 1), ("ID", c.Id), ("Number", c.Number),
        ("ObjectID", o.Id), ("Type", c.Type), ("Name", c.Name), ("Settings", c.Settings));

    string EventXml(PcnEvent e)
    {
        var o = _data.Objects.First(x => x.Id == e.Object);
        return Rec("event", ("StructVer", 1), ("ID", e.Id), ("DateTime", HexDate(e.Time)), ("CreateDateTime", HexDate(e.CreateTime ?? e.Time)),
            ("Type", e.Type), ("SubType", e.SubType), ("ObjectID", o.Id), ("ObjectGroupID", o.Group), ("ObjectNumber", o.Number),
            ("Partition", o.Partition), ("ObjectState", e.State), ("ObjectStateChange", e.StateChange), ("SensorNumber", e.Sensor),
            ("Info", e.Info), ("DataSize", e.Data.Length / 2), ("Data", e.Data));
    }

    static string Rec(string tag, params (string name, object value)[] vars) =>
        "<" + tag + ">" + string.Concat(vars.Select(v => "<var name=\"" + v.name + "\">" +
            Esc(Convert.ToString(v.value, CultureInfo.InvariantCulture)) + "</var>")) + "</" + tag + ">";

    static string Esc(string s) =>
        s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\r\n", "&#13;&#10;");

    static byte[] List(string root, params string[] items) =>
        Encoding.UTF8.GetBytes("<" + root + ">" + string.Concat(items) + "</" + root + ">\0");

    static string HexDate(DateTime t) => Convert.ToHexString(
        [(byte)t.Second, (byte)t.Minute, (byte)t.Hour, (byte)t.Day, (byte)t.Month, (byte)t.Year, (byte)(t.Year >> 8)]);

    static string SqlTime(DateTime t) => t.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

    static string Text(byte[] data)
    {
        int n = Array.IndexOf(data, (byte)0);
        return Encoding.UTF8.GetString(data, 0, n < 0 ? data.Length : n);
    }
}
