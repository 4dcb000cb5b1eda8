// Stand-in for the game server: no real one can be reached, so this program speaks the same
// protocol with accounts kept in memory. It also runs the echo server of
// the `test` screen over TLS, with a certificate it makes for itself at start.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using WebSocketSharp;
using WebSocketSharp.Server;

public class GameServer
{
	// The public half of key pair 0; the app holds the private half (TapCrypto).
	const string PublicKey = @"-----BEGIN PUBLIC KEY-----
MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEA2WwrxzDQY+DQOKCKtGTK
HlQoRyaXASyj9sqDE2Qo4CpoqP1VVS2iVIAFXPABt+u3nfzl317/RrED0SislSXL
97NDra1QXe7BZuH6sx2m4EgtjsVDd1laCde6pXmIyOkj+5eVngsEfE42tDK+toS2
zvTIAyZ/TAWGyV0zEQMQNe9hNkbPnNgkTOkiumL2174mIpo7YZIdNdhECEn/LdYn
qB1LFKnU8x4cT8UEAYbgd3KnVsWFp+eNkNIkt0IUL1BAVFWQYWeadhBSb1vkYKoE
B60h6QXQHJsyhF4pY3MxFZTJrbV5lFC/0UsLrmnOXYm8pIg8LWxVD9WAblQybEo5
zwIDAQAB
-----END PUBLIC KEY-----";

	public int Difficulty = 50;
	/// <summary>Thousandths of a TAP that mining one block earns.</summary>
	public int Reward = 1000;
	/// <summary>The calling code of the country the server places its users in.</summary>
	public string CountryCode = "+44";
	/// <summary>Where the texted confirmation codes go: this program's console.</summary>
	public Action<string> Texted = Console.WriteLine;

	class Account
	{
		public string Username, Firstname, Lastname, Email, Password, Phone, Address, Code;
		public long Balance;
		public int Level = 1, NextLevel = 1, Block = 1, LastReward;
		public bool Active;
	}

	class Session { public string Username; public int Seq; }

	class Refused : Exception { public Refused(string message) : base(message) { } }

	readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>();
	readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
	readonly List<JsonObject> transactions = new List<JsonObject>();
	readonly object gate = new object();
	WebSocketServer api, echo;
	int connections;

	public void Start(int port, int echoPort)
	{
		api = new WebSocketServer(IPAddress.Loopback, port);
		api.AddWebSocketService<ApiConnection>("/api/1.0.0", connection => connection.server = this);
		api.Start();
		if (echoPort > 0) {
			echo = new WebSocketServer(IPAddress.Loopback, echoPort, true);
			echo.SslConfiguration.ServerCertificate = MakeCertificate();
			echo.SslConfiguration.EnabledSslProtocols = System.Security.Authentication.SslProtocols.None;
			echo.AddWebSocketService<EchoConnection>("/1.0.0");
			echo.Start();
		}
	}

	public void Stop()
	{
		api.Stop();
		if (echo != null) echo.Stop();
	}

	static X509Certificate2 MakeCertificate()
	{
		using (RSA rsa = RSA.Create(2048)) {
			CertificateRequest request = new CertificateRequest("CN=localhost", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
			using (X509Certificate2 certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1)))
				return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
		}
	}

	// The key frame: a new AES key text, RSA-encrypted with public key 0.
	public static string KeyFrame(out string key)
	{
		key = Convert.ToBase64String(RandomNumberGenerator.GetBytes(24));
		using (RSA rsa = RSA.Create()) {
			rsa.ImportFromPem(PublicKey);
			string payload = Convert.ToBase64String(rsa.Encrypt(Encoding.UTF8.GetBytes(key), RSAEncryptionPadding.OaepSHA1));
			return new JsonObject { ["n"] = 0, ["payload"] = payload }.ToJsonString();
		}
	}

	static byte[] AesKey(string key) { return SHA256.HashData(Encoding.UTF8.GetBytes(key)); }

	public static string Encrypt(string text, string key)
	{
		using (Aes aes = Aes.Create()) {
			aes.Key = AesKey(key);
			return Convert.ToBase64String(aes.IV.Concat(aes.EncryptCbc(Encoding.UTF8.GetBytes(text), aes.IV)).ToArray());
		}
	}

	static string Decrypt(string text, string key)
	{
		byte[] frame = Convert.FromBase64String(text);
		using (Aes aes = Aes.Create()) {
			aes.Key = AesKey(key);
			return Encoding.UTF8.GetString(aes.DecryptCbc(frame.AsSpan(16), frame.AsSpan(0, 16)));
		}
	}

	class ApiConnection : WebSocketBehavior
	{
		internal GameServer server;
		string key;

		protected override void OnOpen()
		{
			Interlocked.Increment(ref server.connections);
			// The key frame waits a moment: WebSocketSharp's client on .NET loses a frame that
			// comes while it is still raising OnOpen.
			string frame = KeyFrame(out key);
			System.Threading.Tasks.Task.Delay(50).ContinueWith(_ => Send(frame + "\n"));
		}

		protected override void OnClose(CloseEventArgs e) { Interlocked.Decrement(ref server.connections); }

		protected override void OnMessage(MessageEventArgs e)
		{
			JsonObject request = JsonNode.Parse(Decrypt(e.Data.Substring(0, e.Data.Length - 1), key)).AsObject();
			JsonObject reply = server.Handle(request);
			string nextKey = null;
			// A login moves the link to a new key, named in the reply.
			if (Text(request, "id") == "login" && (string)reply["id"] == "ok")
				reply["key"] = JsonNode.Parse(KeyFrame(out nextKey));
			Send(Encrypt(reply.ToJsonString(), key) + "\n");
			if (nextKey != null) key = nextKey;
		}
	}

	class EchoConnection : WebSocketBehavior
	{
		protected override void OnMessage(MessageEventArgs e) { Send(e.Data); }
	}

	static string Text(JsonObject request, string name)
	{
		JsonNode value = request[name];
		return value == null ? "" : value.ToString();
	}

	public JsonObject Handle(JsonObject request)
	{
		lock (gate) {
			try {
				string id = Text(request, "id");
				switch (id) {
				case "login": return Login(request);
				case "signup_username": return SignupUsername(request);
				}
				Session session = Check(request);
				Account account = accounts[session.Username];
				switch (id) {
				case "signup_email": return SignupEmail(request, session, account);
				case "signup_phone": return SignupPhone(request, session, account);
				case "signup_cc": return SignupCode(request, session, account);
				}
				if (!account.Active) throw new Refused("Please, finish signing up first.");
				switch (id) {
				case "balance": return Ok(session, State(account));
				case "mine": return Mine(session, account);
				case "send": return SendTaps(request, session, account);
				case "transactions": return Transactions(request, session, account);
				}
				throw new Refused("Unknown request " + id);
			} catch (Refused refused) {
				return new JsonObject { ["id"] = "ko", ["error"] = refused.Message };
			}
		}
	}

	// Every request after the first carries the session id and the seq after the last reply's.
	Session Check(JsonObject request)
	{
		Session session;
		if (!sessions.TryGetValue(Text(request, "session_id"), out session) || Text(request, "seq") != (session.Seq + 1).ToString() || Text(request, "username") != session.Username)
			throw new Refused("Your session is not valid. Please, login again.");
		return session;
	}

	JsonObject Ok(Session session, JsonObject reply)
	{
		session.Seq = RandomNumberGenerator.GetInt32(1, 1000000);
		reply["id"] = "ok";
		reply["seq"] = session.Seq;
		return reply;
	}

	JsonObject NewSession(string username, JsonObject reply)
	{
		string sessionId = Guid.NewGuid().ToString("N");
		Session session = new Session { Username = username };
		sessions[sessionId] = session;
		reply["session_id"] = sessionId;
		return Ok(session, reply);
	}

	JsonObject State(Account account)
	{
		return new JsonObject {
			["username"] = account.Username, ["firstname"] = account.Firstname, ["lastname"] = account.Lastname,
			["email"] = account.Email, ["address"] = account.Address, ["image"] = "", ["phone"] = account.Phone,
			["cc"] = CountryCode, ["balance"] = account.Balance.ToString(), ["level"] = account.Level,
			["next_level"] = account.NextLevel, ["block_number"] = account.Block, ["reward"] = account.LastReward,
			["next_reward"] = Reward, ["difficulty"] = Difficulty, ["nodes"] = connections, ["tapusd"] = "0.0500",
			["network_status"] = new JsonObject { ["status"] = "green", ["message"] = "The network is up" }
		};
	}

	JsonObject Login(JsonObject request)
	{
		Account account;
		if (!accounts.TryGetValue(Text(request, "username"), out account) || !account.Active || account.Password != Text(request, "password"))
			throw new Refused("Wrong username or password.");
		return NewSession(account.Username, State(account));
	}

	JsonObject SignupUsername(JsonObject request)
	{
		string username = Text(request, "username");
		Account taken;
		if (username == "") throw new Refused("Username can't be empty.");
		if (accounts.TryGetValue(username, out taken) && taken.Active) throw new Refused("Username @" + username + " is already taken.");
		accounts[username] = new Account {
			Username = username, Firstname = Text(request, "firstname"), Lastname = Text(request, "lastname"),
			Address = "1" + Convert.ToHexString(RandomNumberGenerator.GetBytes(16))
		};
		return NewSession(username, new JsonObject());
	}

	JsonObject SignupEmail(JsonObject request, Session session, Account account)
	{
		if (!Text(request, "email").Contains("@")) throw new Refused("Please, enter a valid email address.");
		if (Text(request, "password").Length < 6) throw new Refused("The password needs at least 6 characters.");
		account.Email = Text(request, "email");
		account.Password = Text(request, "password");
		return Ok(session, new JsonObject { ["cc"] = CountryCode });
	}

	JsonObject SignupPhone(JsonObject request, Session session, Account account)
	{
		string phone = Text(request, "phone");
		if (phone == "" || !phone.All(char.IsDigit)) throw new Refused("Please, enter a valid phone number.");
		account.Phone = Text(request, "phone_prefix") + phone;
		account.Code = RandomNumberGenerator.GetInt32(100000, 1000000).ToString();
		Texted("[sms to " + account.Phone + "] Your Veldeto confirmation code is " + account.Code);
		return Ok(session, new JsonObject());
	}

	JsonObject SignupCode(JsonObject request, Session session, Account account)
	{
		if (account.Code == null || Text(request, "phone_cc") != account.Code) throw new Refused("Wrong confirmation code.");
		account.Active = true;
		return Ok(session, State(account));
	}

	void Record(string title, string from, string to, long amount, string status, string comments)
	{
		transactions.Add(new JsonObject {
			["date"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture), ["title"] = title,
			["from"] = from, ["to"] = to, ["amount"] = amount.ToString(), ["status"] = status, ["comments"] = comments
		});
	}

	// A mined block pays the reward and confirms the payments still pending.
	JsonObject Mine(Session session, Account account)
	{
		foreach (JsonObject pending in transactions.Where(t => (string)t["status"] == "PENDING")) pending["status"] = "COMPLETED";
		account.LastReward = Reward;
		account.Balance += Reward;
		Record("Block #" + account.Block + " mined", "veldeto", account.Username, Reward, "COMPLETED", "");
		account.Block++;
		if (--account.NextLevel == 0) account.NextLevel = ++account.Level;
		return Ok(session, State(account));
	}

	JsonObject SendTaps(JsonObject request, Session session, Account account)
	{
		Account receiver;
		long amount;
		string to = Text(request, "to");
		if (!accounts.TryGetValue(to, out receiver) || !receiver.Active) throw new Refused("There is no user @" + to + ".");
		if (receiver == account) throw new Refused("User sender and receiver cannot be the same.");
		if (!Text(request, "amount").All(char.IsDigit) || !long.TryParse(Text(request, "amount"), out amount) || amount <= 0)
			throw new Refused("Amount can't be empty, zero or negative.");
		if (amount > account.Balance) throw new Refused("Not enough Taps in your balance.");
		account.Balance -= amount;
		receiver.Balance += amount;
		Record("Payment", account.Username, to, amount, "PENDING", Text(request, "comments"));
		return Ok(session, State(account));
	}

	JsonObject Transactions(JsonObject request, Session session, Account account)
	{
		int skip, limit;
		int.TryParse(Text(request, "skip"), out skip);
		if (!int.TryParse(Text(request, "limit"), out limit) || limit <= 0) limit = 20;
		JsonArray txs = new JsonArray();
		foreach (JsonObject tx in Enumerable.Reverse(transactions).Where(t => (string)t["from"] == account.Username || (string)t["to"] == account.Username).Skip(skip).Take(limit))
			txs.Add(tx.DeepClone());
		return Ok(session, new JsonObject { ["txs"] = txs });
	}
}
