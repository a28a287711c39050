using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Script that enhances Unity InputField component to have Placeholder(Text Type) function.
/// https://forum.unity.com/threads/placeholder-for-new-input-field.477473/
/// </summary>
public class InputFieldAddon : Selectable, ISelectHandler
{
    public Text placeholderText;

    private string text;

    public override void OnSelect(BaseEventData data) 
    {
        // The placeholder is blanked while selected and restored on deselect. Before the first
        // select, the saved text is null.
        text = placeholderText.text;
        placeholderText.text = "";
    }

    public override void OnDeselect(BaseEventData eventData) 
    {
        placeholderText.text = text;
    }
}
