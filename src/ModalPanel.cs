using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// The scene's message box: a title and a message with an OK button, or with four answer buttons
/// that the scene wires to its own methods.
/// </summary>
public class ModalPanel : MonoBehaviour {

	public Text titleText;
	public Text messageText;
	public Button okButton;
	public Button[] answerButtons;
	public GameObject modalPanelObject;

	/// <summary>
	/// Run once when the OK button closes the box, then cleared.
	/// </summary>
	public Action OnComplete;

	static ModalPanel modalPanel;

	public static ModalPanel Instance() {
		if (!modalPanel) {
			modalPanel = FindObjectOfType(typeof (ModalPanel)) as ModalPanel;
			if (!modalPanel) {
				Debug.LogError("There needs to be one active ModalPanel script on a GameObject in your scene.");
			}
		}

		return modalPanel;
	}

	void Awake() {
		okButton.onClick.AddListener(okClick);
		foreach (Button answerButton in answerButtons) {
			answerButton.onClick.AddListener(closePanel);
		}
	}

	public void ModalNativeBoxMessage(string title, string message) {
		showPanel(title, message, true);
	}

	public void ModalNativeFeedback(string title, string message, string b1, string b2, string b3, string b4) {
		showPanel(title, message, false);
		string[] labels = { b1, b2, b3, b4 };
		for (int i = 0; i < answerButtons.Length; i++) {
			answerButtons[i].GetComponentsInChildren<Text>()[0].text = labels[i];
		}
	}

	void showPanel(string title, string message, bool okOnly) {
		titleText.text = title;
		messageText.text = message;
		okButton.gameObject.SetActive(okOnly);
		foreach (Button answerButton in answerButtons) {
			answerButton.gameObject.SetActive(!okOnly);
		}
		modalPanelObject.SetActive(true);
	}

	void closePanel() {
		modalPanelObject.SetActive(false);
	}

	void okClick() {
		closePanel();
		Action complete = OnComplete;
		OnComplete = null;
		if (complete != null) {
			complete();
		}
	}
}
