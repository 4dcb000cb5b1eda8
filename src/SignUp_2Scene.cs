/*
 * Second sign-up step: sends an email and password for the username stored by the first step as a
 * "signup_email" request. The request also carries VeldetoManager's seq and session id. An "ok"
 * reply loads SignUp_3, and anything else shows the returned error. signUp connects first if
 * VeldetoManager isn't alive and treats the next received message as readiness. Handlers only
 * queue coroutines for DoOnMainThread, whose queue Update checks each frame, and each coroutine
 * detaches its handlers before acting.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

public class SignUp_2Scene : MonoBehaviour {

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
			// The next message received after connect is taken as the connection being ready,
			// whatever it contains.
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
		
		// Both receive handlers are detached since either request may be pending when the error
		// arrives. Removing one that isn't attached does nothing.
		VeldetoManager.OnReceive -= onSignUpConnect;
		VeldetoManager.OnReceive -= onSignUp;
		
		// Closing the error box returns the user to the Main scene.
		modalPanel.OnComplete = onErrorFunction;
		modalPanel.ModalNativeBoxMessage("VeldeTo Connection Lost", data);
		
		yield return null;
	}
	
	void onErrorFunction() {
		Application.LoadLevel("Main");
	}
	
	//Create a BUTTON IN UNITY OBJECTS:
	public void cancelClick() {
		Application.LoadLevel("Main");
	}
	
	//Create a BUTTON IN UNITY OBJECTS:
	public void signupClick() {
		// Calls signUpCall directly, skipping signUp's isAlive check.
		signUpCall();
	}
	
	public void signUpCall(){
		// Requires scene objects named Email and Password, since GetComponent on a null Find
		// result throws.
		InputField emailInput = GameObject.Find ("Email").GetComponent<InputField>(); //retrieve
		InputField passwordInput = GameObject.Find ("Password").GetComponent<InputField>(); //retrieve
		
		JSONClass rootObj = new JSONClass();
		
		rootObj["id"] = "signup_email";
		// Relies on VeldetoManager.username having been set by the first step.
		rootObj["username"] = VeldetoManager.username;
		rootObj["email"] = emailInput.text;
		rootObj["password"] = passwordInput.text;
		// seq and session_id are read from VeldetoManager at send time.
		rootObj["seq"].AsInt = VeldetoManager.seq;
		rootObj["session_id"] = VeldetoManager.sessionId;
		
		// Only the request id is logged, so the email and password never reach the log.
		Debug.Log("Input: " + rootObj["id"].Value);
		
		// Subscribing before send keeps an early reply from being lost.
		VeldetoManager.OnError += onError;
		VeldetoManager.OnReceive += onSignUp;
		
		VeldetoManager.send(rootObj.ToString());
		
		loadingPanel.SetActive(true);
	}
	
	public void backClick(){
		Application.LoadLevel ("Signup_1");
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
		
		// A reply counts as success only when its "id" is "ok", and otherwise its "error" text is
		// shown.
		if(jsResponse["id"].Value.Equals("ok")){
			Debug.Log("OK: " + jsResponse.ToString());
			
			Application.LoadLevel("SignUp_3");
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
