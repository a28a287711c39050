using UnityEngine.SceneManagement;

/// <summary>
///     The pop up shown when exiting, offering to open the store page.
/// </summary>
public class ExitWishlistPopup : CloseableUIComponent
{
    public ExposedButton ExitButton;

    public ExposedButton WishlistButton;

    /// <summary>
    ///     Initializes the panel.
    /// </summary>
    /// <param name="world">The world.</param>
    public override void Init(World world)
    {
        // Starts hidden. It is shown only through Show or Toggle.
        gameObject.SetActive(false);
    }

    public override void UpdateUi(World world)
    {
        if (IsShown())
        {
            if (ExitButton.Pressed())
            {
                // Both buttons leave the same way. The wishlist button first opens the store page,
                // then clears FirstSessionStart and loads the start screen.
                Game.Data.FirstSessionStart = false;
                SceneManager.LoadScene("Scenes/Startscreen");
            }

            if (WishlistButton.Pressed())
            {
                SteamworkManager.ShowStorePage();
                Game.Data.FirstSessionStart = false;
                SceneManager.LoadScene("Scenes/Startscreen");
            }
        }
    }

    public override void Show(World world, bool show)
    {
        if (show == IsShown()) return;

        // The buttons are re-enabled on every real state change, both show and hide.
        ExitButton.interactable = true;
        WishlistButton.interactable = true;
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
