/*
 * Moves its object to the end of its parent's children on enable, so Unity UI draws it above its
 * siblings, in the editor too.
 */
using UnityEngine;

[ExecuteInEditMode]
public class bringToFront : MonoBehaviour {
	void OnEnable(){
		transform.SetAsLastSibling ();
	}
}
