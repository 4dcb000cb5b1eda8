/*
 * Shows the user's profile fields, filled from VeldetoManager in Awake, and opens the public
 * profile page. Each field's InputFieldNoChars component gets a blockedString. For the profile
 * field that string is only the username, not the full address shown. Update drains the shared
 * DoOnMainThread queue, so callbacks queued elsewhere still run in this scene.
 */
using UnityEngine;
using UnityEngine.UI;

public class receiveScene : MonoBehaviour {
	
	public Transform menuPanel;

	public void onPublicProfileClick() {	
		Application.OpenURL("http://veldeto.example/" + VeldetoManager.username);
	}
	
	public void Update () {
		
		DoOnMainThread.checkQueue ();
		
	}

	public void Awake() {

		Heyzap.HZBannerAd.Hide();

		InputField usernameInputField 		= GameObject.Find ("Username").GetComponent<InputField>();
		InputField emailInputField 			= GameObject.Find ("Email").GetComponent<InputField>();
		InputField btcAddressInputField 	= GameObject.Find ("BTCAddress").GetComponent<InputField>();
		InputField publicUrlInputField 		= GameObject.Find ("Profile").GetComponent<InputField>();
		
		usernameInputField.text = VeldetoManager.username;
		usernameInputField.GetComponent<InputFieldNoChars> ().blockedString = VeldetoManager.username;
		
		emailInputField.text = VeldetoManager.email;
		emailInputField.GetComponent<InputFieldNoChars> ().blockedString = VeldetoManager.email;
		
		btcAddressInputField.text = VeldetoManager.btcAddress;
		btcAddressInputField.GetComponent<InputFieldNoChars> ().blockedString = VeldetoManager.btcAddress;

		// The public address is built by adding the username to the site's base address, the same
		// as in onPublicProfileClick.
		publicUrlInputField.text = "http://veldeto.example/" + VeldetoManager.username;
		publicUrlInputField.GetComponent<InputFieldNoChars> ().blockedString = VeldetoManager.username;
	}

	public void onMenuClick() {
		// The menu is toggled by MainMenuFields on the assigned menuPanel, which must be set in
		// the scene.
		menuPanel.GetComponent<MainMenuFields> ().menuClick ();
	}
}
