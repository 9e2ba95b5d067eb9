/*
 * Carries device commands over an HTTPS web API instead of a transport channel. For each call,
 * ProtoDrasaren.SendPacketGetAnswer builds the command bytes, converts them to ASCII, creates a
 * MirevelComApiClient with a client certificate from the user store, refreshes the cookie session,
 * asks the API to authorize the target serial and posts the configuration request. The reply is
 * JSON whose resultData is itself JSON holding the subpacket index and ASCII data; this is
 * unwrapped, decoded and checked against the request header. MirevelComApiClient blocks on each
 * HTTP call and reports 0 for success, -1 when no usable reply arrives, -2 when the reply cannot
 * be parsed, or the server's own result code. The session cookie set by UpdateSession must be in
 * place before the authorization and configuration posts made by the same client.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace SolteRex
{
/// <summary>
/// Protocol link over the remote configuration api
/// </summary>
public class ProtoDrasaren : LinkBase
{
	/// <summary>
	/// mirevel com api base addr
	/// </summary>
	string _baseAddr;
	/// <summary>
	/// Prefix joined directly to each endpoint path, such as
	/// "/mirevel-integration/api/v1/configuration", to form request URLs. An empty value blocks
	/// every request in DrasarenCheckIOPossibility.
	/// </summary>
	public string BaseAddr { get => _baseAddr; set => _baseAddr = value; }

	/// <summary>
	/// mirevel com api destination device serial
	/// </summary>
	uint _destinationSerial;
	/// <summary>
	/// A value of 0 means no device is selected. Its ToStringEx(10) string is sent as the device id
	/// and must also match the single entry the accept endpoint returns.
	/// </summary>
	public uint DestinationSerial { get => _destinationSerial; set => _destinationSerial = value; }

	/// <summary>
	/// mirevel com api client certificate
	/// </summary>
	string _certStr;
	/// <summary>
	/// Text whose last space-separated word is used as the certificate serial number, in the same
	/// form GetCertificatesAll produces. An empty value means no client certificate is attached.
	/// </summary>
	public string CertStr { get => _certStr; set => _certStr = value; }

	/// <summary>
	/// ProtoDrasaren class constructor
	/// </summary>
	public ProtoDrasaren() : base(ModuleTyp.ProtoDrasaren, "Drasaren")
	{
		// These defaults leave the link unusable: SendPacketGetAnswer fails until
		// DestinationSerial and BaseAddr are set.
		DestinationSerial = 0;
		BaseAddr = "";
		CertStr = "";
	}

	protected override bool OnOpen()
	{
		return true; // api doesn't need open transport channel
	}
	protected override bool OnClose()
	{
		return true; // api doesn't need close transport channel
	}
	protected override bool OnSend(byte[] buffer)
	{
		// Reports success without writing the buffer anywhere; requests actually reach the device
		// through SendPacketGetAnswer over HTTP.
		return true; // don't use now
	}

	/// <summary>
	/// Check io params
	/// </summary>
	bool DrasarenCheckIOPossibility()
	{
		// The serial is checked first, so when neither setting is present LastError names the
		// missing device rather than the address.
		if (DestinationSerial == 0)
		{
			LastError = new ModuleError(ModuleErrorCode.Exception,
				"активное устройство не выбрано");
			return false;
		}
		if (BaseAddr == "")
		{
			LastError = new ModuleError(ModuleErrorCode.Exception,
				"адрес не задан");
			return false;
		}
		return true;
	}
	/// <summary>
	/// Check that a device is selected and the address is set
	/// </summary>
	public bool DrasarenDeviceIsOnline()
	{
		// Checks only the local settings and makes no network call, so a true result does not mean
		// the device answered; on false, LastError holds the reason.
		if (!DrasarenCheckIOPossibility()) return false;
		return true;
	}
	/// <summary>
	/// Operations result to string
	/// </summary>
	/// <param name="r"></param>
	public static string ErrorFromDrasaren(int r)
	{
		// This default text, with the raw number, is kept when no case matches; for example, 500
		// is not an enum value and gives the number-only message.
		string s = "код ошибки ASCSMOS " + r.ToStringEx();
		// Defined enum values are checked before the negative special cases. For example, 2 gives
		// the DevNoAnswer attribute text, and -2, returned by SendConfgCommand on a parse failure,
		// is not in the enum and so gets the server-reply message.
		if (Enum.IsDefined(typeof(CommandResultType), r))
			s = "ошибка ASCSMOS: " + Attributes.ToText((Enum)(CommandResultType)r);
		else
		if (r == -1) s = "ошибка ASCSMOS: Нет подключения";
		else
		if (r == -2) s = "ошибка ASCSMOS: Ошибка в ответе сервера";
		else
		if (r == -10) s = "ошибка ASCSMOS: Нехватка ресурсов системы";
		else
		if (r == -11) s = "ошибка ASCSMOS: Время ответа на команду конфигурации истекло";
		else
		if (r == -12) s = "ошибка ASCSMOS: Внутренная ошибка (не найден элемент данных)";
		return s;
	}

	/// <summary>
	/// Redefine SendPacketGetAnswer
	/// </summary>
	/// <param name="subPacket"></param>
	/// <param name="cmdAdr"></param>
	/// <param name="cmdNumber"></param>
	/// <param name="cmdData"></param>
	/// <param name="timeoutMsOverride"></param>
	public override byte[] SendPacketGetAnswer(MsrvSubpacket subPacket, byte cmdAdr, int cmdNumber,
		byte[] cmdData, int timeoutMsOverride = 0)
	{
		if (!DrasarenCheckIOPossibility()) return null;

		// For Command subpackets the payload is the address byte, then cmdNumber truncated to a
		// byte, then the data. For example, cmdAdr 5, cmdNumber 0x12 and data {1} give {5, 0x12,
		// 1}; other subpackets send only cmdData.
		List<byte> bts = new List<byte>();
		if (subPacket == MsrvSubpacket.Command)
		{
			bts.Add(cmdAdr);
			bts.Add((byte)cmdNumber);
		}
		if (cmdData != null) bts.AddRange(cmdData);

		// Converted to text so it can travel in the JSON requestData field; the reply is converted
		// back with Conv.AsciiToBuffer.
		var reqBt = Conv.BufferToAscii(bts.ToArray());

		// cert select
		var err = "";
		// Start time for the elapsed milliseconds in error texts; failures before the
		// configuration command report a fixed 0 ms.
		var dNow = DateTime.Now;
		// A new client, with its own cookies and HttpClient, is created on every call. An empty
		// CertStr returns a null certificate with an empty err, so the client is then built
		// without a client certificate.
		MirevelComApiClient cl = new MirevelComApiClient(MirevelComApiClient.GetCertificateFromStore(
			CertStr, ref err));
		// err is non-empty when CertStr has no serial part, or when the serial matches no
		// certificate or more than one.
		if (err != "")
		{
			LastError = new ModuleError(ModuleErrorCode.Exception, err + ", прошло " + 0.ToString() + " мс.");
			return null;
		}
		// set api base addr
		cl.SetBaseAddress(BaseAddr);

		// get session
		if (!cl.UpdateSession())
		{
			// UpdateSession fails on any non-200 reply from the user-info endpoint or on an
			// exception during the request.
			LastError = new ModuleError(ModuleErrorCode.Exception, "ошибка ASCSMOS обновление сессии, прошло " + 0.ToString() + " мс.");
			return null;
		}

		// accept
		var resDevices = new string[0];
		// Sends a one-element list with the target serial; a nonzero result is either -1 or -2
		// from the client.
		int res = cl.SendAcceptCommand(new string[] { DestinationSerial.ToStringEx(10) }, ref resDevices);
		if (res != 0)
		{
			LastError = new ModuleError(ModuleErrorCode.Exception, 
				ErrorFromDrasaren(res) + ", прошло " + 0.ToString() + " мс.");
			return null;
		}
		// Access counts as granted only if the reply lists exactly the requested serial. A reply
		// without a devices field deserializes to null and is rejected here.
		if (resDevices == null || resDevices.Length != 1 || resDevices[0] != DestinationSerial.ToStringEx(10))
		{
			LastError = new ModuleError(ModuleErrorCode.Exception, 
				"ошибка ASCSMOS доступ запрещен, прошло " + 0.ToString() + " мс.");
			return null;
		}

		// send
		var resSubBt = "";
		// The subpacket byte goes as requestSubpacket. On success resSubBt receives the server's
		// resultData string, which is itself JSON.
		res = cl.SendConfgCommand(DestinationSerial.ToStringEx(10), (byte)subPacket, reqBt, ref resSubBt);
		// Measured after the configuration command, so the time includes certificate lookup,
		// session refresh and authorization.
		TimeSpan span = DateTime.Now - dNow;
		int addMs = (int)span.TotalMilliseconds;
		if (res != 0)
		{
			LastError = new ModuleError(ModuleErrorCode.Exception,
				ErrorFromDrasaren(res) + ", прошло " + addMs.ToString() + " мс.");
			return null;
		}
		// resultData can be empty or missing even with resultCode 0; in that case SendConfgCommand
		// leaves resSubBt at "".
		if (resSubBt == "")
		{
			LastError = new ModuleError(ModuleErrorCode.Exception,
				"ошибка ASCSMOS пустой ответ, прошло " + addMs.ToString() + " мс.");
			return null;
		}
		try
		{
			// Second JSON layer: CmdIndex must echo the subpacket that was sent, and CmdData holds
			// the ASCII reply bytes.
			var subRes = JsonConvert.DeserializeObject<MirevelComApiClient.ConfigSubResult>(resSubBt);
			if (subRes == null)
			{
				LastError = new ModuleError(ModuleErrorCode.Exception,
					"ошибка ASCSMOS нет объекта после десериализации ответа, прошло " + addMs.ToString() + " мс.");
				return null;
			}

			if (subRes.CmdIndex != (byte)subPacket)
			{
				LastError = new ModuleError(ModuleErrorCode.Exception,
					"ошибка ASCSMOS субпакет сменился " + subPacket.ToString() + "->" + subRes.CmdIndex.ToString() + ", прошло " + addMs.ToString() + " мс.");
				return null;
			}

			resSubBt = subRes.CmdData;
		}
		catch (Exception)
		{
			LastError = new ModuleError(ModuleErrorCode.Exception,
				"ошибка ASCSMOS не удалось десериализовать ответ, прошло " + addMs.ToString() + " мс.");
			return null;
		}

		// At least 3 bytes are required for every subpacket type, not just Command, before any
		// header check.
		var ansBt = Conv.AsciiToBuffer(resSubBt);
		if (ansBt.Length < 3)
		{
			LastError = new ModuleError(ModuleErrorCode.Exception,
				"ошибка длины принятого пакета от ASCSMOS " + ansBt.Length.ToStringEx());
			return null;
		}

		if (subPacket == MsrvSubpacket.Command && ansBt.Length >= 3)
		{
			// A Command reply must echo the address and command number in bytes 0 and 1, with byte
			// 2 as the device result. For example, {5, 0x12, 0, ...} is returned whole, header
			// included, while a nonzero byte 2 becomes an MsrvCommandResult message.
			if (ansBt[0] == cmdAdr && ansBt[1] == (byte)cmdNumber)
			{
				if (ansBt[2] != 0)
				{
					LastError = new ModuleError(ModuleErrorCode.Exception,
						MsrvCommand.GetText((MsrvCommandResult)ansBt[2]));
					return null;
				}
				else return ansBt;
			}
			else
			{
				LastError = new ModuleError(ModuleErrorCode.Exception,
					ProtoErrToStr(ProtoError.WrongParam));
				return null;
			}
		}

		// Subpackets other than Command return the decoded bytes without any header or result
		// check.
		return ansBt;
	}
}

/// <summary>
/// Wraps one HttpClient and cookie container and makes blocking calls to the configuration,
/// authorization and connection-state endpoints.
/// </summary>
public class MirevelComApiClient
{
	protected HttpClient _client;
	protected CookieContainer _cookie;

	protected string _baseAddress;

    /// <param name="cert"></param>
    public MirevelComApiClient(X509Certificate2 cert)
    {
        // The container is attached to the handler, so cookies received on the session request are
        // sent with later requests from this instance.
        _cookie = new CookieContainer();

        HttpClientHandler handler = new HttpClientHandler();
        handler.CookieContainer = _cookie;
        handler.UseCookies = true;
        if (cert != null)
        {
            handler.ClientCertificateOptions = ClientCertificateOption.Manual;
            handler.ClientCertificates.Add(cert);
        }

        // These static ServicePointManager properties are reassigned on every construction. The
        // callback accepts a server certificate only when there are no policy errors.
        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
        ServicePointManager.ServerCertificateValidationCallback = delegate (
            Object sender,
            X509Certificate certificate,
            X509Chain chain,
            SslPolicyErrors sslPolicyErrors) { return sslPolicyErrors == SslPolicyErrors.None; };

        _client = new HttpClient(handler);
        _client.DefaultRequestHeaders.Accept.Add(
            new MediaTypeWithQualityHeaderValue("application/json"));
    }
    /// <summary>
    /// Public fields are serialized by Newtonsoft under their own names, so these field names form
    /// the JSON body the server reads.
    /// </summary>
    public class ConfigRequest
    {
        public string deviceID;
        public byte requestSubpacket;
        public string requestData;
    }
    public class ConfigResult
    {
        public int resultCode;
        public string resultMessage;
        public string resultData;
    }
    /// <summary>
    /// Parsed from ConfigResult.resultData, not from the HTTP body directly.
    /// </summary>
    public class ConfigSubResult
    {
        public byte CmdIndex;
        public string CmdData;
    }
    public class AcceptRequest
    {
        public string[] devices;
    }
    public class AcceptResult
    {
        public string[] devices;
    }
    public class ConnectionStateRequest
    {
        public string[] devices;
    }
    public class ConnectionStateResult
    {
        public string[] devicesOnline;
        public string[] devicesExist;
    }
    /// <summary>
    /// The HttpClient lives until this finalizer runs, since the class has no other dispose path.
    /// </summary>
    ~MirevelComApiClient()
    {
        _client.Dispose();
    }
    /// <param name="endpoint"></param>
    /// <param name="requestData"></param>
    /// <param name="resultData"></param>
    protected bool RawRequest(String endpoint, String requestData, ref String resultData)
    {
        // POSTs a UTF-8 JSON body to _baseAddress followed by endpoint, with no separator added
        // between them.
        var content = new StringContent(requestData, Encoding.UTF8, "application/json");
        var request = new HttpRequestMessage(HttpMethod.Post, _baseAddress + endpoint);
        request.Content = content;

        HttpResponseMessage response = null;
            // Cleared before the request, so callers see "" when an exception is thrown.
            resultData = "";
        try
        {
            // Blocks on the async call. The HTTP status is not checked here: any non-empty body
            // returns true, and its content is judged later by the caller's deserialization.
            response = _client.SendAsync(request).GetAwaiter().GetResult();
            resultData = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            if (resultData == String.Empty) return false;
        }
        catch (Exception)
        {
            return false;
        }

        return true;
    }
    /// <param name="endpoint"></param>
    protected bool GetRequest(String endpoint)
    {
        var request = new HttpRequestMessage(HttpMethod.Get, _baseAddress + endpoint);
        request.Headers.Add("Accept", "*/*");

        HttpResponseMessage response = null;
        try
        {
            response = _client.SendAsync(request).GetAwaiter().GetResult();
            // Only 200 OK counts as success; the response body is ignored.
            if (response.StatusCode != HttpStatusCode.OK) return false;
        }
        catch (Exception)
        {
            return false;
        }

        return true;
    }
    public bool SaveCookies()
    {
        // A relative name, so the file is written in the current working directory; any previous
        // file is overwritten.
        String cookieFile = "stelscom.cookies.dat";
        File.WriteAllText(cookieFile, JsonConvert.SerializeObject(_cookie.GetAllCookies()));

        return true;
    }
    /// <param name="baseAddress"></param>
    public bool SetBaseAddress(String baseAddress)
    {
        _baseAddress = baseAddress;
        return true;
    }
    /// <param name="devID"></param>
    /// <param name="subpacket"></param>
    /// <param name="requestData"></param>
    /// <param name="resultData"></param>
    public int SendConfgCommand(String devID, byte subpacket, String requestData, ref String resultData)
    {
        // Returns 0 on success, -1 if RawRequest fails, -2 if parsing throws, and otherwise the
        // server's resultCode. A "null" body deserializes to null, and the resulting
        // NullReferenceException also yields -2.
        int res = 0;
        ConfigRequest req = new ConfigRequest()
        {
            deviceID = devID,
            requestSubpacket = subpacket,
            requestData = requestData
		};
        String resStr = "";

        if (!RawRequest("/mirevel-integration/api/v1/configuration",
            JsonConvert.SerializeObject(req),
            ref resStr))
        {
            return -1;
        }
        try
        {
            ConfigResult result = JsonConvert.DeserializeObject<ConfigResult>(resStr);
            if (result.resultCode != 0)
                return result.resultCode;

            // Set only when resultCode is 0; on error codes the caller's resultData keeps its
            // earlier value.
            resultData = result.resultData;
        }
        catch (Exception)
        {
            res = -2;
        }
        return res;
    }
    /// <param name="deviceList"></param>
    /// <param name="resultDeviceList"></param>
    public int SendAcceptCommand(String[] deviceList, ref String[] resultDeviceList)
    {
        int res = 0;
        AcceptRequest req = new AcceptRequest()
        {
            devices = deviceList
        };
        String resStr = "";

        if (!RawRequest("/mirevel-authorization/api/v1/devices",
            JsonConvert.SerializeObject(req),
            ref resStr))
        {
            return -1;
        }
        try
        {
            // devices is null when the field is absent; callers such as SendPacketGetAnswer must
            // check for it.
            AcceptResult result = JsonConvert.DeserializeObject<AcceptResult>(resStr);
            resultDeviceList = result.devices;
        }
        catch (Exception)
        {
            res = -2;
        }
        return res;
    }
    /// <param name="deviceID"></param>
    public int GetConnectionState(String deviceID)
    {
        int res = 0;
		// Returns only 0 or -1, based on the status code alone; the body is not read.
		if (!GetRequest("/mirevel-integration/api/v1/connectionstate/" + deviceID))
		{
            return -1;
        }
        return res;
    }
    /// <param name="deviceList"></param>
    /// <param name="onlineDeviceList"></param>
    /// <param name="existDeviceList"></param>
    public int GetConnectionState(String[] deviceList, ref String[] onlineDeviceList, ref String[] existDeviceList)
    {
        int res = 0;
        ConnectionStateRequest req = new ConnectionStateRequest()
        {
            devices = deviceList
        };
        String resStr = "";

        // Unlike the single-device overload, this one POSTs and reads back both online and
        // existing device lists.
        if (!RawRequest("/mirevel-integration/api/v1/connectionstate",
            JsonConvert.SerializeObject(req),
            ref resStr))
        {
            return -1;
        }
        try
        {
            ConnectionStateResult result = JsonConvert.DeserializeObject<ConnectionStateResult>(resStr);
            onlineDeviceList = result.devicesOnline;
            existDeviceList = result.devicesExist;
        }
        catch (Exception)
        {
            res = -2;
        }
        return res;
    }
    public bool UpdateSession()
	{
		// Expires every cookie held for the base address before the user-info request, so later
		// calls carry only cookies this reply sets. The Uri constructor throws if _baseAddress is
		// not an absolute URI.
		_cookie.GetCookies(new Uri(_baseAddress)).Cast<Cookie>()
			.ToList().ForEach(c => c.Expired = true);
		if (!GetRequest("/user-management/api/v1/users/info"))
			return false;
		return true;
	}
    /// <param name="certSubject"></param>
    /// <param name="err"></param>
    public static X509Certificate2 GetCertificateFromStore(string certSubject, ref string err)
    {
        // An empty or null subject returns null with an empty err, which callers treat as "no
        // client certificate".
        err = "";
        if (certSubject == null || certSubject == "") return null;
        X509Certificate2 cert = null;
        X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
        store.Open(OpenFlags.ReadOnly);

        // The last space-separated word is taken as the serial. For example, "Name 0A1B" gives
        // "0A1B"; a subject with no space fails.
        var splParts = certSubject.Split(' ');
        if (splParts.Length < 2)
        {
            err = "Ошибка получения серийного номера сертификата";
            store.Close();
            return null;
        }
        var sn = splParts[splParts.Length - 1];

        // validOnly is false, so expired or untrusted certificates with a matching serial are also
        // returned.
        X509Certificate2Collection signingCert = store.Certificates.Find(
            X509FindType.FindBySerialNumber, sn, false);
        if (signingCert.Count > 0)
        {
            // Exactly one match is required; several matches give an error text and a null
            // certificate.
            if (signingCert.Count != 1)
                err = string.Format("Указанный в настройках сертификат SN {0} найден в {1} экземплярах", sn, signingCert.Count);
            else
                cert = signingCert[0];
        }
        else
            err = "Указанный в настройках сертификат SN " + sn + " не найден";

        store.Close();
        return cert;
    }
    public static List<String> GetCertificatesAll()
	{
		var certList = new List<String>();
		X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
		store.Open(OpenFlags.ReadOnly);

		for (int certCounter = 0; certCounter < store.Certificates.Count; certCounter++)
		{
			// Each entry is FriendlyName, a space and SerialNumber, the form
			// GetCertificateFromStore splits to recover the serial.
			certList.Add(store.Certificates[certCounter].FriendlyName + " " + store.Certificates[certCounter].SerialNumber);
		}
			 
		store.Close();
		return certList;
	}
}

}
