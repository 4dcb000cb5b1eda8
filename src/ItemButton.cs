using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The parts of one transaction row, filled by ScrollList.
/// </summary>
public class ItemButton : MonoBehaviour {

	public Text monthText;
	public Text dayText;
	public Text titleText;
	public Text tofromText;
	public Text amountTapsText;
	public Text amountDollarsText;
	public TextUnicode pendingIcon;
	public Button itemButton;
}
