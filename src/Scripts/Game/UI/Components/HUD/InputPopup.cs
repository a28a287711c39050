using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Assets.Scripts.Gameplay.Plants;

/// <summary>
///     The input pop up.
/// </summary>
public class InputPopup : PopUpComponent
{
    public TextMeshProUGUI TitleLabel;

    public TMP_InputField InputField;

    public TextMeshProUGUI DefaultLabel;

    public ExposedButton YesButton;

    public ExposedButton NoButton;

    /// <summary>
    ///     The action.
    /// </summary>
    private System.Action<bool, string> _action;

    /// <summary>
    ///     Initializes the panel.
    /// </summary>
    /// <param name="world">The world.</param>
    public override void Init(World world)
    {
        // Starts hidden. It only appears through the Show overload that supplies a title and a
        // result callback.
        InitPopUp(null, PopUpWindowOption.Stackable | PopUpWindowOption.AutoPause | PopUpWindowOption.AutoCloseOther | PopUpWindowOption.Unclosable);
        base.Init(world);
        Show(world, false);
    }

    /// <summary>
    ///     Shows the panel.
    /// </summary>
    /// <param name="world">The world.</param>
    /// <param name="title">The title.</param>
    /// <param name="defaultText">The default text.</param>
    /// <param name="defaultAsInput">If set to <c>true</c> the default text will be added to the input field and not the default label.</param>
    /// <param name="resultAction">The result action.</param>
    public void Show(World world, string title, string defaultText, bool defaultAsInput, System.Action<bool, string> resultAction)
    {
        // Shown before the fields are filled. The guard in Show(world, bool) makes a repeat call
        // while visible do nothing, so reopening only refills the fields and replaces the
        // callback.
        Show(world, true);

        if (defaultAsInput)
        {
            InputField.text = defaultText;
            DefaultLabel.text = string.Empty;
        }
        else
        {
            InputField.text = string.Empty;
            DefaultLabel.text = defaultText;
        }

        HelperMethods.SetLocalizedString(TitleLabel, title);
        
        // Puts focus on the input field so typing can start without a click. EventSystem.current
        // is null when the scene has no event system.
        if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(InputField.gameObject);

        _action = resultAction;
    }

    public override void UpdateUi(World world)
    {
        if (!IsShown())
            return;

        // Yes is only interactable once the text holds at least one non-whitespace character.
        YesButton.interactable = !string.IsNullOrWhiteSpace(InputField.text);

        // Ok.
        if (YesButton.Pressed())
        {
            // The callback runs before the pop-up hides, with true and the typed text.
            _action(true, InputField.text);
            Show(world, false);
        }
        // Cancel.
        else if (NoButton.Pressed())
        {
            // Cancel still passes the current text, but with false as the flag.
            _action(false, InputField.text);
            Show(world, false);
        }
    }

    public override void Show(World world, bool show)
    {
        // Skips calls that ask for the state already in place, so the base show or hide logic
        // never repeats.
        if (show == IsShown()) return;

        base.Show(world, show);
    }

    /// <summary>
    ///     Toggles the panel.
    /// </summary>
    /// <param name="world">The world.</param>
    public void Toggle(World world)
    {
        Show(world, !IsShown());
    }
}
