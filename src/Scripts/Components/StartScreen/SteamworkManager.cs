using Steamworks;

/// <summary>
///     Opens the game's Steam pages in the Steam overlay.
/// </summary>
public static class SteamworkManager
{
    private const string StorePageUrl = "https://store.example/app/onbu";
    private const string DeveloperPageUrl = "https://store.example/developer/onbu";

    public static void ShowStorePage()
    {
        SteamOverlay.OpenWebPage(StorePageUrl);
    }

    public static void ShowDeveloperPage()
    {
        SteamOverlay.OpenWebPage(DeveloperPageUrl);
    }
}
