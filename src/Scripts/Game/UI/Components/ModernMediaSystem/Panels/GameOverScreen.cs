/*
 * Follows world.IsGameOver every frame: the screen is shown while the flag is set and hidden
 * otherwise, and the Show override skips calls that would not change visibility. While shown, the
 * reason label is refreshed from world.GameOverReason. The continue button clears the
 * first-session flag and loads the start screen scene.
 */
using TMPro;
using UnityEngine.SceneManagement;
using Assets.Scripts.Gameplay.Plants;

/// <summary>
///     The game over screen.
/// </summary>
public class GameOverScreen : PopUpComponent
{
    public ExposedButton ContinueButton;

    public TextMeshProUGUI GameOverReason;

    /// <summary>
    ///     Initializes the panel.
    /// </summary>
    /// <param name="world">The world.</param>
    public override void Init(World world)
    {
        InitPopUp(null, PopUpWindowOption.AutoPause | PopUpWindowOption.AutoCloseOther | PopUpWindowOption.Unclosable);
        base.Init(world);
        Show(world, false);
        ContinueButton.interactable = true;
    }

    public override void UpdateUi(World world)
    {
        if (world.IsGameOver)
        {
            Show(world, true);
            // Selected again every frame while the game is over, so gamepad focus keeps returning
            // to the continue button.
            if (UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad)
            {
                ContinueButton.Select();
            }
        }
        else
        {
            Show(world, false);
        }

        if (IsShown())
        {
            HelperMethods.SetLocalizedString(GameOverReason, world.GameOverReason);

            if (ContinueButton.Pressed())
            {
                Game.Data.FirstSessionStart = false;
                SceneManager.LoadScene("Scenes/Startscreen");
            }
        }
    }

    public override void Show(World world, bool show)
    {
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
