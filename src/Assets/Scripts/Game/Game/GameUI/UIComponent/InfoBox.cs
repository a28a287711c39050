/*
 * Shows a message panel with a close button; pressing the button sets a closed flag that stays set
 * until SetIsClosed clears it, whether or not the panel is visible.
 */
using TMPro;
using UnityEngine;

/// <summary>
/// UI element for feedback forms.
/// </summary>
public class InfoBox : UIComponent
{
    public ExposedButton CloseButton;

    public TextMeshProUGUI Text;

    private bool _isClosed;

    public override void Init(World world)
    {
        _isClosed = false;
        // Starts hidden, so callers must show it explicitly.
        SetVisibility(false);
    }

    public override void UpdateUi(World world)
    {
        if (CloseButton.Pressed())
        {
            _isClosed = true;
        }
    }

    public void SetVisibility(bool visible)
    {
        gameObject.SetActive(visible);
    }

    public bool WasClosed()
    {
        return _isClosed;
    }

    public void SetIsClosed(bool closed)
    {
        _isClosed = closed;
    }
}
