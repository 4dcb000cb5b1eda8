/*
 * Sets up the main menu. Awake, which Unity runs before Start, subscribes to the static
 * VeldetoManager events, connects and activates the Facebook SDK, and Start sets up ads, push
 * notifications, the screen timeout and Android window flags. Socket callbacks only enqueue
 * coroutines, which run when Update drains the DoOnMainThread queue.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class mainScene : MonoBehaviour {

	private ModalPanel modalPanel;

	void Start () {

		Heyzap.HeyzapAds.Start ("YOUR_HEYZAP_PUBLISHER_ID", Heyzap.HeyzapAds.FLAG_NO_OPTIONS);
		OneSignal.Init("YOUR_ONESIGNAL_APP_ID", "YOUR_GOOGLE_PROJECT_NUMBER", null);
		OneSignal.EnableInAppAlertNotification(true);

		// device_id stays empty unless OneSignal reports a non-null push token, in which case it
		// holds the OneSignal user id.
		VeldetoManager.device_id = string.Empty;
		OneSignal.GetIdsAvailable((userId, pushToken) => {
			if(pushToken != null)
				VeldetoManager.device_id = userId;
		});


		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		setStatusBarValue(2048);
		
	}

	//<summary>
	//Android window flags, set on the UI thread
	//</summary>
	static int newStatusBarValue;

	static void setStatusBarValue(int value)
	{
		// Stored in a static field first because AndroidJavaRunnable passes no arguments; if this
		// runs again before the UI thread does, the later value is the one applied.
		newStatusBarValue = value;	
		using(AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		{
			using(AndroidJavaObject UnityActivity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
			{
				// Window flags are changed on the Android UI thread, so the change is posted there
				// rather than made on Unity's thread.
				UnityActivity.Call("runOnUiThread", new AndroidJavaRunnable(setStatusBarValueInThread));
			}
		}
	}

	static void setStatusBarValueInThread()
	{
		using(AndroidJavaClass UnityPlayer = new AndroidJavaClass ("com.unity3d.player.UnityPlayer"))
		{
			using(AndroidJavaObject UnityActivity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
			{
				using(AndroidJavaObject Window = UnityActivity.Call<AndroidJavaObject>("getWindow"))
				{
					// The same value is both the flags and the mask, so only those bits are set
					// and every other window flag keeps its state.
					Window.Call("setFlags", newStatusBarValue, newStatusBarValue);
				}
			}		
		}	
	}



	void Awake() {
		
		modalPanel = ModalPanel.Instance ();
		
		//Subscribe for VeldetoManager.connect
		VeldetoManager.OnError += onError;
		// The handlers are attached before connect() so that the first reply or error reaches this
		// scene.
		VeldetoManager.OnReceive += onConnect;
		
		//Connect
		VeldetoManager.connect();
		Heyzap.HZBannerAd.Hide();

		// ActivateApp runs only after the SDK is initialised, either right away or from the Init
		// callback.
		if (Facebook.Unity.FB.IsInitialized) {
			Facebook.Unity.FB.ActivateApp ();
		} else {
			// Initialize the Facebook SDK
			Facebook.Unity.FB.Init(() => {
				Facebook.Unity.FB.ActivateApp ();
			}, null);
		}


	}

	//Main menu manage the sockets responses
	public void onConnect (string data){
		
	
		// Socket callbacks can arrive off Unity's main thread; the work is queued and only run
		// when Update calls checkQueue.
		DoOnMainThread.ExecuteOnMainThread.Enqueue(() =>
		                                                              {
			StartCoroutine(onConnectManageResponse(data));
		});
		
		
	}

	IEnumerator onConnectManageResponse (string data){
		
		yield return null;
		
	}
	
	public void onError (string data){
		
		DoOnMainThread.ExecuteOnMainThread.Enqueue(() =>
		                                                              {
			StartCoroutine(onErrorManageResponse(data));
		});
		
		
	}
	
	IEnumerator onErrorManageResponse (string data){
		
		
		// Only OnError is detached, so a later error opens no second dialog; closing this one
		// quits through onErrorFunction.
		VeldetoManager.OnError -= onError;
		string msgTitle = "Veldeto Session Lost";
		modalPanel.OnComplete = onErrorFunction;
		modalPanel.ModalNativeBoxMessage(msgTitle,data);
		
		yield return null;
	}
	
	void onErrorFunction () {
		Debug.Log ("Close de Application");
		Application.Quit();
	}



	public void signupClick() {
		// The events are static, so the handlers are detached before the scene changes; otherwise
		// they would still point at this destroyed component.
		VeldetoManager.OnError -= onError;
		VeldetoManager.OnReceive -= onConnect;
		Application.LoadLevel("Signup_1");
	}

	public void loginClick() {
		VeldetoManager.OnError -= onError;
		VeldetoManager.OnReceive -= onConnect;
		Application.LoadLevel("Login");
	}


	public void helpClick() {

		string title = "Help";
		string message = "Would you like to visit the Veldeto Support Center?";
		MobileNativeDialog dialog = new MobileNativeDialog(title, message, "Yes", "No");
		dialog.OnComplete += OnDialogClose;

	}

	/// <summary>
	/// Only YES opens the support page; any other result does nothing.
	/// </summary>
	void OnDialogClose (MNDialogResult result)
		
	{
		
		//parsing result
		switch(result)
			
		{
			
		case MNDialogResult.YES:
			openSupportCenterURL();
			break;
			
		}
		
	}

	public void openSupportCenterURL() {
		Application.OpenURL ("http://help.veldeto.example");
	}



	public void noFunction () {}

	// Update is called once per frame
	public void Update () {
		
		DoOnMainThread.checkQueue ();

	}
}
