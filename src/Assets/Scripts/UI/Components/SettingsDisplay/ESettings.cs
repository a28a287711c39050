/*
 * Serializable enums for the settings screen: the category tabs and a normal or inverted scroll
 * direction.
 */
namespace Assets.Scripts.UI.Components.SettingsDisplay
{
    [System.Serializable]
    public enum ESettingsCategory
    {
        General,
        Graphics,
        Controls,
        Audio,
        Twitch,
    }

    [System.Serializable]
    public enum EScrollDirection
    {
        Normal,
        Inverted,
    }
}
