using UnityEngine.UI;

/// <summary>
/// A Text set in the icon font, showing characters such as "\uF058" as icons.
/// </summary>
public class TextUnicode : Text {
}
