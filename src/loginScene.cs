/*
 * Sends the entered username and password with the device id as a "login" request, connecting
 * first when VeldetoManager is not alive, and loads Home on an "ok" reply. Handlers only queue
 * coroutines, which Update runs. A left swipe, the back button or dismissing a connection error
 * returns to Main.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;

using SimpleJSON;

public class loginScene : MonoBehaviour {
	private ModalPanel modalPanel;
	private LoadingPanel loadingPanel;
	// Use this for initialization
	void Awake () {
		modalPanel = ModalPanel.Instance ();
		loadingPanel = LoadingPanel.Instance ();
		// Hides the banner that the home scene shows from its block threshold on.
		Heyzap.HZBannerAd.Hide();
	}

	public void login(){
		if(!VeldetoManager.isAlive){
			loadingPanel.SetActive(true);
			VeldetoManager.OnError += onError;
			VeldetoManager.OnReceive += onLoginConnect;
			VeldetoManager.connect();
		} else loginCall();
	}
	
	public void onLoginConnect(string data){
		DoOnMainThread.ExecuteOnMainThread.Enqueue(() => StartCoroutine( onLoginConnectManageResponse(data) ));
	}
	
	/// <summary>
	/// The connect handler comes off before loginCall; otherwise the login reply would also fire it
	/// and send a second login.
	/// </summary>
	private IEnumerator onLoginConnectManageResponse(string data){
		loadingPanel.SetActive(false);
		VeldetoManager.OnError -= onError;
		VeldetoManager.OnReceive -= onLoginConnect;
		loginCall();
		yield return null;
	}

	public void onError(string data){
		DoOnMainThread.ExecuteOnMainThread.Enqueue(() => StartCoroutine( onErrorManageResponse(data) ));
	}
	
	private IEnumerator onErrorManageResponse(string data){
		loadingPanel.SetActive(false);
		VeldetoManager.OnError -= onError;
		VeldetoManager.OnReceive -= onLoginConnect;
		VeldetoManager.OnReceive -= onLogin;
		// Dismissing the error modal loads Main.
		modalPanel.OnComplete = onErrorFunction;
		modalPanel.ModalNativeBoxMessage("VeldeTo Connection Lost",
		                                 data);
		yield return null;
	}
	
	private void onErrorFunction(){
		Application.LoadLevel("Main");
	}

	void Start () {
		SwipeDetector.Instance.OnSwipeEvent +=OnLoginSwipe;
	}

	public void OnLoginSwipe(SwipeType swipe){
		switch (swipe) {
		case(SwipeType.LEFT): 
			// Unsubscribes before leaving, so this handler is not called again.
			SwipeDetector.Instance.OnSwipeEvent -=OnLoginSwipe;
			backClick();break;
		}
	}

	public void backClick(){
		Application.LoadLevel("Main");
	}

	public void loginClick(){
		login ();
	}

	public void loginCall() {
		//display loading screen
		loadingPanel.SetActive(true);
		InputField username = GameObject.Find("Username").GetComponent<InputField>();
		InputField password = GameObject.Find("Password").GetComponent<InputField>();
		JSONClass input = new JSONClass();
		input["id"] = "login";
		input["username"] = username.text;
		input["password"] = password.text;
		input["device_id"] = VeldetoManager.device_id;
		// Stores the username before the reply, so the home scene's requests use it after a
		// successful login.
		VeldetoManager.username = input["username"];
		Debug.Log ("Input: " + input["id"].Value + " " + input["username"].Value);
		VeldetoManager.OnReceive += onLogin;
		VeldetoManager.OnError += onError;
		VeldetoManager.send (input.ToString());
	}

	private void facebookClick(){
		Debug.Log("Facebook Login Clicked");
	}

	public void onLogin(string data){
		DoOnMainThread.ExecuteOnMainThread.Enqueue(() => StartCoroutine( loginManageResponse(data) ));
	}
	
	private IEnumerator loginManageResponse(string data){
		VeldetoManager.OnError -= onError;
		VeldetoManager.OnReceive -= onLogin;
		loadingPanel.SetActive(false);
		var jsResponse = JSON.Parse(data);
		// On failure the server's error text is shown and the scene stays, so the player can try
		// again.
		if (jsResponse["id"].Value.Equals ("ok")) {
			Debug.Log ("OK: " + jsResponse.ToString());
			VeldetoManager.OnError -= onError;
			Application.LoadLevel("Home");
		} else {
			Debug.Log ("KO: " + jsResponse.ToString());
			string msgTitle = "Login Failed";
			string msgMessage = jsResponse["error"];
			modalPanel.ModalNativeBoxMessage(msgTitle, msgMessage);
		}
		yield return null;
	}
	
	// Update is called once per frame
	public void Update () {
		// Drains the queue so the reply coroutines run on the main thread.
		DoOnMainThread.checkQueue();
	}

	public void OnForgotPasswordClick(){
		Application.OpenURL("https://miner-app.example/users/password/new");
	}
}
