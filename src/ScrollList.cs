/*
 * Builds a transaction history list in the UI from a JSON response, and shows one transaction's
 * details when its row is tapped. PopulateList walks the "txs" array and works out the direction
 * and pending state of each entry. It passes the raw fields to AddItemToScrollList, which
 * instantiates a row from the itemButton prefab, fills it in and parents it under contentPanel.
 * Before a row it may insert a one-time date header from the itemInfo prefab, tracked by five
 * flags that only go from false to true. Each row's click handler calls onTransItemClick, which
 * copies that row's texts into the detail panel fields.
 */
using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;
using System;

public class ScrollList : MonoBehaviour {

	public GameObject itemButton;
	public GameObject itemInfo;
	public Transform contentPanel;
	public Animator detailPanel;
	public Text monthText;
	public Text dayText;
	public Text titleText;
	public Text pendingIcon;
	public Text tofromUsernameText;
	public Text amountTapsText;
	public Text amountDollarsText;
	public Text messageText;
	public TextUnicode pendingMessageIcon;
	public Text pendingMessage;
	public Text dateText;

	/// <summary>
	/// Each flag records that its date bucket's header has been added. None is reset here, so a
	/// second PopulateList call adds no new header for a bucket already shown.
	/// </summary>
	private bool todayItemInfoShowed = false;
	private bool thisWeekItemInfoShowed = false;
	private bool thisMonthItemInfoShowed = false;
	private bool thisYearItemInfoShowed = false;
	private bool lastYearsItemInfoShowed = false;

	public void PopulateList(JSONNode jsResponse) {
		for(int i=0; i<jsResponse["txs"].Count; i++){

			string transToFromUsername;
			bool transPositiveAmount;
			bool transPendingStatus;

			// A transaction whose "to" equals the current username is incoming, so the
			// counterparty is the sender and the amount is positive. Any other entry is treated as
			// outgoing.
			string tempToFrom = jsResponse["txs"][i]["to"];
			if(tempToFrom == VeldetoManager.username){
				transToFromUsername = jsResponse["txs"][i]["from"];
				transPositiveAmount = true;
			} else {
				transToFromUsername = jsResponse["txs"][i]["to"];
				transPositiveAmount = false;
			}

			// Any status other than exactly "COMPLETED", including a missing one, marks the entry
			// as pending.
			string tempTransPending = jsResponse["txs"][i]["status"];
			if(tempTransPending == "COMPLETED"){
				transPendingStatus = false;
			} else {
				transPendingStatus = true;
			}

			AddItemToScrollList(jsResponse["txs"][i]["date"], jsResponse["txs"][i]["title"], transPositiveAmount, transToFromUsername, transPendingStatus, jsResponse["txs"][i]["amount"], jsResponse["txs"][i]["comments"]);
		}
	}

	void AddItemToScrollList(string transDate, string transTitle, bool amountPositive, string transToFromUsername, bool isPending, string transTapsAmount, string commentsMessage) {
		string addSymbol;

		GameObject newItem = Instantiate(itemButton);
		ItemButton button = newItem.GetComponent<ItemButton>();

		DateTime transDateTime;
		// If the date text can't be parsed, TryParse leaves DateTime.MinValue, so the row shows
		// that date and falls into the LAST YEARS bucket.
		DateTime.TryParse(transDate, out transDateTime);

		button.monthText.text = transDateTime.ToString("MMM").ToUpper();
		button.dayText.text = transDateTime.ToString("dd");
		button.titleText.text = transTitle;
		if (amountPositive) {
			button.tofromText.text = "From @"+ transToFromUsername;
			addSymbol = "+";
			button.amountTapsText.color = new Color32(15, 135, 15, 255);
		} else {
			button.tofromText.text = "To @"+ transToFromUsername;
			addSymbol = "-";
			button.amountTapsText.color = new Color32(182, 182, 182, 255);
		}
		button.pendingIcon.gameObject.SetActive(isPending);
		// The amount string is divided by 1000 and shown with three decimals, so "12345" becomes
		// "+12.345 TAP". Decimal.Parse throws if the amount is missing or not numeric.
		button.amountTapsText.text = addSymbol + (Decimal.Parse(transTapsAmount) / 1000).ToString("N3") +" TAP";
		// The same divided amount times VeldetoManager.tapusd is shown with four decimals, so
		// "12345" with a rate of 2 gives "+24.6900 USD".
		button.amountDollarsText.text = addSymbol + ((Decimal.Parse(transTapsAmount) / 1000) * VeldetoManager.tapusd).ToString("N4") +" USD";

		// This line adds the onClick listener for the list item button to show its details on the detailWindow
		button.itemButton.onClick.AddListener(() =>       { onTransItemClick(button, transDate, commentsMessage); });

		// Buckets are tested newest first, so each date lands in the first one that fits, and
		// dates after today also count as TODAY. A header is appended only before the first row of
		// its bucket, so rows sit under the right header only when the response comes ordered by
		// date.
		if (transDateTime >= DateTime.Today) {
			if(!todayItemInfoShowed){
				todayItemInfoShowed = true;
				GameObject transItemInfo = Instantiate(itemInfo);
				transItemInfo.GetComponentsInChildren<Text>()[0].text = "TODAY";
				transItemInfo.transform.SetParent(contentPanel);
				// SetParent keeps world scale by default, so local scale is reset to 1 to keep the
				// prefab's size inside the panel.
				transItemInfo.transform.localScale = new Vector3(1f, 1f, 1f);
			}
		} else if (transDateTime >= DateTime.Today.AddDays(-(((int)DateTime.Today.DayOfWeek + 6) % 7))) {
			if(!thisWeekItemInfoShowed){
				thisWeekItemInfoShowed = true;
				GameObject transItemInfo = Instantiate(itemInfo);
				transItemInfo.GetComponentsInChildren<Text>()[0].text = "THIS WEEK (Monday first Day)";
				transItemInfo.transform.SetParent(contentPanel);
				transItemInfo.transform.localScale = new Vector3(1f, 1f, 1f);
			}
		} else if (transDateTime >= new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1)) {
			if(!thisMonthItemInfoShowed){
				thisMonthItemInfoShowed = true;
				GameObject transItemInfo = Instantiate(itemInfo);
				transItemInfo.GetComponentsInChildren<Text>()[0].text = "THIS MONTH";
				transItemInfo.transform.SetParent(contentPanel);
				transItemInfo.transform.localScale = new Vector3(1f, 1f, 1f);
			}
		} else if (transDateTime >= new DateTime(DateTime.Today.Year, 1, 1)) {
			if(!thisYearItemInfoShowed){
				thisYearItemInfoShowed = true;
				GameObject transItemInfo = Instantiate(itemInfo);
				transItemInfo.GetComponentsInChildren<Text>()[0].text = "THIS YEAR";
				transItemInfo.transform.SetParent(contentPanel);
				transItemInfo.transform.localScale = new Vector3(1f, 1f, 1f);
			}
		} else {
			if(!lastYearsItemInfoShowed){
				lastYearsItemInfoShowed = true;
				GameObject transItemInfo = Instantiate(itemInfo);
				transItemInfo.GetComponentsInChildren<Text>()[0].text = "LAST YEARS";
				transItemInfo.transform.SetParent(contentPanel);
				transItemInfo.transform.localScale = new Vector3(1f, 1f, 1f);
			}
		}

		// The row is parented after any header added above, so it follows that header in the
		// panel's child order.
		newItem.transform.SetParent(contentPanel);
		newItem.transform.localScale = new Vector3(1f, 1f, 1f);
	}

	/// <summary>
	/// Reads the display values back from the tapped row's own Text components rather than from the
	/// JSON, so the panel matches what the row shows. Only the date is parsed again, to show the
	/// time in 12-hour form along with the full date.
	/// </summary>
	public void onTransItemClick(ItemButton button, string transDate, string commentsMessage) {

		DateTime transDateTime;
		DateTime.TryParse(transDate, out transDateTime);

		monthText.text = button.monthText.text;
		dayText.text = button.dayText.text;
		titleText.text = button.titleText.text;
		pendingIcon.gameObject.SetActive(button.pendingIcon.gameObject.activeSelf);
		tofromUsernameText.text = button.tofromText.text;
		amountTapsText.text = button.amountTapsText.text;
		amountTapsText.color = button.amountTapsText.color;
		amountDollarsText.text = button.amountDollarsText.text;
		messageText.text = commentsMessage;
		// The pending state comes from whether the row's pending icon is active, which
		// AddItemToScrollList set from the status.
		if(button.pendingIcon.gameObject.activeSelf){
			pendingMessageIcon.color = new Color32(251, 213, 0, 255);
			pendingMessage.text = "Transaction pending";
		} else {
			pendingMessageIcon.color = new Color32(80, 191, 130, 255);
			pendingMessage.text = "Transaction complete";
		}
		dateText.text = transDateTime.ToString("hh:mmtt -- MMMM dd, yyyy");

		detailPanel.GetComponent<TransDetailFields>().transDetailsClick();
	}
}
