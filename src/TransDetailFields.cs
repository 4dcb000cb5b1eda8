using UnityEngine;

/// <summary>
/// The transaction detail panel: transDetailsClick shows it, and from its close button hides it.
/// </summary>
public class TransDetailFields : MonoBehaviour {

	public GameObject detailFields;

	public void transDetailsClick() {
		detailFields.SetActive(!detailFields.activeSelf);
	}
}
