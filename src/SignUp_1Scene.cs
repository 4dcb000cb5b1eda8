/*
 * Drives the first sign-up step by reading first name, last name and username from the scene's
 * input fields and sending them as a "signup_username" request through VeldetoManager. An "ok"
 * reply loads SignUp_2, and any other reply shows the server's error. signUp connects first when
 * VeldetoManager isn't alive. Event handlers only enqueue coroutines on DoOnMainThread, whose
 * queue Update checks each frame, and each coroutine detaches its handlers before acting so a
 * reply is handled once.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

public class SignUp_1Scene : MonoBehaviour {
	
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
			// The first message received after connect, whatever its content, is taken to mean the
			// connection is ready.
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

		// Both receive handlers are removed because the error may arrive while either the connect
		// or the sign-up request is pending. Removing a handler that isn't attached has no effect.
		VeldetoManager.OnReceive -= onSignUpConnect;
		VeldetoManager.OnReceive -= onSignUp;

		// Once the message box completes, the user is sent back to the Main scene.
		modalPanel.OnComplete = onErrorFunction;
		modalPanel.ModalNativeBoxMessage("VeldeTo Connection Lost", data);

		yield return null;
	}
	
	void onErrorFunction() {
		Application.LoadLevel("Main");
	}
	
	//Create a BUTTON IN UNITY OBJECTS:
	public void signupClick() {
		// Goes straight to signUpCall without the isAlive check that signUp makes.
		signUpCall();
	}
	
	public void signUpCall(){
		// The scene must contain objects named Firstname, Lastname and Username. Find returns null
		// otherwise, and GetComponent on it throws.
		InputField firstnameInput = GameObject.Find ("Firstname").GetComponent<InputField>(); //retrieve
		InputField lastnameInput = GameObject.Find ("Lastname").GetComponent<InputField>(); //retrieve
		InputField usernameInput = GameObject.Find ("Username").GetComponent<InputField>(); //retrieve
		
		JSONClass rootObj = new JSONClass();
		
		rootObj["id"] = "signup_username";
		rootObj["firstname"] = firstnameInput.text;
		rootObj["lastname"] = lastnameInput.text;
		rootObj["username"] = usernameInput.text;
		// The username is stored on VeldetoManager so the next two steps can send it with their
		// requests.
		VeldetoManager.username = rootObj["username"];
		
		Debug.Log("Input: " + rootObj.ToString());
		
		// Handlers are attached before sending so that a quick reply is not missed.
		VeldetoManager.OnError += onError;
		VeldetoManager.OnReceive += onSignUp;
		
		VeldetoManager.send(rootObj.ToString());
		
		loadingPanel.SetActive(true);
	}
	
	public void backClick(){
		Application.LoadLevel ("Main");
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
		
		// Only an "id" of "ok" counts as success, and any other reply shows its "error" field.
		if(jsResponse["id"].Value.Equals("ok")){
			Debug.Log("OK: " + jsResponse.ToString());

			Application.LoadLevel("SignUp_2");
		}else{
			Debug.Log("KO: " + jsResponse.ToString());
			string msgTitle = "Sign Up Failed";
			string msgMessage = jsResponse["error"];
			modalPanel.ModalNativeBoxMessage(msgTitle, msgMessage);
		}
		
		yield return null;
	}

	public void OnTermsOfServiceClick(){
		Application.OpenURL("http://help.example/article/4-terms-of-service");
	}

	public void OnPrivacyPolicyClick(){
		Application.OpenURL("http://help.example/article/5-privacy-policy");
	}

	public void Update() {
		DoOnMainThread.checkQueue();
	}
}
