using UnityEngine;

/// <summary>
/// The scene's loading overlay, shown while a request waits for the server.
/// </summary>
public class LoadingPanel : MonoBehaviour {

	public GameObject loadingPanelObject;

	static LoadingPanel loadingPanel;

	public static LoadingPanel Instance() {
		if (!loadingPanel) {
			loadingPanel = FindObjectOfType(typeof (LoadingPanel)) as LoadingPanel;
			if (!loadingPanel) {
				Debug.LogError("There needs to be one active LoadingPanel script on a GameObject in your scene.");
			}
		}

		return loadingPanel;
	}

	public void SetActive(bool active) {
		loadingPanelObject.SetActive(active);
	}
}
