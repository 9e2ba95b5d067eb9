// Stand-in for the Drasaren (ASCSMOS) cloud service in front of the panel: the HTTP/JSON endpoints that
// MirevelComApiClient (SolteRex/src/ProtoDrasaren.cs) calls - session (users/info), access to devices,
// configuration subpackets - answered by the same Panel as the framed link. Plain HTTP on 127.0.0.1.
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using SolteRex;

namespace PanelStandIn;

class DrasarenApi
{
    const int CLIENT_NOT_FOUND = 0x105; // CommandResultType.ClientNotFound: "нет связи"

    readonly Panel _panel;
    readonly HttpListener _listener = new HttpListener();

    public DrasarenApi(Panel panel, int port)
    {
        _panel = panel;
        _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        _listener.Start();
    }

    public void Run()
    {
        while (true)
        {
            var context = _listener.GetContext();
            try
            {
                Answer(context);
            }
            catch (Exception ex)
            {
                context.Response.StatusCode = 500;
                Console.Error.WriteLine(ex);
            }
            context.Response.Close();
        }
    }

    void Answer(HttpListenerContext context)
    {
        string path = context.Request.Url.AbsolutePath;
        if (path == "/user-management/api/v1/users/info")
        {
            context.Response.Cookies.Add(new Cookie("session", Guid.NewGuid().ToString("N")));
            Write(context, new JsonObject { ["name"] = "configurator" });
            return;
        }
        var request = JsonNode.Parse(new StreamReader(context.Request.InputStream).ReadToEnd());
        if (path == "/mirevel-authorization/api/v1/devices")
        {
            // access is granted to this panel only
            var devices = request["devices"].AsArray().Select(d => (string)d).Where(d => d == _panel.Serial.ToString());
            Write(context, new JsonObject { ["devices"] = new JsonArray(devices.Select(d => JsonValue.Create(d)).ToArray()) });
        }
        else if (path == "/mirevel-integration/api/v1/configuration")
        {
            if ((string)request["deviceID"] != _panel.Serial.ToString())
            {
                Write(context, new JsonObject { ["resultCode"] = CLIENT_NOT_FOUND, ["resultMessage"] = "device not connected" });
                return;
            }
            byte subpacket = (byte)request["requestSubpacket"];
            var answer = _panel.Execute(new Session { IsAuthorized = true }, Conv.AsciiToBuffer((string)request["requestData"]));
            var sub = new JsonObject { ["CmdIndex"] = subpacket, ["CmdData"] = Conv.BufferToAscii(answer) };
            Write(context, new JsonObject { ["resultCode"] = 0, ["resultMessage"] = "", ["resultData"] = sub.ToJsonString() });
        }
        else
            context.Response.StatusCode = 404;
    }

    static void Write(HttpListenerContext context, JsonObject body)
    {
        var bytes = Encoding.UTF8.GetBytes(body.ToJsonString());
        context.Response.ContentType = "application/json";
        context.Response.OutputStream.Write(bytes);
    }
}
