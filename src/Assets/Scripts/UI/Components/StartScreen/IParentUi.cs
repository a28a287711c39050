/*
 * Callbacks a parent UI exposes for navigation selection, refreshing and showing the loading
 * screen.
 */
namespace Assets.Scripts.UI.Components.StartScreen
{
    public interface IParentUi
    {
        void SelectNavigationObject();
        void RefreshUi();
        void ShowLoadingScreen();
    }
}
