/*
 * Third sign-up step: sends a phone number and dialling prefix for the stored username as a
 * "signup_phone" request, along with VeldetoManager's seq and session id. An "ok" reply loads
 * SignUp_4, and any other reply shows the server's error. Start pre-fills the prefix field from
 * VeldetoManager.countryCode. Connecting and handler wiring follow the earlier steps: handlers
 * queue coroutines for DoOnMainThread, whose queue Update checks each frame, and each coroutine
 * unsubscribes before acting.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

public class SignUp_3Scene : MonoBehaviour {

	private ModalPanel modalPanel;
	private LoadingPanel loadingPanel;

	void Awake() {
		modalPanel = ModalPanel.Instance();
		loadingPanel = LoadingPanel.Instance();
		
		//Hide Ad Unit:
		Heyzap.HZBannerAd.Hide();
	}
	
	public void signUp () {
		if(!VeldetoManager.isAlive) {
			loadingPanel.SetActive(true);
			
			VeldetoManager.OnError += onError;
			// Whatever message arrives first after connect is treated as the connection being
			// ready.
			VeldetoManager.OnReceive += onSignUpConnect;
			
			VeldetoManager.connect();
		} else {
			signUpCall();
		}
		
	}
	
	public void onSignUpConnect(string data){
		DoOnMainThread.ExecuteOnMainThread.Enqueue(() => {
			StartCoroutine ( onSignUpConnectManageResponse(data) );
		});
	}
	
	IEnumerator onSignUpConnectManageResponse(string data){
		loadingPanel.SetActive(false);
		
		VeldetoManager.OnError -= onError;
		VeldetoManager.OnReceive -= onSignUpConnect;
		signUpCall();
		
		yield return null;
	}
	
	public void onError(string data){
		DoOnMainThread.ExecuteOnMainThread.Enqueue(() => {
			StartCoroutine ( onErrorManageResponse(data) );
		});
	}
	
	IEnumerator onErrorManageResponse(string data){
		loadingPanel.SetActive(false);
		VeldetoManager.OnError -= onError;
		
		VeldetoManager.OnReceive -= onSignUpConnect;
		// Both receive handlers are removed because the error may interrupt either pending
		// request. Removing one that isn't attached is harmless.
		VeldetoManager.OnReceive -= onSignUp;
		
		// The Main scene loads once the error box completes.
		modalPanel.OnComplete = onErrorFunction;
		modalPanel.ModalNativeBoxMessage("VeldeTo Connection Lost", data);
		
		yield return null;
	}
	
	void onErrorFunction() {
		Application.LoadLevel("Main");
	}
	
	void Start() {
		InputField prefixInput = GameObject.Find ("Prefix").GetComponent<InputField>(); //retrieve
		// Drops the first character of countryCode, so "+34" shows as "34". This requires
		// countryCode to have at least one character, or Substring throws.
		prefixInput.text = VeldetoManager.countryCode.Substring(1);
	}
	
	//Create a BUTTON IN UNITY OBJECTS:
	public void cancelClick() {
		Application.LoadLevel("Main");
	}
	
	//Create a BUTTON IN UNITY OBJECTS:
	public void signupClick() {
		// Sends immediately, without the isAlive check that signUp makes.
		signUpCall();
	}
	
	public void signUpCall(){
		// Scene objects named Phone and Prefix must exist, or GetComponent on the null Find result
		// throws.
		InputField phoneInput = GameObject.Find ("Phone").GetComponent<InputField>(); //retrieve
		InputField prefixInput = GameObject.Find ("Prefix").GetComponent<InputField>(); //retrieve
		
		JSONClass rootObj = new JSONClass();
		
		rootObj["id"] = "signup_phone";
		rootObj["username"] = VeldetoManager.username;
		rootObj["phone"] = phoneInput.text;
		// The "+" removed in Start is added back, so a field holding "34" sends "+34".
		rootObj["phone_prefix"] = "+"+prefixInput.text;
		rootObj["seq"].AsInt = VeldetoManager.seq;
		rootObj["session_id"] = VeldetoManager.sessionId;
		
		Debug.Log("Input: " + rootObj.ToString());
		
		// Handlers are attached before sending so a fast reply is still caught.
		VeldetoManager.OnError += onError;
		VeldetoManager.OnReceive += onSignUp;
		
		VeldetoManager.send(rootObj.ToString());
		
		loadingPanel.SetActive(true);
	}

	private void okButtonAction(){
	}

	public void onSignUp(string data){
		DoOnMainThread.ExecuteOnMainThread.Enqueue(() => {
			StartCoroutine ( signUpManageResponse(data) );
		});
	}
	
	IEnumerator signUpManageResponse(string data){
		JSONNode jsResponse = JSON.Parse(data);
		
		loadingPanel.SetActive(false);
		
		VeldetoManager.OnError -= onError;
		VeldetoManager.OnReceive -= onSignUp;
		
		// Success requires "id" to be "ok"; otherwise the reply's "error" field is shown in the
		// modal.
		if(jsResponse["id"].Value.Equals("ok")){
			Debug.Log("OK: " + jsResponse.ToString());
			
			Application.LoadLevel("SignUp_4");
		}else{
			Debug.Log("KO: " + jsResponse.ToString());
			string msgTitle = "Sign Up Failed";
			string msgMessage = jsResponse["error"];
			modalPanel.ModalNativeBoxMessage(msgTitle, msgMessage);
		}
		
		yield return null;
	}
	
	public void Update() {
		DoOnMainThread.checkQueue();
	}
}
