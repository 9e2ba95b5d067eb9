/*
 * Drives the running web personal account over HTTP as a browser and an API client would, and
 * checks the pages and JSON it returns against the PCN server's data. Each test makes its own
 * client with its own cookie jar, so a login holds for that client only. Send turns a refused
 * connection into a hint on how to start the site. Get adds form posts and HTML-decodes the body,
 * so assertions compare plain text. Api parses a JSON body. Login must fetch the form before
 * posting, because the post carries the anti-forgery token taken from it.
 */
using System.Buffers.Binary;
using System.Net;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace SolteRex.Tests;

/// <summary>
/// The web personal account over HTTP, as a browser and a web api client use it: the site that
/// WebPAv2/start.sh runs on 127.0.0.1 (SitePort of its Web.config) over the PCN server stand-in's data.
/// </summary>
public class WebTests
{
    /// <summary>
    /// Built once, when the class is first used; if Web.config has no SitePort entry, First throws
    /// there and every test in the class fails.
    /// </summary>
    static readonly Uri Site = new("http://127.0.0.1:" + Setting("SitePort") + "/");

    /// <summary>
    /// Reads Web.config on each call and takes the first add element whose key attribute matches;
    /// the value attribute must be present.
    /// </summary>
    static string Setting(string key) =>
        XDocument.Load(Path.Combine(StandIn.Root, "WebPAv2", "Web.config")).Descendants("add")
            .First(a => (string)a.Attribute("key") == key).Attribute("value").Value;

    /// <summary>
    /// A new CookieContainer per client keeps sessions apart, so two users logged in within one
    /// test do not share cookies.
    /// </summary>
    static HttpClient NewClient() =>
        new(new HttpClientHandler { CookieContainer = new CookieContainer() }) { BaseAddress = Site, Timeout = TimeSpan.FromSeconds(60) };

    /// <summary>
    /// Only connection failures are caught; an error status is returned like any other answer, so
    /// callers check the status or the content.
    /// </summary>
    static async Task<HttpResponseMessage> Send(HttpClient client, HttpMethod method, string path, HttpContent content = null)
    {
        try
        {
            return await client.SendAsync(new HttpRequestMessage(method, path) { Content = content });
        }
        catch (HttpRequestException e)
        {
            throw new InvalidOperationException("The site does not answer at " + Site + ": start it with WebPAv2/start.sh", e);
        }
    }

    /// <summary>
    /// With no form fields the request has no body; with fields they go as url-encoded form
    /// content, and the method defaults to GET.
    /// </summary>
    static async Task<string> Get(HttpClient client, string path, HttpMethod method = null, params (string, string)[] form)
    {
        var answer = await Send(client, method ?? HttpMethod.Get, path,
            form.Length == 0 ? null : new FormUrlEncodedContent(form.Select(f => new KeyValuePair<string, string>(f.Item1, f.Item2))));
        // Decoding entities lets tests look for characters as typed; the ampersand in the saved
        // post title is matched this way.
        return WebUtility.HtmlDecode(await answer.Content.ReadAsStringAsync());
    }

    /// <summary>
    /// The status is not checked; a body that is not JSON makes Parse throw.
    /// </summary>
    static async Task<JsonElement> Api(HttpClient client, HttpMethod method, string path) =>
        JsonDocument.Parse(await (await Send(client, method, path)).Content.ReadAsStringAsync()).RootElement;

    /// <summary>Fills the login form, with its anti-forgery token; returns the client and the page it ends on.</summary>
    static async Task<(HttpClient client, string page)> Login(string name, string password)
    {
        var client = NewClient();
        var form = await Get(client, "Account/Login");
        // The pattern expects the hidden field's attributes in the order name, type, value.
        var token = Regex.Match(form, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
        // HttpClient follows the redirect after a successful login, so the page returned is the
        // one the user lands on.
        return (client, await Get(client, "Account/Login", HttpMethod.Post,
            ("__RequestVerificationToken", token), ("Name", name), ("Password", password)));
    }

    [Fact]
    public async Task WrongPasswordShowsTheServersRefusal()
    {
        var (_, page) = await Login("operator", "wrong");
        Assert.Contains("Подключение и авторизация не выполнены. Сообщение: Неверное имя пользователя или пароль", page);
    }

    [Fact]
    public async Task ObjectTreeAndItsFilter()
    {
        var (client, page) = await Login("operator", "1111");
        Assert.Contains("Выход (operator)", page);
        // An empty mask returns the whole tree the user may see, which leaves out objects of
        // groups the user does not belong to.
        var tree = await Get(client, "Home/Update?mask=");
        Assert.Contains("[15] - Магазин «Продукты»", tree);
        Assert.Contains("[16] - Склад", tree);
        Assert.DoesNotContain("Дача", tree); // another group's object
        // The filter keeps the warehouse although its label lacks the word, so it matches fields
        // other than the shown name.
        var filtered = await Get(client, "Home/Update?mask=" + Uri.EscapeDataString("заводская"));
        Assert.Contains("[16] - Склад", filtered);
        Assert.DoesNotContain("Магазин", filtered);
        var group = await Get(client, "Home/ShowObjects?id=0&idGroup=");
        Assert.Contains("Склады", group); // object 102's subfolder
        Assert.Contains("[15] - Магазин «Продукты»", group);
    }

    [Fact]
    public async Task ObjectCardShowsEventsContactsAndSensors()
    {
        var (client, _) = await Login("operator", "1111");
        var card = await Get(client, "Home/ShowModal?id=101");
        Assert.Contains("<td>06.05.2024 09:10:00</td><td>Тревога; Торговый зал</td>", card);
        Assert.Contains("Иванов Иван Иванович", card);
        Assert.Contains("<td>Входная дверь</td><td>На охране, норма</td>", card);
    }

    [Fact]
    public async Task SavedContactReachesTheServer()
    {
        var (client, _) = await Login("operator", "1111");
        await Get(client, "Home/ShowModal?id=102");
        // A random number from 100 to 999 keeps a phone saved by an earlier run from making the
        // check pass.
        var phone = "+7 900 " + Random.Shared.Next(100, 1000) + "-00-00";
        Assert.Equal("Данные сохранены.", await Get(client, "Home/SaveDataClient", HttpMethod.Post,
            ("ObjectID", "102"), ("ID", "12"), ("Name", "Петров Пётр"), ("Post", "Кладовщик & сторож"), ("Phone1", phone)));
        // The second user has a separate cookie jar, so the card is read through that user's own
        // session.
        var (admin, _) = await Login("admin", "admin"); // another user, whose card comes from the server
        await Get(admin, "Home/ShowModal?id=102");
        var card = await Get(admin, "Home/GetClientInfo?idObject=102&idClient=12");
        Assert.Contains("name=\"Phone1\" value=\"" + phone + "\"", card);
        Assert.Contains("name=\"Post\" value=\"Кладовщик & сторож\"", card);
    }

    [Fact]
    public async Task ArmAndDisarmChangeStateAndEvents()
    {
        var (client, _) = await Login("operator", "1111");
        await Get(client, "Home/ShowModal?id=102");
        // Disarms, then arms, so object 102 ends armed; each step expects the state label and the
        // newest event naming the user.
        foreach (var (arm, state, ev) in new[] { (false, "Снят с охраны", "Режим: СНЯТ С ОХРАНЫ; operator"), (true, "На охране", "Режим: НА ОХРАНЕ; operator") })
        {
            Assert.EndsWith("Команда отправлена на сервер.", await Get(client, "Home/ToArm?id=102&arm=" + arm));
            var shown = "<b id=\"object-state\">" + state + "</b>";
            // Polls every 100 ms for up to 10 s; on timeout the loop just ends and the Contains
            // check below fails.
            for (var deadline = DateTime.Now.AddSeconds(10); DateTime.Now < deadline && !(await Get(client, "Home/ShowModal?id=102")).Contains(shown);)
                await Task.Delay(100); // the server's object-change push shows the state; the page then reads events on its timer
            // Asks for new events as the page's timer does, so the event list includes the
            // command's event.
            await Get(client, "Home/ReadEvent");
            var card = await Get(client, "Home/ShowModal?id=102");
            Assert.Contains(shown, card);
            // Takes the first row of the first table body, which the test treats as the newest
            // event: group 1 is the time, group 2 the description.
            var latest = Regex.Match(card, @"<tbody>\s*<tr><td>([^<]*)</td><td>([^<]*)</td>");
            Assert.Equal(ev, latest.Groups[2].Value);
            Assert.StartsWith(DateTime.Now.ToString("dd.MM.yyyy"), latest.Groups[1].Value);
        }
    }

    [Fact]
    public async Task ObserverMayNotArm()
    {
        var (client, _) = await Login("viewer", "2222");
        // The viewer's card has no arm control, and calling the command directly still gets the
        // server's refusal.
        Assert.DoesNotContain("to-arm", await Get(client, "Home/ShowModal?id=103"));
        Assert.EndsWith("Ошибка при выполнении команды. Недостаточно прав для управления объектом", await Get(client, "Home/ToArm?id=103&arm=true"));
    }

    [Fact]
    public async Task EachReportType()
    {
        var (client, _) = await Login("operator", "1111");
        Assert.Contains("Проверка КТС", await Get(client, "Home/Reports"));
        // Both objects are passed by repeating ids; the space in each date-time is sent as %20.
        const string query = "&ids=101&ids=102&period=2&start=2024-05-01%2000:00:00&end=2024-05-07%2023:59:59";
        var guard = await Get(client, "Home/ShowReport?type=1&subType=1" + query);
        Assert.Contains("Состояние охраны объектов", guard);
        Assert.Contains("<td>05.05.2024 19:00:00</td><td>Режим: НА ОХРАНЕ</td><td>admin</td>", guard);
        var alarms = await Get(client, "Home/ShowReport?type=2&subType=2" + query);
        Assert.Contains("Тревоги с объектов. Тревога.", alarms);
        Assert.Contains("<td>06.05.2024 09:10:00</td><td>Тревога</td><td></td><td>Торговый зал</td>", alarms);
        var kts = await Get(client, "Home/ShowReport?type=3&subType=1" + query);
        Assert.Contains("<td>02.05.2024 00:00:00</td><td>Проверка не выполнялась</td>", kts);
        // Type 4 is outside the report types the site accepts.
        Assert.Contains("Тип отчета некорректен.", await Get(client, "Home/ShowReport?type=4&subType=1" + query));
    }

    [Fact]
    public async Task BrandingSettingsAndLogo()
    {
        var (client, page) = await Login("admin", "admin");
        Assert.Contains("id=\"settings-link\"", page); // administrators only
        // The current logo is kept so the finally block can put it back.
        var original = await client.GetByteArrayAsync("Images/logo.png");
        async Task<HttpStatusCode> Upload(byte[] png)
        {
            // The file goes in a multipart field named logo.
            var form = new MultipartFormDataContent { { new ByteArrayContent(png), "logo", "logo.png" } };
            return (await Send(client, HttpMethod.Post, "Home/Upload", form)).StatusCode;
        }
        Task<HttpResponseMessage> Save(string company, string phone) => Send(client, HttpMethod.Post, "Home/SaveSettings", new FormUrlEncodedContent(
            new Dictionary<string, string> { ["NameCompany"] = company, ["Phone"] = phone, ["Support"] = "", ["Feedback"] = "" }));
        try
        {
            Assert.Equal(HttpStatusCode.Accepted, await Upload(Convert.FromBase64String(
                "iVBORw0KGgoAAAANSUhEUgAAAAMAAAACCAIAAAASFvFNAAAAEElEQVR42mP4z8AAQQxwFgBB0gX7b/EWxwAAAABJRU5ErkJggg=="))); // 3 x 2
            Assert.Equal(HttpStatusCode.Accepted, (await Save("ООО 'Охрана'", "+7 900 555-55-55")).StatusCode);
            page = await Get(client, "Home/Objects");
            Assert.Contains("ООО \"Охрана\"", page);
            Assert.Contains("Телефон: +7 900 555-55-55", page);
            var logo = await client.GetByteArrayAsync("Images/logo.png");
            // In a PNG, width and height are big-endian 32-bit values at bytes 16 and 20 (after
            // the 8-byte signature and the IHDR chunk's length and type), so this checks that the
            // uploaded image became the served logo.
            Assert.Equal((3, 2), (BinaryPrimitives.ReadInt32BigEndian(logo.AsSpan(16)), BinaryPrimitives.ReadInt32BigEndian(logo.AsSpan(20))));
        }
        finally
        {
            await Upload(original);
            // Writes empty company and phone values back.
            await Save("", "");
        }
    }

    [Fact]
    public async Task WebApi()
    {
        // The API keeps no cookie session; later calls identify the session by the guid that login
        // returns.
        var client = NewClient();
        // the name and password go in the body, never in the address
        async Task<JsonElement> ApiLogin(string password) =>
            JsonDocument.Parse(await Get(client, "api/pa/Login", HttpMethod.Post, ("name", "operator"), ("password", password))).RootElement;
        // A refused login gives IsDone false and an Error ending with the server's message.
        var refused = await ApiLogin("wrong");
        Assert.False(refused.GetProperty("IsDone").GetBoolean());
        Assert.EndsWith("Неверное имя пользователя или пароль", refused.GetProperty("Error").GetString());
        var guid = (await ApiLogin("1111")).GetProperty("Data").GetString();
        Assert.Equal("Город", (await Api(client, HttpMethod.Get, "api/pa/Groups?guid=" + guid)).GetProperty("Data").GetProperty("1").GetProperty("Name").GetString());
        var objects = (await Api(client, HttpMethod.Get, "api/pa/Objects?guid=" + guid)).GetProperty("Data");
        // The object ids are sorted before comparing, so the order of the JSON properties does not
        // matter.
        Assert.Equal(new[] { "101", "102" }, objects.EnumerateObject().Select(p => p.Name).Order());
        async Task<JsonElement> Events(string request) =>
            (await Api(client, HttpMethod.Get, $"api/pa/Event?guid={guid}&request=" + Uri.EscapeDataString(request))).GetProperty("Data");
        // The request is a filter expression, URL-escaped into the query; events are expected in
        // event id order.
        var events = await Events("object_id=101 AND (event_time BETWEEN '2024-05-06 00:00:00' AND '2024-05-06 23:59:59') ORDER BY event_id");
        Assert.Equal(new[] { 2, 3, 4, 5 }, events.EnumerateArray().Select(e => e.GetProperty("ID").GetInt32()));
        Assert.Equal("Режим: СНЯТ С ОХРАНЫ; operator", events[0].GetProperty("Descr").GetString());
        // A day with no events yields an empty array, not an error.
        Assert.Empty((await Events("object_id=101 AND (event_time BETWEEN '2000-01-01 00:00:00' AND '2000-01-01 23:59:59')")).EnumerateArray());
        Assert.True((await Api(client, HttpMethod.Post, $"api/pa/ToArm?guid={guid}&idObject=102&arm=true")).GetProperty("IsDone").GetBoolean());
        Assert.True((await Api(client, HttpMethod.Get, "api/pa/ReadEvent?guid=" + guid)).GetProperty("IsDone").GetBoolean());
        // An unknown guid is refused with the authorization message.
        Assert.Equal("Необходима авторизация.", (await Api(client, HttpMethod.Get, "api/pa/Groups?guid=unknown")).GetProperty("Error").GetString());
    }

    [Fact]
    public async Task HubPushesObjectChanges()
    {
        var (client, _) = await Login("admin", "admin");
        // Query of the SignalR long-polling protocol: protocol version 2.1 and the hub name as
        // URL-encoded JSON.
        const string hub = "clientProtocol=2.1&connectionData=%5B%7B%22name%22%3A%22objecthub%22%7D%5D";
        // Negotiate gives the connection token; connect gives the message cursor C; start
        // completes the handshake before polling.
        var token = (await Api(client, HttpMethod.Get, "signalr/negotiate?" + hub)).GetProperty("ConnectionToken").GetString();
        var query = hub + "&transport=longPolling&connectionToken=" + Uri.EscapeDataString(token);
        var cursor = (await Api(client, HttpMethod.Get, "signalr/connect?" + query)).GetProperty("C").GetString();
        await Get(client, "signalr/start?" + query);
        // The poll is started but not awaited, so it is waiting when the two commands change
        // object 103 and can receive the push.
        var poll = Get(client, "signalr/poll?" + query + "&messageId=" + Uri.EscapeDataString(cursor));
        await Get(client, "Home/ToArm?id=103&arm=true");
        await Get(client, "Home/ToArm?id=103&arm=false");
        // WaitAsync throws TimeoutException if no push arrives within 30 s.
        Assert.Contains("{\"H\":\"ObjectHub\",\"M\":\"addMessage\",\"A\":[\"2\"]}", await poll.WaitAsync(TimeSpan.FromSeconds(30)));
    }

    [Fact]
    public async Task PaymentPageShowsTheOrder()
    {
        // The payment page is read without logging in.
        var page = await Get(NewClient(), "Payment/Index");
        Assert.Contains("<dd id=\"order-id\">777</dd>", page);
        Assert.Contains("<dd id=\"order-sum\">7777</dd>", page);
    }

    [Fact]
    public async Task LogoutSignsOut()
    {
        var (client, _) = await Login("operator", "1111");
        Assert.Contains("Пользователь: operator", await Get(client, "Manage/Test"));
        var page = await Send(client, HttpMethod.Get, "Account/Logout");
        // RequestMessage is the last request after redirects, so this shows logout ended on the
        // login page.
        Assert.Equal("/Account/Login", page.RequestMessage.RequestUri.AbsolutePath);
        var objects = await Send(client, HttpMethod.Get, "Home/Objects");
        // After logout the objects page redirects to login with the page to return to.
        Assert.Equal("?ReturnUrl=%2FHome%2FObjects", objects.RequestMessage.RequestUri.Query);
    }
}
