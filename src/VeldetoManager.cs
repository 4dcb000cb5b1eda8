/*
 * Holds one static WebSocket link to the game server and the session state that the server
 * reports. connect picks a server, checks its certificate and wires the handlers. A plain JSON
 * message carrying n and payload sets the shared key by RSA decryption. Every other message is
 * AES-decrypted with that key, copied field by field into the static fields, then passed to
 * OnReceive subscribers. send encrypts with the same key, so a key message must arrive before any
 * request. Failures raise OnError and count toward switching servers on a later connect.
 */
using UnityEngine;
using WebSocketSharp;
using System;
using System.Security.Cryptography.X509Certificates;


public class VeldetoManager : MonoBehaviour {
	
	/// <summary>
	/// After this many counted errors, the next connect moves on to the next server.
	/// </summary>
	private const int MAX_SERVER_ERRORS = 3;

	public delegate void OnReceiveEvent(string data);
	/// <summary>
	/// Static events outlive scenes, so each subscriber must remove its handler, as the sign-up
	/// screen does after every reply. They are raised from the socket's callbacks, which is why
	/// handlers queue their work onto the main thread.
	/// </summary>
	public static event OnReceiveEvent OnReceive;
	
	public delegate void OnErrorEvent(string data);
	public static event OnErrorEvent OnError;
	
	// Static singleton property
	private static VeldetoManager _instance;
	private static WebSocket ws;
	
	// Global variables
	private static string _username;
	private static string _session_id;
	private static string _balance;
	private static int _seq;
	private static int _level;
	private static string _phone;
	private static string _cc;
	private static int _difficulty, _block, _reward, _next_reward, _stepsToLevel;
	private static int _nkey;
	private static string _key;
	private static string _username_firstname, _username_lastname, _username_image, _email, _btc_address;
	private static string _net_status, _net_message;
	private static int _nodes;
	private static int _num_ads = 1;
	private static decimal _tapusd;
	private static string buffer;

	/// <summary>
	/// Servers are tried in order, and _server wraps back to 0 after the last one. The setting
	/// VELDETO_SERVERS (addresses separated by commas) replaces the list when it is set.
	/// </summary>
	private static string[] _servers = Environment.GetEnvironmentVariable("VELDETO_SERVERS") != null ? Environment.GetEnvironmentVariable("VELDETO_SERVERS").Split(',') : new string[] {
					"wss://server.coinapi.example:27182/api/1.0.0",
					"wss://server1.coinapi.example:27182/api/1.0.0",
					"wss://server2.coinapi.example:27182/api/1.0.0",
					"wss://server3.coinapi.example:27182/api/1.0.0"
	};
	/// <summary>
	/// Index into _servers of the server that connect will use.
	/// </summary>
	private static int _server = 0;
	
	/// <summary>
	/// Incremented by each OnError and each unclean close, and reset only when it triggers a server
	/// switch.
	/// </summary>
	private static int _server_error_counter = 0;
	// New Getters
	public static bool isActive {
		// True only once the instance getter has found or created the component.
		get { return _instance != null; }
	}
	
	public static string netStatus {
		get { return _net_status; }
	}
	public static string netMessage {
		get { return _net_message; }
	}
	
	public static string usernameImage {
		get { return _username_image; }
	}
	
	public static string usernameFirstname {
		get { return _username_firstname; }
	}
	
	public static string usernameLastname {
		get { return _username_lastname; }
	}
	
	public static string email {
		get { return _email; }
	}
	
	public static string btcAddress {
		get { return _btc_address; }
	}
	
	public static int nodes {
		get { return _nodes; }
	}
	
	public static decimal tapusd {
		get { return _tapusd; }
	}

	public static int numAds {
		get { return _num_ads; }
		set { _num_ads = value; }
	}
	
	// Getters
	public static string device_id { get; set; }
	
	public static string sessionId {
		get { return _session_id; }
	}
	
	public static string username {
		get { return _username; }
		set { _username = value; }
	}
	
	public static string countryCode {
		get { return _cc; }
	}

	public static int seq {
		get { return _seq; }
	}
	
	public static int level {
		get { return _level; }
	}
	
	public static int nkey {
		get { return _nkey;}
	}
	
	public static string key {
		get { return _key;}
	}
	
	public static string balance {
		get { return _balance; }
	}
	
	public static int difficulty {
		get { return _difficulty; }
	}
	
	public static int block {
		get { return _block; }
	}
	
	public static int reward {
		get { return _reward; }
	}

	public static int next_reward {
		get { return _next_reward; }
	}
	
	public static bool isAlive {
		// False before the first connect and after the link drops, which is what callers check
		// before sending.
		get { return ws != null && ws.IsAlive; }
	}
	
	public static int stepsToLevel {
		get { return _stepsToLevel; }
	}
	
	public static string phone {
		get { return _phone; }
	}

	// Static singleton instance
	public static VeldetoManager instance {
		get {
			// Instance required for the first time, we look for it
			if (_instance == null) {
				// Reuses a VeldetoManager already in the scene, or else creates one on a new
				// object kept across scene loads.
				_instance = FindObjectOfType(typeof(VeldetoManager)) as VeldetoManager;
				
				// Object not found, we create a temporary one
				if (_instance == null) {
					GameObject container = new GameObject("_tapbotmanager");
					DontDestroyOnLoad(container);
					_instance = container.AddComponent<VeldetoManager>();
				}
			}
			
			// Return the instance
			return _instance;
		}
	}

	// Connect
	public static void connect() {
		// A live link is reused, so repeated calls do nothing while connected.
		if (ws == null || !ws.IsAlive)
		{

			// With four servers, the third counted error followed by a connect moves _server from
			// 3 to 4, and the modulo wraps it back to 0.
			if (_server_error_counter >= MAX_SERVER_ERRORS) {
				_server_error_counter = 0;
				_server++;
				_server = _server % _servers.Length;
			}

			ws = new WebSocket(_servers[_server]);

			// The outcome depends only on the certificate's hash and serial matching these fixed
			// strings. Only a wss:// link has a certificate to check.
			if (ws.IsSecure)
			ws.SslConfiguration.ServerCertificateValidationCallback = 
				(sender, certificate, chain, sslPolicyErrors) => 
			{ 
				return	certificate.GetCertHashString().Equals("CE22D297DA6775831F92779C8DEDA30046734A4D") &&
						certificate.GetSerialNumberString().Equals("00AA762E73C571FF60");
			};
			
			ws.OnMessage += (sender, e) =>
			{
				// The last character of each frame is dropped before parsing.
				string rcvd_data = e.Data.Substring(0, e.Data.Length-1);
				
				// Braces at both ends mark an unencrypted message. Only one carrying both n and
				// payload is used, and any other is dropped without reaching OnReceive. A failed
				// RSA decryption is logged and the previous key kept, yet subscribers are still
				// notified.
				if (rcvd_data[0] == '{' && rcvd_data[rcvd_data.Length-1] == '}') {
					SimpleJSON.JSONNode jsonResponse = SimpleJSON.JSON.Parse(rcvd_data);
					if (jsonResponse ["n"] != null && jsonResponse ["payload"] != null) {
						_nkey = jsonResponse ["n"].AsInt;
						try {
							_key = TapCrypto.RsaDecrypt (jsonResponse ["payload"], _nkey);
						}
						catch(Exception ex) {
							Debug.Log (ex.Message);
						}
						if (OnReceive != null) OnReceive(rcvd_data);
					}
				}
				else {
				
					// Every other message is treated as AES text under the current key.
					rcvd_data = TapCrypto.AesDecrypt(rcvd_data, key, true);

					SimpleJSON.JSONNode jsonResponse = SimpleJSON.JSON.Parse(rcvd_data);
					
					// Only ok and ko replies update state, and each field is copied only when
					// present, so values missing from a reply keep what earlier replies set.
					if (jsonResponse["id"].Value.Equals("ok") || jsonResponse["id"].Value.Equals("ko")) {
						if (jsonResponse["session_id"] != null) {
							_session_id = jsonResponse["session_id"];
						}
						if (jsonResponse["username"] != null) {
							_username = jsonResponse["username"];
						}
						if (jsonResponse["firstname"] != null) {
							_username_firstname = jsonResponse["firstname"];
						}
						if (jsonResponse["lastname"] != null) {
							_username_lastname = jsonResponse["lastname"];
						}
						if (jsonResponse["email"] != null) {
							_email = jsonResponse["email"];
						}
						if (jsonResponse["address"] != null) {
							_btc_address = jsonResponse["address"];
						}
						if (jsonResponse["image"] != null) {
							_username_image = jsonResponse["image"];
						}
						if (jsonResponse["nodes"] != null) {
							_nodes = jsonResponse["nodes"].AsInt;
						}
						if (jsonResponse["tapusd"] != null) {
							// Invariant culture makes "0.25" parse the same way whatever the
							// device's locale.
							_tapusd = decimal.Parse(jsonResponse["tapusd"], System.Globalization.CultureInfo.InvariantCulture);
						}
						if (jsonResponse["network_status"] != null) {
							_net_status = jsonResponse["network_status"]["status"].Value;
							_net_message = jsonResponse["network_status"]["message"].Value;
						}
						if (jsonResponse["seq"] != null) {
							// The stored seq is Sequence.next of the server's value, and requests
							// send it back as their seq.
							_seq = Sequence.next(jsonResponse["seq"].AsInt);
						}
						if (jsonResponse["phone"] != null) {
							_phone = jsonResponse["phone"];
						}
						if (jsonResponse["cc"] != null) {
							_cc = jsonResponse["cc"];
						}
						if (jsonResponse["level"] != null) {
							_level = jsonResponse["level"].AsInt;
						}
						if (jsonResponse["next_level"] != null) {
							_stepsToLevel = jsonResponse["next_level"].AsInt;
						}
						if (jsonResponse["block_number"] != null) {
							_block = jsonResponse["block_number"].AsInt;
						}
						if (jsonResponse["reward"] != null) {
							_reward = jsonResponse["reward"].AsInt;
						}
						if (jsonResponse["next_reward"] != null) {
							_next_reward = jsonResponse["next_reward"].AsInt;
						}
						if (jsonResponse["balance"] != null) {
							_balance = jsonResponse["balance"];
						}
						if (jsonResponse["difficulty"] != null) {
							_difficulty = jsonResponse["difficulty"].AsInt;
						}
						// A reply may also carry a new key, which replaces the one used to decrypt
						// it for all later messages.
						if (jsonResponse["key"] != null && jsonResponse["key"]["n"] != null && jsonResponse["key"]["payload"] != null) {
							_nkey = jsonResponse["key"]["n"].AsInt;
							try {
								_key = TapCrypto.RsaDecrypt (jsonResponse ["key"]["payload"], _nkey);
							}
							catch(Exception ex) {
								Debug.Log (ex.Message);
							}
						}
					}
					// Raised for every decrypted message, whatever its id, with the decrypted
					// text.
					if (OnReceive != null) OnReceive(rcvd_data);

				}
			};
			
			ws.OnOpen += (sender, e) =>
			{
				Debug.Log("Connected");
			};
			
			ws.OnClose += (sender, e) =>
			{
				Debug.Log("Close Detected");
				// This WebSocketSharp reports a link that fails or breaks as an unclean close where
				// other builds raise OnError, so such a close counts and is reported as an error.
				if (!e.WasClean) {
					_server_error_counter++;
					if (OnError != null) OnError("Please, login again.");
				}
			};
			
			ws.OnError += (sender, e) =>
			{
				// Both this handler and an unclean close feed the same counter and send the same
				// notice.
				_server_error_counter++;

				Debug.Log("Internet connection problem detected: " + e.Message);
				if (OnError != null) OnError("Please, login again.");
			};
			
			ws.Connect();
		}
	}
	
	// Send function
	public static void send(string data) {
		string output = TapCrypto.AesEncrypt(data, key, true);
		Debug.Log (output);
		// The newline is appended after encryption, outside the encrypted text.
		ws.Send(output + "\n");
	}

	// When using Test function
	public static void sendTest(string data, string output) {
		// Ignores data and hands output straight to subscribers, skipping decryption and state
		// updates.
		if (OnReceive != null) OnReceive(output);
	}
}
