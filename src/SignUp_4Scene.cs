/*
 * Sends the code typed in the ConfirmationCode field as a signup_cc request, then moves to the
 * Home scene or shows an error box depending on the reply. Replies and errors arrive through
 * VeldetoManager's static events. This screen subscribes to them just before each step and removes
 * them in every handler, so each reply is handled once. Handlers are raised from socket callbacks,
 * so each one queues a coroutine on DoOnMainThread, and Update drains that queue every frame. If
 * the link is down, the send waits for the first message that arrives after connecting.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Sign-up confirmation screen. It sends the confirmation code over the VeldetoManager link and
/// connects first if the link is down.
/// </summary>
public class SignUp_4Scene : MonoBehaviour {

	private ModalPanel modalPanel;
	private LoadingPanel loadingPanel;

	void Awake() {
		modalPanel = ModalPanel.Instance();
		loadingPanel = LoadingPanel.Instance();
		Heyzap.HZBannerAd.Hide ();
	}

	public void signUp() {
		// Connecting first matters because send encrypts with VeldetoManager.key, which is set
		// from a key message received on the link.
		if (!VeldetoManager.isAlive) {
			loadingPanel.SetActive(true);
		
			VeldetoManager.OnError += onError;
			VeldetoManager.OnReceive += onSignUpConnect;
			VeldetoManager.connect();
		}
		else
		{
			signUpCall();
		}
	}
	
	public void onSignUpConnect(string data) {
		// Coroutines and UI objects must be handled on Unity's main thread, so the work is queued
		// and only runs when Update calls DoOnMainThread.checkQueue.
		DoOnMainThread.ExecuteOnMainThread.Enqueue(() => {
			StartCoroutine(onSignUpConnectManageResponse(data));
		});
	}
	
	IEnumerator onSignUpConnectManageResponse(string data){
		loadingPanel.SetActive(false);
		
		// Both connect handlers come off before signUpCall adds its own, because leaving
		// onSignUpConnect attached would make the signup_cc reply trigger another send.
		VeldetoManager.OnError -= onError;
		VeldetoManager.OnReceive -= onSignUpConnect;
		signUpCall();

		yield return null;
	}

	public void onError(string data) {
		DoOnMainThread.ExecuteOnMainThread.Enqueue(() => {
			StartCoroutine(onErrorManageResponse(data));
		});
	}
	
	void onErrorFunction() {
		Application.LoadLevel ("Main");
	}
	
	IEnumerator onErrorManageResponse(string data){
		loadingPanel.SetActive(false);
		
		// An error can arrive in either phase, so all three reply handlers are removed, whichever
		// one was attached.
		VeldetoManager.OnError -= onError;
		VeldetoManager.OnReceive -= onSignUpConnect;
		VeldetoManager.OnReceive -= onSignUp;
		
		// Dismissing the box returns to the Main scene through onErrorFunction.
		modalPanel.OnComplete = onErrorFunction;
		modalPanel.ModalNativeBoxMessage("VeldeTo Connection Lost", data);
		
		yield return null;
	}

	public void cancelClick() {
		Application.LoadLevel ("Main");
	}


	public void signupClick() {
		signUpCall();
	}

	public void signUpCall() {

		// Looked up by name on every call, so the scene must contain an active object named
		// ConfirmationCode that carries an InputField.
		InputField confirmationCode = GameObject.Find ("ConfirmationCode").GetComponent<InputField> ();

		SimpleJSON.JSONClass output = new SimpleJSON.JSONClass ();
		output ["id"] = "signup_cc";
		output ["username"] = VeldetoManager.username;
		output ["phone_cc"] = confirmationCode.text;
		// seq and session_id come from state that VeldetoManager stored from earlier replies.
		output ["seq"].AsInt = VeldetoManager.seq;
		output ["session_id"] = VeldetoManager.sessionId;
		output ["device_id"] = VeldetoManager.device_id;
		Debug.Log ("Input: " + output ["id"].Value);

		// Handlers are attached before send so a fast reply is not missed, and the loading panel
		// stays up until a reply or error handler hides it.
		VeldetoManager.OnReceive += onSignUp;
		VeldetoManager.OnError += onError;
		VeldetoManager.send (output.ToString ());
		loadingPanel.SetActive(true);
	}

	public void onSignUp(string data) {
		DoOnMainThread.ExecuteOnMainThread.Enqueue(() => {
			StartCoroutine(signUpManageResponse(data));
		});
	}

	IEnumerator signUpManageResponse(string data){
		SimpleJSON.JSONNode jsResponse = SimpleJSON.JSON.Parse (data);
		loadingPanel.SetActive(false);

		VeldetoManager.OnError -= onError;
		VeldetoManager.OnReceive -= onSignUp;

		// Any id other than ok, including a missing one, counts as failure and shows the server's
		// error field.
		if (jsResponse ["id"].Value.Equals ("ok")) {
			Debug.Log ("OK: " + jsResponse.ToString ());
			Application.LoadLevel ("Home");
		} else {
			string msgTitle = "Sign Up Failed";
			string msgMessage = jsResponse["error"];

			modalPanel.ModalNativeBoxMessage(msgTitle, msgMessage);
		}

		yield return null;
	}

	public void Update() {
		DoOnMainThread.checkQueue ();
	}
}
