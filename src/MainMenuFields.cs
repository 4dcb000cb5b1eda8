using UnityEngine;

/// <summary>
/// The side menu: menuClick opens it when closed and closes it when open.
/// </summary>
public class MainMenuFields : MonoBehaviour {

	public GameObject menuButtons;
	public bool isOpen = false;

	public void menuClick() {
		isOpen = !isOpen;
		menuButtons.SetActive(isOpen);
	}
}
