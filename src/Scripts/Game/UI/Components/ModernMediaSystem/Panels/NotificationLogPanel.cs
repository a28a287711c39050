using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
///     The notification log panel.
/// </summary>
public class NotificationLogPanel : UIComponent
{
    /// <summary>
    ///     The entries.
    /// </summary>
    private LinkedList<NotificationLogEntry> _entries;

    /// <summary>
    ///     The entry prefab.
    /// </summary>
    public NotificationLogEntry EntryPrefab;

    /// <summary>
    ///     The entry container.
    /// </summary>
    public RectTransform EntryContainer;

    /// <summary>
    /// The maximum amount of log entries saved.
    /// </summary>
    public int MaxCount;

    /// <summary>
    /// The notification log scroll rect.
    /// </summary>
    public ScrollRect ScrollRect;

    /// <summary>
    /// These fields gather sound requests from AddNotification during a frame. UpdateUi consumes
    /// and clears them, so at most one notification sound plays per frame.
    /// </summary>
    private bool _isUserScrolling; //user cursor is currently over the logfile area
    private bool _normalSoundThisFrame; //played normal notification sound this frame?
    private bool _warningSoundThisFrame; //played warning notification sound this frame?
    private NotificationSetting _overrideNotification;

    /// <summary>
    ///     Initializes.
    /// </summary>
    /// <param name="world">The world.</param>
    public override void Init(World world)
    {
        FillLogEntries(world);
    }

    /// <summary>
    ///     Updates the user interface.
    /// </summary>
    public override void UpdateUi(World world)
    {
        _isUserScrolling = InputSystem.IsMouseOverLogfile(world);
        // Priority: the warning sound first, then an override sound, then the normal sound.
        if (_warningSoundThisFrame)
        {
            AudioSystem.PlaySoundEffect(Game.Settings.AudioSettings.DefaultNotificationWarning, world.Input.Hover.ToWorldPosition);
        }
        else if (_overrideNotification != null)
        {
            AudioSystem.PlaySoundEffect(_overrideNotification.SoundEffect, world.Input.Hover.ToWorldPosition);
        }
        else if (_normalSoundThisFrame)
        {
            AudioSystem.PlaySoundEffect(Game.Settings.AudioSettings.DefaultNotificationNormal, world.Input.Hover.ToWorldPosition);
        }

        // Cleared after playing so the next frame starts with no pending sound.
        _normalSoundThisFrame = false;
        _warningSoundThisFrame = false;
        _overrideNotification = null;
    }

    /// <summary>
    ///     Fills the log entries.
    /// </summary>
    /// <param name="world">The world.</param>
    private void FillLogEntries(World world)
    {
        _entries = new LinkedList<NotificationLogEntry>();

        //Delete all existing entries (e.g. design time debugging).
        foreach (Transform child in EntryContainer)
        {
            Destroy(child.gameObject);
        }

        //Fill with item from the notification system.
        foreach (NotificationData notificationData in world.Notifications.NotificationEntries.ToList())
        {
            // The entries are iterated from a copy. Once MaxCount is reached, AddNotification
            // calls UISystem.RemoveNotification, and the copy keeps that removal off the
            // collection being enumerated.
            AddNotification(world, notificationData);
        }
    }

    /// <summary>
    ///     Adds the notification.
    /// </summary>
    /// <param name="world">The world.</param>
    /// <param name="data">The data.</param>
    public void AddNotification(World world, NotificationData data)
    {
        //sometimes this gets called before the init, i dont want to touch the execution order, so this should fix the issue
        if (_entries == null) return;

        // Keeps the log at MaxCount entries. The oldest entry is removed from the world's
        // notification data and from the view before the new one is added.
        if (_entries.Count >= MaxCount)
        {
            //Remove oldest notification data
            var firstEntry = _entries.First;
            UISystem.RemoveNotification(world, firstEntry.Value.NotificationData);
            //remove oldest visible notification
            _entries.RemoveFirst();
            Destroy(firstEntry.Value.gameObject);
        }

        //Play sound effect (but possibly override with a notification-global sound effect).
        if (data.Setting.OverrideSoundEffect)
        {
            _overrideNotification = data.Setting;
        }
        else
        {
            switch (data.Setting.Severity)
            {
                // Any severity other than Warning falls through to the normal sound.
                default:
                case ELogSeverity.Normal:
                {
                    _normalSoundThisFrame = true;
                    break;
                }
                case ELogSeverity.Warning:
                {
                    _warningSoundThisFrame = true;
                    break;
                }
            }
        }

        NotificationLogEntry entry = Instantiate(EntryPrefab, EntryContainer);
        entry.Init(this, world, data);
        _entries.AddLast(entry);

        // Skipped while the cursor is over the log, as measured in the last UpdateUi, so the view
        // does not jump while the user reads it.
        if (!_isUserScrolling && !Game.SceneReferences.UIRoot.UIHidden)
        {
            StartCoroutine(AutoScroll());
        }

    }

    private IEnumerator AutoScroll()
    {
        // Rebuilds the layout so the content size includes the new entry. It then scrolls to the
        // bottom (0) after two end-of-frame waits.
        LayoutRebuilder.ForceRebuildLayoutImmediate(EntryContainer);
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        ScrollRect.verticalNormalizedPosition = 0;
    }
}
