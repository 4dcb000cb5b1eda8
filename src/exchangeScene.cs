/*
 * Navigation button handlers, each replacing the current scene by loading the scene it names
 * through Application.LoadLevel.
 */
using UnityEngine;

public class exchangeScene : MonoBehaviour {

	public void homeClick() {
		Application.LoadLevel ("Home");
	}

	public void transactionsClick() {
		Application.LoadLevel ("Transactions");
	}

	public void paymentsClick() {
		Application.LoadLevel ("Payments");
	}
	
	public void exchangeClick() {
		Application.LoadLevel ("Exchange");
	}

	public void settingsClick() {
		Application.LoadLevel ("Settings");
	}

}
