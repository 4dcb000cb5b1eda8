using System;
using System.Globalization;
using System.Linq;
using Endgame;
using SimpleJSON;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>One test a job of the app, through the player's scenes and the server stand-in.</summary>
public class JobTests
{
	[Fact]
	public void StartConnectsStartsServicesAndOpensHelpSignUpAndLogin()
	{
		string printed = Play.Run("scene Main");
		Assert.Contains("[facebook] app activated", printed);
		Assert.Contains("[ads] started", printed);
		Assert.Contains("setFlags(2048, 2048)", printed);
		Assert.NotEmpty(VeldetoManager.device_id);
		Assert.NotNull(VeldetoManager.key);
		// The Help dialog stays open between Run calls, so the next answer command reaches it.
		Assert.Contains("[dialog] Help", Play.Run("click helpClick"));
		Assert.Contains("[open] http://help.veldeto.example", Play.Run("answer yes"));
		Play.Run("click signupClick");
		Assert.Equal("Signup_1", Host.sceneName);
		// Main is loaded again because the sign-up click above left it.
		Play.Run("scene Main", "click loginClick");
		Assert.Equal("Login", Host.sceneName);
	}

	[Fact]
	public void LoginOpensHomeOrShowsTheServersRefusal()
	{
		Play.Login("lena");
		Assert.Equal("@lena", Play.Text("UsernameText"));
		Assert.Contains("[box] Login Failed: Wrong username or password.", Play.Run("scene Login", "type Username lena", "type Password nope", "click loginClick"));
		Assert.Equal("Login", Host.sceneName);
		Assert.Contains("[open] https://miner-app.example/users/password/new", Play.Run("click OnForgotPasswordClick"));
		// A swipe from x 900 to x 100 at one height, a move to the left, takes Login back to Main.
		Play.Run("swipe 900 900 100 900");
		Assert.Equal("Main", Host.sceneName);
	}

	[Fact]
	public void SignUpTakesFourStepsToHome()
	{
		string code = Play.SignUpToCode("sam");
		Assert.Equal("SignUp_4", Host.sceneName);
		// A code of 1, not the texted one, is refused.
		Assert.Contains("[box] Sign Up Failed: Wrong confirmation code.", Play.Run("type ConfirmationCode 1", "click signUp"));
		Play.Run("type ConfirmationCode " + code, "click signUp");
		Assert.Equal("Home", Host.sceneName);
		Assert.Equal("@sam", Play.Text("UsernameText"));
		Assert.Contains("[box] Sign Up Failed: Username @sam is already taken.", Play.Run("scene Signup_1", "type Username sam", "click signupClick"));
		Assert.Equal("Signup_1", Host.sceneName);
		Play.Run("scene SignUp_2", "click backClick");
		Assert.Equal("Signup_1", Host.sceneName);
		Assert.Contains("[open] http://help.example/article/4-terms-of-service", Play.Run("click OnTermsOfServiceClick"));
		Play.Run("scene SignUp_3");
		Assert.Equal("44", Play.Text("Prefix"));
	}

	[Fact]
	public void HomeTapsFillTheBlockAndMineItAfterTheAd()
	{
		Play.Login("mia");
		int block = VeldetoManager.block;
		// The last number counts the taps; six taps, more than the difficulty of 5 set in Play,
		// fill the block and raise the Earn Rewards dialog.
		Assert.Contains("[dialog] Earn Rewards", Play.Run("tap 540 960 6"));
		// Answering no mines nothing, so six more taps raise the same dialog again.
		Play.Run("answer no");
		Assert.Contains("[dialog] Earn Rewards", Play.Run("tap 540 960 6"));
		string printed = Play.Run("answer yes");
		Assert.Contains("[ads] ", printed);
		// Only the yes mines: the block number rises by one and the balance reads 1.000.
		Assert.Contains("[box] Reward: You have earned 1.000 Taps Reward", printed);
		Assert.Equal((block + 1).ToString(), Play.Text("BlockValueText"));
		Assert.Equal("1.000 TAP", Play.Text("BalanceText"));
		Assert.Equal(" Congratulations!!! Level UP!!", Play.Text("NetStatusMessageText"));
		// Over a second of frames passes before three taps, which are 3 of the 5 the block needs:
		// 3/5 = 60 %.
		Play.Run("press OK", "wait 1.1", "tap 540 960 3");
		Assert.Equal("60 %", Play.Text("BlockPercentage"));
		Assert.Equal("3", Play.Text("TapsSecValueText"));
		Play.Run("click onMenuClick");
		Assert.NotNull(GameObject.Find("HomeButton"));
	}

	[Fact]
	public void PaymentsRefuseOnTheSpotThenSendAfterTheQuestion()
	{
		Play.Login("pia");
		// pia exists only to receive; pat, logged in last, mines 1.000 to send from.
		Play.Login("pat");
		Play.Mine();
		Play.Run("scene Payments");
		// An empty name is refused before any question or request.
		Assert.Contains("Destination username can't be empty.", Play.Run("click sendClick"));
		Play.Run("press OK", "type Username pat");
		// An empty amount falls back to 0.001, which is written back into the field.
		Assert.Contains("Setting default value of 0.001 Taps", Play.Run("click sendClick"));
		Assert.Equal("0.001", Play.Text("Amount"));
		Assert.Contains("cannot be the same", Play.Run("press OK", "type Username pat", "type Amount 1", "click sendClick"));
		// An unknown name passes the local checks and is refused by the server only after the
		// player confirms.
		Assert.Contains("[box] Send Taps Failed: There is no user @nobody.", Play.Run("press OK", "type Username nobody", "click sendClick", "answer yes"));
		Assert.Contains("[dialog] Send Taps: You are about to send 0.500 Taps to @pia", Play.Run("press OK", "type Username pia", "type Amount 0.5", "click sendClick"));
		Assert.Contains("[box] Send Taps: 0.500 Taps has been sent to @pia", Play.Run("answer yes"));
		Assert.Equal("Home", Host.sceneName);
		// Sending 0.500 of 1.000 leaves 0.500 and returns to Home.
		Assert.Equal("0.500 TAP", Play.Text("BalanceText"));
		Assert.Contains("showOptionalMessage", Play.Run("scene Payments", "click optinalMessageClick"));

		// Where the decimal mark is a comma, the amount still goes out in thousandths and the
		// server's dotted rate reads the same.
		CultureInfo culture = CultureInfo.CurrentCulture;
		// German formatting uses a comma as the decimal mark; it is set for this thread and as the
		// default for other threads.
		CultureInfo.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
		try {
			// Still on Payments, 0,25 is read as a quarter and reported as 0.250, and the rate
			// sent as 0.05 still parses to 0.05.
			Assert.Contains("[box] Send Taps: 0.250 Taps has been sent to @pia", Play.Run("type Username pia", "type Amount 0,25", "click sendClick", "answer yes"));
			Assert.Equal(0.05m, VeldetoManager.tapusd);
		} finally {
			// Both cultures are put back so later tests parse as before.
			CultureInfo.CurrentCulture = culture;
			CultureInfo.DefaultThreadCurrentCulture = null;
		}
	}

	[Fact]
	public void TransactionsListPagesAndOpenDetails()
	{
		Play.Login("lena");
		Play.Login("tia");
		for (int i = 0; i < 3; i++) Play.Mine();
		// tia mines three rewards of 1.000 and sends 0.25 of them to lena.
		Play.Run("scene Payments", "type Username lena", "type Amount 0.25", "click sendClick", "answer yes", "scene Transactions");
		Assert.Equal(new[] { "TODAY" }, Headers());
		// Newest first: the send, then the three rewards, all under today's single header.
		Assert.Equal(new[] { "-0.250 TAP", "+1.000 TAP", "+1.000 TAP", "+1.000 TAP" }, Rows().Select(r => r.amountTapsText.text));
		// Dollars are taps times the rate: 0.25 × 0.05 = 0.0125, signed like the taps.
		Assert.Equal("-0.0125 USD", Rows()[0].amountDollarsText.text);
		// The send is still pending; mined rewards are not.
		Assert.True(Rows()[0].pendingIcon.gameObject.activeSelf);
		Assert.False(Rows()[1].pendingIcon.gameObject.activeSelf);
		Play.Run("press ItemButton(Clone) 1");
		Assert.Equal("To @lena", Play.Text("DetailToFrom"));
		Assert.Equal("Transaction pending", Play.Text("DetailStatus"));
		Play.Run("press CloseDetails");
		// A drag past the end asks for the page after the first ten; none come, so the rows stay
		// four.
		Assert.Contains("\"skip\":10", Play.Run("scroll 2000"));
		Assert.Equal(4, Rows().Length);
		// A further drag sends no transactions request, while a drag the other way asks again from
		// the start.
		Assert.DoesNotContain("\"transactions\"", Play.Run("scroll 4000"));
		Assert.Contains("\"skip\":0", Play.Run("scroll -500"));

		// With the link down, a drag past the end brings it back and asks for the next page once.
		Play.Server.Stop();
		Play.Server.Start(Play.Port, 1234);
		// These drags call Scenes directly, outside Run, so the request they lead to is looked for
		// in what the following frames print.
		Scenes.Scroll(2000);
		Scenes.Scroll(2000);
		Assert.Contains("\"skip\":10", Play.Run("wait 0.3"));
	}

	/// <summary>
	/// Rows under inactive objects are left out, since GetComponentsInChildren skips them.
	/// </summary>
	static ItemButton[] Rows() { return GameObject.Find("Content").GetComponentsInChildren<ItemButton>(); }
	static string[] Headers() { return GameObject.Find("Content").GetComponentsInChildren<Text>().Where(t => t.name == "InfoText").Select(t => t.text).ToArray(); }

	[Fact]
	public void ReceiveShowsTheAccountAndKeepsIt()
	{
		Play.Login("rex");
		Play.Run("scene Receive", "type Email someone@else", "type Username x");
		Assert.Equal("rex@example.com", Play.Text("Email"));
		Assert.Equal("rex", Play.Text("Username"));
		Assert.Equal("http://veldeto.example/rex", Play.Text("Profile"));
		Assert.Equal(VeldetoManager.btcAddress, Play.Text("BTCAddress"));
		Assert.Contains("[open] http://veldeto.example/rex", Play.Run("click onPublicProfileClick"));
	}

	[Fact]
	public void SettingsOpenAddressesAndAskForFeedback()
	{
		Play.Run("scene Settings");
		Assert.Contains("[open] https://vendor.example/earn", Play.Run("click OnEarnClick"));
		Assert.Contains("[open] http://help.vendor.example/category/23-exchange", Play.Run("click OnExchangeClick"));
		Assert.Contains("[Answer1: Happy] [Answer2: Confused] [Answer3: Unhappy] [Answer4: Cancel]", Play.Run("click feedbackClick"));
		// Happy opens nothing and closes the box; Confused opens help and Unhappy opens a mail.
		Assert.DoesNotContain("[open]", Play.Run("press Answer1"));
		Assert.Null(GameObject.Find("Box"));
		Assert.Contains("[open] http://help.vendor.example", Play.Run("click feedbackClick", "press Answer2"));
		Assert.Contains("[open] mailto:info@vendor.example?subject=Feedback", Play.Run("click feedbackClick", "press Answer3"));
		Assert.Contains("[ads] mediation test suite", Play.Run("click showMediationTestSuite"));
	}

	[Fact]
	public void MenuAndExchangeButtonsOpenTheirScenes()
	{
		Play.Run("scene Settings", "click onMenuClick", "press PaymentsButton");
		Assert.Equal("Payments", Host.sceneName);
		Play.Run("scene Exchange");
		foreach (string scene in new[] { "Transactions", "Exchange", "Settings", "Home" }) {
			Play.Run("scene Exchange", "press " + scene + "Button");
			Assert.Equal(scene, Host.sceneName);
		}
	}

	[Fact]
	public void EchoScreenAddsEachAnswer()
	{
		string echo = "{\"id\":\"echo\",\"arg\":\"lalala\"}\r\n";
		Play.Run("scene test", "click OnClick");
		// The echoes come over the socket, so frames run until both copies are in, for five
		// seconds at most.
		Play.Until(() => Play.Text("EchoText") == echo + echo);
		Assert.Equal(echo + echo, Play.Text("EchoText"));
	}

	[Fact]
	public void TransactionsListViewShowsSortsAndCyclesWidths()
	{
		VeldetoManager.username = "ann";
		Play.Run("scene TransactionsListView");
		string day = DateTime.Now.AddDays(-2).ToString("yyyy-MM-dd HH:mm:ss");
		// Amounts are thousandths: 1500 to ann reads 1.500, and 250 to bob reads as the sent
		// -0.250.
		Play.Run("click AddData {\"txs\":[{\"date\":\"" + day + "\",\"to\":\"ann\",\"amount\":\"1500\",\"comments\":\"hi\"},{\"date\":\"" + day + "\",\"to\":\"bob\",\"amount\":\"250\",\"comments\":\"\"}]}");
		Assert.Equal(new[] { "1.500", "-0.250" }, Amounts().Select(a => a.text));
		Assert.Equal(new Color32(77, 140, 28, 255), Amounts()[0].color);
		Assert.Equal("2 days ago", Play.Text("Date"));
		// The TAPS header sorts by amount, -0.250 first, and a second press reverses it.
		Play.Run("press TAPS");
		Assert.Equal(new[] { "-0.250", "1.500" }, Amounts().Select(a => a.text));
		Play.Run("press TAPS");
		Assert.Equal(new[] { "1.500", "-0.250" }, Amounts().Select(a => a.text));
		ListView listView = GameObject.Find("ListView").GetComponent<ListView>();
		Assert.Equal(801, listView.Columns[0].Width);
		// After the click mode is switched, pressing TAPS sets the first column's width from 801
		// to 0 and leaves the order alone.
		Play.Run("click OnToggleColumnClickModeButtonClicked", "press TAPS");
		Assert.Equal(0, listView.Columns[0].Width);
		Assert.Equal(new[] { "1.500", "-0.250" }, Amounts().Select(a => a.text));
	}

	static Text[] Amounts() { return GameObject.Find("Rows").GetComponentsInChildren<Text>().Where(t => t.name == "Amount").ToArray(); }

	[Fact]
	public void SmallPartsWork()
	{
		Play.Run("scene AmountSlider", "scroll 0.57");
		Assert.Equal("5", Play.Text("AmountLabel"));
		Play.Run("scene TransactionsListView", "click field1Text hello");
		Assert.Equal("hello", Play.Text("Field1"));
		// The loading panel is the Canvas's last child, which in Unity's UI draws over its
		// siblings.
		Assert.Equal("LoadingPanel", GameObject.Find("Canvas").transform.GetChild(GameObject.Find("Canvas").transform.childCount - 1).name);

		int pressed = 0;
		CustomButton header = GameObject.Find("TAPS").GetComponent<CustomButton>();
		// A new event replaces whatever the scene attached, so only the counter listens.
		header.onPointerDown = new CustomButton.PointerDownEvent();
		header.onPointerDown.AddListener(() => pressed++);
		header.OnPointerDown(new PointerEventData());
		Assert.Equal(1, pressed);

		ListView listView = GameObject.Find("ListView").GetComponent<ListView>();
		Selectable selectable = listView.GetComponent<Selectable>();
		Assert.Null(selectable.FindSelectableOnDown());
		listView.Items.Add(new ListViewItem(new[] { "1.000", "ann", "now", "" }));
		listView.Items.Add(new ListViewItem(new[] { "2.000", "ann", "now", "" }));
		// With two rows and the list selected, nothing lies above and down stays on the list
		// itself.
		selectable.OnSelect(null);
		Assert.Null(selectable.FindSelectableOnUp());
		Assert.Same(selectable, selectable.FindSelectableOnDown());
	}
}
