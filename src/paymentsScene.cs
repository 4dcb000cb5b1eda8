/*
 * Sends an amount to another username. sendClick validates the fields and asks for confirmation.
 * On YES, sendTaps connects first if the socket is down and waits for the first reply, then send
 * posts a JSON request. sendManageResponse reports the outcome. Each step attaches its handlers to
 * the static VeldetoManager events just before a request and detaches them when the reply or an
 * error arrives. Callbacks are queued and run from Update. amountText is set only by sendClick and
 * read by send and sendManageResponse, so send depends on a confirmed sendClick.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using SimpleJSON;

public class paymentsScene : MonoBehaviour {
	
	private ModalPanel modalPanel;
	private LoadingPanel loadingPanel;
	private string amountText;
	private string receiverText;

	public Transform 	menuPanel;	

	private Animator animator;
	
	void Start () {
		// The balance label is filled only when netStatus is green or orange. The stored value is
		// in thousandths: "12345" becomes 12.345 and is shown as "12.345 TAP".
		if ((VeldetoManager.netStatus == "green") || (VeldetoManager.netStatus == "orange")) {
			GameObject.Find ("CurrentBalanceText").GetComponent<Text>().text = (decimal.Parse(VeldetoManager.balance) / 1000m)
				.ToString ("N3") + " TAP";
		}	

		animator = GameObject.Find ("MainPanel").GetComponent<Animator>();
	}

	public void optinalMessageClick() {
		animator.SetTrigger ("showOptionalMessage");
	}

	void Awake () {
		
		modalPanel = ModalPanel.Instance ();
		loadingPanel = LoadingPanel.Instance ();
		Heyzap.HZBannerAd.Hide();

	}

	//Calling from sendClick after yes confirmation
	//Check if the socket is alive
	void sendTaps () {
		
		// When the socket is down, the first message after connecting triggers onSendTaps, which
		// then performs the send.
		if (!VeldetoManager.isAlive) {
			loadingPanel.SetActive(true);
			
			//Connect
			VeldetoManager.OnError += onError;
			VeldetoManager.OnReceive += onSendTaps;
			VeldetoManager.connect();
		} else {
			send ();
		}
	}
	
	//Receive onConnect from sendClick
	public void onSendTaps (string data){
		
		
		DoOnMainThread.ExecuteOnMainThread.Enqueue(() =>
		{
			StartCoroutine(onSendTapsManageResponse(data));
		});


	}
	
	IEnumerator onSendTapsManageResponse (string data){
		
		// Both handlers are detached before send() attaches its own; otherwise onError would be
		// subscribed twice. The connect reply itself is ignored.
		VeldetoManager.OnError -= onError;
		VeldetoManager.OnReceive -= onSendTaps;
		loadingPanel.SetActive(false);
		send();
		
		yield return null;
		
	}

	public void sendClick() {
		
		InputField username 	= GameObject.Find ("Username").GetComponent<InputField>();
		InputField amount 		= GameObject.Find ("Amount").GetComponent<InputField>();
	
		string 	msgTitle 	= "Send Taps";
		string 	msgMessage 	= "";
		
		// The checks run in order: empty username, then the amount, then sending to oneself. Each
		// failure shows a message and stops without a confirmation.
		if (username.text == string.Empty) {
			msgTitle = "Send Taps Failed";
			msgMessage = "Destination username can't be empty.";
			modalPanel.ModalNativeBoxMessage(msgTitle, msgMessage);
		} else {
			
			msgTitle = "Send Taps Failed";
			
			if (amount.text == string.Empty || decimal.Parse(amount.text) <= 0) {
				// An empty, zero or negative amount is replaced with 0.001 and the dialog is not
				// shown, so the user has to press send again.
				msgMessage = "Amount can't be empty, zero or negative. Setting default value of 0.001 Taps";
				modalPanel.ModalNativeBoxMessage(msgTitle, msgMessage);
				amount.text = "0.001";
			} else {
				if (username.text.Equals (VeldetoManager.username)) {
					
					msgMessage = "User sender and receiver cannot be the same";
					modalPanel.ModalNativeBoxMessage(msgTitle, msgMessage);
					username.text = string.Empty;
					
				} else {
					// Formatted to exactly three decimals, with a point in every locale, so send can
					// strip the point to get thousandths, e.g. "2.5" becomes "2.500" and then "2500".
					amountText = decimal.Parse(amount.text).ToString("F3", System.Globalization.CultureInfo.InvariantCulture);

					msgTitle 	= "Send Taps";
					msgMessage 	= "You are about to send " + amountText + " Taps to @" + username.text + ", are you sure?";
					
					MobileNativeDialog dialog = new MobileNativeDialog(msgTitle, msgMessage, "Yes", "Cancel");
					dialog.OnComplete += OnDialogClose;
					
				}
			}
		}
	}
	
	void OnDialogClose (MNDialogResult result)
		
	{
		
		//parsing result
		switch(result)
			
		{
			
		case MNDialogResult.YES:
			sendTaps();
			break;
			
		}
		
	}
	
	void noFunction () {}


	public void send(){
		InputField toUsername 				= GameObject.Find ("Username").GetComponent<InputField>();
		InputField amountInputField 		= GameObject.Find ("Amount").GetComponent<InputField>();
		InputField sendMessageInputField 	= amountInputField.transform.Find ("OptionalMessage").GetComponent<InputField>();
		
		JSONClass input = new JSONClass ();
		input ["id"] = "send";

		loadingPanel.SetActive(true);

		//Send payment to the recipent
		receiverText = toUsername.text;
		input ["to"] = toUsername.text;
		if(amountInputField.text.Equals (string.Empty)) {
			amountInputField.text = "1";
		}
		
		//Amount must be in 'milisatoshies' = amount*1000, strip decimal "."
		input ["amount"] = amountText.Replace (".", string.Empty);
		input ["username"] = VeldetoManager.username;
		input ["session_id"] = VeldetoManager.sessionId;
		// seq is taken from VeldetoManager.seq as it stands; nothing here changes it.
		input ["seq"].AsInt = VeldetoManager.seq;
		input ["comments"] = sendMessageInputField.text;
		
		// Handlers are attached before the request goes out so that the reply cannot arrive
		// unobserved.
		VeldetoManager.OnError += onError;
		VeldetoManager.OnReceive += onSendingTaps;
		VeldetoManager.send(input.ToString());
	}
	
	public void onSendingTaps (string data){
		
		
		
		DoOnMainThread.ExecuteOnMainThread.Enqueue(() =>
                                                      {
			StartCoroutine(sendManageResponse(data));
		});
		
		
	}
	
	IEnumerator sendManageResponse (string data){
		
		
		// The handlers are detached first so that a later message on the static events does not
		// run this response again.
		VeldetoManager.OnError -= onError;
		VeldetoManager.OnReceive -= onSendingTaps;
		loadingPanel.SetActive(false);
		
		var jsResponse = JSONNode.Parse(data);
		
		string msgTitle;
		string msgMessage;
		
		// A reply whose id is "ok" counts as success and returns to Home. Any other id shows the
		// reply's "error" text.
		if (jsResponse ["id"].Value.Equals ("ok")) {
			Debug.Log ("OK: " + jsResponse.ToString ());
			
			msgTitle = "Send Taps";
			msgMessage = amountText + " Taps has been sent to @" + receiverText;
			modalPanel.ModalNativeBoxMessage(msgTitle, msgMessage);
			
			Application.LoadLevel("Home");

		} else {
			Debug.Log ("KO: " + jsResponse.ToString ());
			
			msgTitle = "Send Taps Failed";
			msgMessage = jsResponse ["error"];
			modalPanel.ModalNativeBoxMessage(msgTitle, msgMessage);
			
		}
		
		yield return null;
	}
	
	
	
	public void onError (string data){
		
		
		DoOnMainThread.ExecuteOnMainThread.Enqueue(() =>
		{
			StartCoroutine(onErrorManageResponse(data));
		});
		
		
	}
	
	IEnumerator onErrorManageResponse (string data){

		// An error can come while connecting or while sending, so all three handlers are detached.
		// Detaching one that was never attached has no effect.
		VeldetoManager.OnError -= onError;
		VeldetoManager.OnReceive -= onSendingTaps;
		VeldetoManager.OnReceive -= onSendTaps;
		loadingPanel.SetActive(false);
		
		string msgTitle = "VeldeTo Session Lost";
		string msgMessage = data;
		modalPanel.OnComplete = onErrorFunction;
		modalPanel.ModalNativeBoxMessage(msgTitle,msgMessage);
		
		yield return null;
	}

	// Update is called once per frame
	public void Update () {
		
		DoOnMainThread.checkQueue ();

	}

	void onErrorFunction () {
		// Closing the session-lost dialog returns to the Main scene.
		Application.LoadLevel("Main");
	}

	public void onMenuClick() {
		menuPanel.GetComponent<MainMenuFields> ().menuClick ();
	}
}
