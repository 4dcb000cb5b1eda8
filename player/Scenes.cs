// The player's scenes: each is built in code as the scene file would hold it, with the scripts'
// public fields and the buttons wired as the editor would.
using System;
using System.Linq;
using Endgame;
using Examples;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Builds each scene in code and registers its builder under the scene's name.
/// </summary>
public static class Scenes
{
	/// <summary>What a drag of the scene's scroll view does with the new position.</summary>
	public static Action<float> Scroll;
	static Transform canvas;

	static GameObject Make(string name, Transform parent = null)
	{
		GameObject go = new GameObject(name);
		// An object with no parent goes under the canvas of the scene being built, so every
		// builder calls Common first.
		go.transform.SetParent(parent ?? canvas);
		return go;
	}

	static T Add<T>(string name, Transform parent = null) where T : Component { return Make(name, parent).AddComponent<T>(); }

	static Text Label(string name, string text, Transform parent = null)
	{
		Text label = Add<Text>(name, parent);
		label.text = text;
		return label;
	}

	static Button ButtonTo(string name, string label, UnityAction onClick, Transform parent = null)
	{
		Button button = Add<Button>(name, parent);
		// The label is the button's first Text child, which the player prints in a box: "OK" gets
		// a child named "OKLabel".
		Label(name + "Label", label, button.transform);
		// A null action leaves the button unwired, as the box's buttons stay until a builder such
		// as Settings wires them.
		if (onClick != null) button.onClick.AddListener(onClick);
		return button;
	}

	static GameObject Asset(GameObject go)
	{
		// The template is detached from the canvas before it becomes a prefab for the scene's
		// list.
		go.transform.SetParent(null);
		return Host.Prefab(go);
	}

	static void Fields(params string[] names) { foreach (string name in names) Add<InputField>(name); }

	// Every scene has a canvas with the message box and the loading overlay.
	static ModalPanel Common()
	{
		// Scroll is cleared on every load, so a scene with no scroll view answers "Nothing scrolls
		// here" instead of driving the previous scene's objects.
		Scroll = null;
		// Each load gets a fresh canvas, which Make uses as the default parent.
		canvas = new GameObject("Canvas").transform;
		ModalPanel modal = Add<ModalPanel>("ModalPanel");
		modal.gameObject.AddComponent<bringToFront>();
		modal.modalPanelObject = Make("Box", modal.transform);
		Transform box = modal.modalPanelObject.transform;
		modal.titleText = Label("BoxTitle", "", box);
		modal.messageText = Label("BoxMessage", "", box);
		modal.okButton = ButtonTo("OK", "OK", null, box);
		// These are Answer1 to Answer4, with no labels.
		modal.answerButtons = Enumerable.Range(1, 4).Select(i => ButtonTo("Answer" + i, "", null, box)).ToArray();
		// The box starts hidden, because the player prints it only while this object is active.
		modal.modalPanelObject.SetActive(false);
		LoadingPanel loading = Add<LoadingPanel>("LoadingPanel");
		loading.gameObject.AddComponent<bringToFront>();
		loading.loadingPanelObject = Label("Loading", "Loading...", loading.transform).gameObject;
		// The overlay starts hidden, because Settle keeps running frames, for up to 10 s, only
		// while this object is active.
		loading.loadingPanelObject.SetActive(false);
		return modal;
	}

	static GameObject MenuButtons(exchangeScene exchange, Transform parent)
	{
		GameObject buttons = Make("MenuButtons", parent);
		ButtonTo("HomeButton", "Home", exchange.homeClick, buttons.transform);
		ButtonTo("TransactionsButton", "Transactions", exchange.transactionsClick, buttons.transform);
		ButtonTo("PaymentsButton", "Payments", exchange.paymentsClick, buttons.transform);
		ButtonTo("ExchangeButton", "Exchange", exchange.exchangeClick, buttons.transform);
		ButtonTo("SettingsButton", "Settings", exchange.settingsClick, buttons.transform);
		return buttons;
	}

	static Transform Menu()
	{
		MainMenuFields menu = Add<MainMenuFields>("menuPanel");
		// The exchangeScene added here supplies the click handlers for the menu buttons.
		menu.menuButtons = MenuButtons(menu.gameObject.AddComponent<exchangeScene>(), menu.transform);
		// The menu buttons start hidden, so press and show skip them until a script activates
		// them.
		menu.menuButtons.SetActive(false);
		return menu.transform;
	}

	public static void Register()
	{
		Host.RegisterScene("Main", () => { Common(); Add<mainScene>("Main"); });
		Host.RegisterScene("Login", () => {
			Common();
			Fields("Username", "Password");
			Add<SwipeDetector>("SwipeDetector");
			Add<loginScene>("Login");
		});
		Host.RegisterScene("Signup_1", () => { Common(); Fields("Firstname", "Lastname", "Username"); Add<SignUp_1Scene>("SignUp"); });
		Host.RegisterScene("SignUp_2", () => { Common(); Fields("Email", "Password"); Add<SignUp_2Scene>("SignUp"); });
		Host.RegisterScene("SignUp_3", () => { Common(); Fields("Phone", "Prefix"); Add<SignUp_3Scene>("SignUp"); });
		Host.RegisterScene("SignUp_4", () => { Common(); Fields("ConfirmationCode"); Add<SignUp_4Scene>("SignUp"); });
		Host.RegisterScene("Home", Home);
		Host.RegisterScene("Payments", () => {
			Common();
			Label("CurrentBalanceText", "");
			Add<Animator>("MainPanel");
			Fields("Username", "Amount");
			// OptionalMessage hangs under Amount, so Amount must already exist when Find runs.
			Add<InputField>("OptionalMessage", GameObject.Find("Amount").transform);
			Add<paymentsScene>("Payments").menuPanel = Menu();
		});
		Host.RegisterScene("Transactions", Transactions);
		Host.RegisterScene("Receive", () => {
			Common();
			foreach (string name in new[] { "Username", "Email", "BTCAddress", "Profile" }) Add<InputField>(name).gameObject.AddComponent<InputFieldNoChars>();
			Add<receiveScene>("Receive").menuPanel = Menu();
		});
		Host.RegisterScene("Settings", () => {
			ModalPanel modal = Common();
			settingsScene settings = Add<settingsScene>("Settings");
			settings.menuPanel = Menu();
			// Only the first three answer buttons get handlers, and the fourth stays unwired.
			modal.answerButtons[0].onClick.AddListener(settings.OnHappyClick);
			modal.answerButtons[1].onClick.AddListener(settings.OnConfusedClick);
			modal.answerButtons[2].onClick.AddListener(settings.OnUnhappyClick);
		});
		Host.RegisterScene("Exchange", () => { Common(); exchangeScene exchange = Add<exchangeScene>("Exchange"); MenuButtons(exchange, exchange.transform); });
		Host.RegisterScene("test", () => { Common(); Add<test>("Echo").text = Label("EchoText", ""); });
		Host.RegisterScene("TransactionsListView", TransactionsList);
		Host.RegisterScene("AmountSlider", () => {
			Common();
			AmountSlider slider = Add<AmountSlider>("AmountSlider");
			slider.AmountLabel = Label("AmountLabel", "0");
			slider.AmountScrollBar = Add<Scrollbar>("AmountScrollBar");
			// The bar takes the new value before the handler runs, so the handler reads it there,
			// as it would after a drag.
			Scroll = value => {
				slider.AmountScrollBar.value = value;
				slider.OnScrollValueChanged(value);
			};
		});
	}

	static void Home()
	{
		Common();
		GameObject panel = Make("MainPanel");
		// 540 and 960 are half of the 1080 by 1920 size set below.
		panel.transform.localPosition = new Vector3(540f, 960f, 0f);
		((RectTransform)panel.transform).sizeDelta = new Vector2(1080f, 1920f);
		panel.AddComponent<Camera>();
		panel.AddComponent<Animator>();
		Add<Image>("NetStatusPanel");
		Add<TextUnicode>("NetStatusIconText");
		foreach (string name in new[] { "NetStatusMessageText", "UsernameText", "BalanceText", "BlockProgress", "BlockPercentage", "LevelProgress", "LevelPercentage",
				"LevelValueText", "BlockValueText", "DifficultyValueText", "RewardValueText", "NodesValueText", "NetStatusValueText", "TapsSecValueText" })
			Label(name, "");
		Add<Scrollbar>("MiningBar");
		Add<Scrollbar>("LevelBar");
		Add<homeScene>("Home").menuPanel = Menu();
	}

	static void Transactions()
	{
		Common();
		RectTransform content = (RectTransform)Make("Content").transform;
		((RectTransform)Make("PageUpPanel").transform).sizeDelta = new Vector2(1080f, 150f);
		Label("CurrentBalanceText", "");
		GameObject list = Make("TransactionList");
		ScrollList scroll = list.AddComponent<ScrollList>();
		scroll.contentPanel = content;

		GameObject row = Make("ItemButton");
		ItemButton item = row.AddComponent<ItemButton>();
		item.itemButton = row.AddComponent<Button>();
		item.monthText = Label("Month", "", row.transform);
		item.dayText = Label("Day", "", row.transform);
		item.titleText = Label("Title", "", row.transform);
		item.tofromText = Label("ToFrom", "", row.transform);
		item.amountTapsText = Label("AmountTaps", "", row.transform);
		item.amountDollarsText = Label("AmountDollars", "", row.transform);
		item.pendingIcon = Add<TextUnicode>("Pending", row.transform);
		item.pendingIcon.text = "\uF017";
		scroll.itemButton = Asset(row);
		GameObject info = Make("ItemInfo");
		Label("InfoText", "", info.transform);
		scroll.itemInfo = Asset(info);

		scroll.detailPanel = Add<Animator>("DetailPanel");
		TransDetailFields details = scroll.detailPanel.gameObject.AddComponent<TransDetailFields>();
		details.detailFields = Make("DetailFields", scroll.detailPanel.transform);
		Transform fields = details.detailFields.transform;
		scroll.monthText = Label("DetailMonth", "", fields);
		scroll.dayText = Label("DetailDay", "", fields);
		scroll.titleText = Label("DetailTitle", "", fields);
		scroll.pendingIcon = Label("DetailPending", "\uF017", fields);
		scroll.tofromUsernameText = Label("DetailToFrom", "", fields);
		scroll.amountTapsText = Label("DetailAmountTaps", "", fields);
		scroll.amountDollarsText = Label("DetailAmountDollars", "", fields);
		scroll.messageText = Label("DetailMessage", "", fields);
		scroll.pendingMessageIcon = Add<TextUnicode>("DetailStatusIcon", fields);
		scroll.pendingMessage = Label("DetailStatus", "", fields);
		scroll.dateText = Label("DetailDate", "", fields);
		ButtonTo("CloseDetails", "Close", details.transDetailsClick, fields);
		// The details start hidden, so show lists none of the detail labels until a script
		// activates them.
		details.detailFields.SetActive(false);

		transactionsScene scene = list.AddComponent<transactionsScene>();
		scene.limit = 10;
		scene.menuPanel = Menu();
		// The layout gives each row of the content 100 units.
		Scroll = y => {
			content.localPosition = new Vector3(0f, y, 0f);
			// The content grows with its rows: 25 rows make it 1080 by 2500.
			content.sizeDelta = new Vector2(1080f, content.childCount * 100f);
			// The handler is called after the content is moved and resized, so the scene sees
			// both.
			scene.onScrollRectChange(new Vector2(0f, y));
		};
	}

	static void TransactionsList()
	{
		Common();
		TransactionsListView view = Add<TransactionsListView>("TransactionsListView");
		view.ListView = Add<ListView>("ListView");
		GameObject row = Make("ListItem");
		// Amount goes in the first column, Username above Date in the second, and Comments in the
		// third.
		Label("Amount", "", Make("ColumnPanel1", row.transform).transform);
		Transform column = Make("ColumnPanel2", row.transform).transform;
		Label("Username", "", Make("RowPanel1", column).transform);
		Label("Date", "", Make("RowPanel2", column).transform);
		Label("Comments", "", Make("ColumnPanel3", row.transform).transform);
		view.ListItemPrefab = Asset(row);
		TwoFields twoFields = Add<TwoFields>("TwoTexts");
		twoFields.textField_1 = Label("Field1", "", twoFields.transform);
		twoFields.textField_2 = Label("Field2", "", twoFields.transform);
	}
}
