using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
///     The notification log entry.
/// </summary>
public class NotificationLogEntry : MonoBehaviour
{
    /// <summary>
    ///     The time stamp label.
    /// </summary>
    public TextMeshProUGUI TimeStampLabel;

    /// <summary>
    ///     The text label.
    /// </summary>
    public TextMeshProUGUI TextLabel;

    /// <summary>
    ///     The background.
    /// </summary>
    public Image Background;

    /// <summary>
    ///     The notification data.
    /// </summary>
    [HideInInspector]
    public NotificationData NotificationData;

    /// <summary>
    ///     Initializes the specified parent.
    /// </summary>
    /// <param name="parent">The parent.</param>
    /// <param name="world">The world.</param>
    /// <param name="data">The data.</param>
    public void Init(NotificationLogPanel parent, World world, NotificationData data)
    {
        NotificationData = data;
        string notificationText;
        // With parameters, the message is taken without RTL fixing, the parameters are inserted,
        // and the RTL fix is applied once to the finished text. Without parameters the plain
        // ToString result is used.
        if (NotificationData.LocaParams != null && NotificationData.LocaParams.Count > 0)
        {
            notificationText = NotificationData.Setting.Message.ToStringNoRTL();
            I2.Loc.LocalizationManager.ApplyLocalizationParams(ref notificationText, NotificationData.LocaParams);

            notificationText = I2.Loc.LocalizationManager.FixRTL_IfNeeded(notificationText);
        }
        else
        {
            notificationText = NotificationData.Setting.Message.ToString();
        }

        HelperMethods.SetLocalizedString(TimeStampLabel, TimeSystem.GetTimeOfDayString(data.Time));
        HelperMethods.SetLocalizedString(TextLabel, notificationText);

        // Colors are looked up by category index, then by severity index. Both enum values must
        // fall inside the arrays configured in the notification settings.
        NotificationSettings.LogCategorySeverity.ColorPair pair = Game.Settings.Notifications.CategoryColors[(int)NotificationData.Setting.Category].SeverityColors[(int)NotificationData.Setting.Severity];
        Background.color = pair.BackgroundColor;
        TextLabel.color = pair.TextColor;
    }
}
