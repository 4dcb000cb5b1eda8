using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Keeps the InputField beside it showing blockedString whatever is typed.
/// </summary>
public class InputFieldNoChars : MonoBehaviour {

	public string blockedString;

	void Start() {
		InputField inputField = GetComponent<InputField>();
		inputField.onValueChanged.AddListener((text) => {
			if (text != blockedString) {
				inputField.text = blockedString;
			}
		});
	}
}
