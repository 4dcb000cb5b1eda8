/*
 * Sets the first of two assigned UI Text fields, while textField_2 is only held here.
 */
using UnityEngine;
using UnityEngine.UI;

public class TwoFields : MonoBehaviour {
	public Text textField_1;
	public Text textField_2;

	public void field1Text(string fieldText) {
		textField_1.text = fieldText;
	}
}
