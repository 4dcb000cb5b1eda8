using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;
using WebSocketSharp;
using WebSocketSharp.Server;
using Xunit;

/// <summary>The rules the jobs rest on.</summary>
public class RuleTests
{
	[Fact]
	public void TapCryptoReadsTheServersKeyFrameAndFrames()
	{
		string key;
		JSONNode frame = JSON.Parse(GameServer.KeyFrame(out key));
		// The frame's payload and n field decrypt to the key KeyFrame handed out.
		Assert.Equal(key, TapCrypto.RsaDecrypt((string)frame["payload"], frame["n"].AsInt));
		Assert.Equal("{\"id\":\"ok\"}", TapCrypto.AesDecrypt(GameServer.Encrypt("{\"id\":\"ok\"}", key), key, true));
		// Sealing the same text twice gives different results, so something random goes into each.
		Assert.NotEqual(TapCrypto.AesEncrypt("same", key, true), TapCrypto.AesEncrypt("same", key, true));

		// Without hashing, the key text's own bytes are the AES key.
		string rawKey = "0123456789abcdef0123456789abcdef";
		// The output is the 16-byte IV followed by the CBC ciphertext; the 32 characters give 32
		// UTF-8 bytes, an AES-256 key.
		byte[] sealedText = Convert.FromBase64String(TapCrypto.AesEncrypt("plain", rawKey, false));
		using (Aes aes = Aes.Create()) {
			aes.Key = Encoding.UTF8.GetBytes(rawKey);
			Assert.Equal("plain", Encoding.UTF8.GetString(aes.DecryptCbc(sealedText.AsSpan(16), sealedText.AsSpan(0, 16))));
		}
		// Decrypting with another key is expected to throw a CryptographicException or a type
		// derived from it.
		Assert.ThrowsAny<CryptographicException>(() => TapCrypto.AesDecrypt(GameServer.Encrypt("x", key), rawKey, true));
	}

	[Fact]
	public void GameDataSaysHowLongAgoInItsLargestUnit()
	{
		DateTime now = DateTime.Now;
		// Each case rounds down in its largest unit: 90 s is one whole minute, 3.5 h is three
		// hours, 155 days is five months, and 800 days is two years.
		Assert.Equal("just now", GameData.RelativeDateTimeCount(now.AddSeconds(-20)));
		Assert.Equal("1 minute ago", GameData.RelativeDateTimeCount(now.AddSeconds(-90)));
		Assert.Equal("3 hours ago", GameData.RelativeDateTimeCount(now.AddHours(-3.5)));
		Assert.Equal("2 days ago", GameData.RelativeDateTimeCount(now.AddDays(-2)));
		Assert.Equal("5 months ago", GameData.RelativeDateTimeCount(now.AddDays(-155)));
		Assert.Equal("2 years ago", GameData.RelativeDateTimeCount(now.AddDays(-800)));
	}

	[Fact]
	public void SwipeDetectorTellsTheLongerAxisAndIgnoresShortMoves()
	{
		Play.Run("scene Login");
		List<SwipeType> swipes = new List<SwipeType>();
		SwipeDetector.Instance.OnSwipeEvent += swipes.Add;
		// By the larger axis: 800 across and 100 up is RIGHT; 50 across and 800 up is UP; 800 down
		// is DOWN; a move of 50 and 40 is too short and is ignored.
		Play.Run("swipe 100 500 900 600", "swipe 500 100 450 900", "swipe 500 900 500 100", "swipe 500 500 550 540");
		Assert.Equal(new[] { SwipeType.RIGHT, SwipeType.UP, SwipeType.DOWN }, swipes);
		Assert.Equal("Login", Host.sceneName);
	}

	[Fact]
	public void ScrollListGroupsByDateOnceEachAndSignsByDirection()
	{
		Play.Run("scene Transactions");
		VeldetoManager.username = "ann";
		string old = DateTime.Now.AddYears(-2).ToString("yyyy-MM-dd HH:mm:ss");
		GameObject.Find("TransactionList").GetComponent<ScrollList>().PopulateList(JSON.Parse("{\"txs\":[" +
			"{\"date\":\"" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\",\"to\":\"ann\",\"from\":\"bob\",\"amount\":\"1500\",\"status\":\"COMPLETED\"}," +
			"{\"date\":\"" + old + "\",\"to\":\"bob\",\"from\":\"ann\",\"amount\":\"250\",\"status\":\"PENDING\"}," +
			"{\"date\":\"not a date\",\"to\":\"bob\",\"from\":\"ann\",\"amount\":\"1\"}]}"));
		Transform content = GameObject.Find("Content").transform;
		string[] headers = content.Cast<Transform>().Where(t => t.name == "ItemInfo(Clone)").Select(t => t.GetComponentsInChildren<Text>()[0].text).ToArray();
		// Each group gets one header; the unreadable date joins LAST YEARS, whose header is third
		// from the end, before the last two rows.
		Assert.Equal(new[] { "TODAY", "LAST YEARS" }, headers);
		Assert.Equal("ItemInfo(Clone)", content.GetChild(content.childCount - 3).name);
		ItemButton[] rows = content.GetComponentsInChildren<ItemButton>().Skip(content.GetComponentsInChildren<ItemButton>().Length - 3).ToArray();
		Assert.Equal(new[] { "From @bob", "To @bob", "To @bob" }, rows.Select(r => r.tofromText.text));
		// Amounts are thousandths signed by direction: 1500 received is +1.500, and 1 sent is
		// -0.001.
		Assert.Equal(new[] { "+1.500 TAP", "-0.250 TAP", "-0.001 TAP" }, rows.Select(r => r.amountTapsText.text));
		Assert.Equal(new Color32(15, 135, 15, 255), rows[0].amountTapsText.color);
		// COMPLETED hides the pending icon; PENDING and a missing status both show it.
		Assert.Equal(new[] { false, true, true }, rows.Select(r => r.pendingIcon.gameObject.activeSelf));
		Assert.Equal("JAN", rows[2].monthText.text);
	}

	// A server of the test's own, at the second place of the list, answering with frames it is given.
	class Peer : WebSocketBehavior
	{
		/// <summary>
		/// Each message takes the next reply; replies are built when sent, so they read Key as it
		/// is at that moment.
		/// </summary>
		public static readonly ConcurrentQueue<Func<string>> Replies = new ConcurrentQueue<Func<string>>();
		public static string Key;

		protected override void OnOpen()
		{
			string frame = GameServer.KeyFrame(out Key);
			System.Threading.Tasks.Task.Delay(50).ContinueWith(_ => Send(frame + "\n"));
		}

		protected override void OnMessage(MessageEventArgs e)
		{
			Func<string> reply;
			// With the queue empty, the peer stays silent.
			if (Replies.TryDequeue(out reply)) Send(reply() + "\n");
		}
	}

	static void Reply(string json) { Peer.Replies.Enqueue(() => GameServer.Encrypt(json, Peer.Key)); }

	/// <summary>
	/// Retries connect with 0.1 s of frames between tries until three more errors are counted, ten
	/// tries at most, then connects once more and runs frames until the manager's key changes,
	/// which marks a finished handshake.
	/// </summary>
	static void ConnectAfterThreeErrors(Func<int> errors)
	{
		string key = VeldetoManager.key;
		int before = errors();
		for (int i = 0; i < 10 && errors() < before + 3; i++) {
			VeldetoManager.connect();
			Play.Run("wait 0.1");
		}
		VeldetoManager.connect();
		Play.Until(() => VeldetoManager.key != key);
	}

	[Fact]
	public void ThreeErrorsMoveToTheNextServerAndRepliesFollowTheRules()
	{
		WebSocketServer peer = new WebSocketServer(IPAddress.Loopback, Play.PeerPort);
		peer.AddWebSocketService<Peer>("/api/1.0.0");
		peer.Start();
		int errors = 0;
		ConcurrentQueue<string> heard = new ConcurrentQueue<string>();
		VeldetoManager.OnErrorEvent countError = data => System.Threading.Interlocked.Increment(ref errors);
		VeldetoManager.OnReceiveEvent hear = heard.Enqueue;
		Play.Run("scene Main");
		VeldetoManager.OnError += countError;
		Play.Server.Stop();
		try {
			Assert.Contains("[box] Veldeto Session Lost: Please, login again.", Play.Run("wait 0.3", "scene Main"));
			Assert.Contains("[quit]", Play.Run("press OK"));
			Host.quit = false;
			ConnectAfterThreeErrors(() => errors);
			Assert.Equal(Peer.Key, VeldetoManager.key);

			VeldetoManager.OnReceive += hear;
			Peer.Replies.Enqueue(() => "{\"x\":1}");
			Reply("{\"id\":\"news\",\"balance\":\"999\"}");
			Reply("{\"id\":\"ko\",\"balance\":\"5\",\"error\":\"no\"}");
			Peer.Replies.Enqueue(() => {
				string newKey, frame = GameServer.KeyFrame(out newKey);
				string reply = GameServer.Encrypt("{\"id\":\"ok\",\"key\":" + frame + "}", Peer.Key);
				Peer.Key = newKey;
				return reply;
			});
			Reply("{\"id\":\"ok\",\"balance\":\"777\"}");
			// Trace: the plain frame is never heard; news is heard but its 999 is not taken; ko's
			// 5 is taken despite its error; the rekey frame swaps the key; 777, sealed with the
			// new key, is taken. Waiting for i heard replies lets each check see the reply before
			// it.
			for (int i = 0; i < 5; i++) {
				VeldetoManager.send("{}");
				Play.Until(() => heard.Count >= i);
				if (i == 1) Assert.NotEqual("999", VeldetoManager.balance);
				if (i == 2) Assert.Equal("5", VeldetoManager.balance);
			}
			Assert.Equal(new[] { "news", "ko", "ok", "ok" }, heard.Select(h => JSON.Parse(h)["id"].Value));
			Assert.Equal(Peer.Key, VeldetoManager.key);
			Assert.Equal("777", VeldetoManager.balance);
			VeldetoManager.sendTest("unused", "{\"id\":\"test\"}");
			Assert.Equal("{\"id\":\"test\"}", heard.Last());
			VeldetoManager.OnReceive -= hear;

			// Home draws the network status and the level bar from the reply's state.
			string state = "\"balance\":\"2500\",\"level\":4,\"next_level\":1,\"block_number\":12,\"next_reward\":1000,\"difficulty\":5,\"nodes\":3,\"tapusd\":\"0.05\"";
			Reply("{\"id\":\"ok\"," + state + ",\"network_status\":{\"status\":\"red\",\"message\":\"Network down\"}}");
			Assert.Contains("[ads] banner at the bottom", Play.Run("scene Home", "tap 540 960 6"));
			Assert.Equal("2.500 TAP", Play.Text("BalanceText"));
			Assert.Equal("75 %", Play.Text("LevelPercentage"));
			Assert.Equal("Network down", Play.Text("NetStatusMessageText"));
			Assert.Equal("\uF06A", Play.Text("NetStatusIconText"));
			Assert.Equal(0f, GameObject.Find("MiningBar").GetComponent<Scrollbar>().size);
			Reply("{\"id\":\"ok\"," + state + ",\"network_status\":{\"status\":\"orange\",\"message\":\"Slow\"}}");
			Play.Run("click getBalance", "tap 540 960 1");
			Assert.Equal(new Color32(255, 208, 0, 255), GameObject.Find("NetStatusPanel").GetComponent<Image>().color);
			// One tap against the difficulty of 5 is 1/5 = 20 %.
			Assert.Equal("20 %", Play.Text("BlockPercentage"));

			// An error while the transactions request waits leaves no handler of the scene behind.
			Peer.Replies.Enqueue(() => "not a frame");
			Assert.Contains("[box] VeldeTo Session Lost: Please, login again.", Play.Run("scene Transactions"));
			Play.Run("press OK");
			Reply("{\"id\":\"ok\"}");
			VeldetoManager.send("{}");
			// The reply after the lost session must reach no handler that still looks for the gone
			// scene's list.
			Assert.DoesNotContain("'TransactionList'", Play.Run("wait 0.3"));
		} finally {
			VeldetoManager.OnReceive -= hear;
			Play.Server.Start(Play.Port, 1234);
			peer.Stop();
			Play.Run("wait 0.3");
			ConnectAfterThreeErrors(() => errors);
			VeldetoManager.OnError -= countError;
		}
		Play.Login("rita");
	}
}
