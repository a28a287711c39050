using System;
using QFSW.QC;
using UnityEngine;

/// <summary>
/// System to handle game time.
/// </summary>
public static class TimeSystem
{
    /// <summary>
    /// Copies Days into PreviousDays so a loaded world that is already past day 0 shows no "new
    /// day" notification on its first update, then resets the speed to 1 (subject to the
    /// GetMaxSpeed cap).
    /// </summary>
    public static void Init(World world)
    {
        world.Time.PreviousDays = world.Time.Days;
        SetTimeScale(world, 1);
    }

    /// <summary>
    /// Runs once per frame. Time.timeScale is set from IsPaused before the pause input and
    /// game-over checks below, so a pause change made in this call only reaches timeScale on the
    /// next call.
    /// </summary>
    public static void UpdateTime(World world)
    {
        // Time control: Either paused or set time scale.
        Time.timeScale = world.Time.IsPaused ? 0 : world.Time.SelectedTimeScale;
        // Adjust the physics based on the time scale.
        Time.fixedDeltaTime = 0.02f * Time.timeScale;

        // PAUSED: Do not change delta time.
        world.Time.UnscaledDeltaTime = Time.unscaledDeltaTime;
        // Update the world time.
        world.Time.Time += Time.deltaTime;
        // Whole seconds, rounded down: 12.9 becomes 12.
        world.Time.TimeInSeconds = (int)Math.Floor(world.Time.Time);

        // The pause key is ignored while the console is open, so console input cannot toggle
        // pause.
        if (Game.Settings.GameActionSettings.PauseAction.action.triggered
            && !Game.SceneReferences.Console.IsActive)
        {
            // A manual call always applies and sets IsManuallyPaused, so automatic calls cannot
            // unpause it.
            Pause(world, !IsPaused(world), true);
        }

        if (world.IsGameOver)
        {
            // Runs every frame once the game is over. While already paused, the non-manual call
            // returns at once.
            Pause(world, true);
        }

        world.Time.DeltaTime = Time.deltaTime;

        if (IsPaused(world))
        {
            // Log10(0) is negative infinity, which the clamp turns into -80 dB, muting SFX while
            // paused.
            GameSettings.Instance.MainMixer.SetFloat("SFXVolume", PercentageToDecibel(0));
        }
        else
        {
            // Linear volume to decibels: 0.5 gives about -6 dB, 1 gives 0 dB.
            GameSettings.Instance.MainMixer.SetFloat("SFXVolume", PercentageToDecibel(GameSettings.Instance.SfxVolume));
        }

        // Fires only when Days increases. A jump of several days shows a single notification, and
        // a decrease shows none.
        if (world.Time.Days > world.Time.PreviousDays)
        {
            UISystem.ShowNotification(world, Game.Settings.Notifications.NewDay, "Day", world.Time.Days.ToString());
        }
        // Updated every frame, so each day change is reported only once.
        world.Time.PreviousDays = world.Time.Days;
    }


    /// <summary>
    /// Returns a string representation of the time as a date.
    /// </summary>
    /// <param name="time">The time (in seconds)</param>
    /// <returns></returns>
    public static string GetDateString(double worldTime)
    {
        // Takes the hour within the current day. With SecondsPerDay = 600 and worldTime = 1350,
        // this is 2.25 days: Hours = 6, days = 2.
        var timeSpan = TimeSpan.FromDays(worldTime / Game.Settings.SecondsPerDay);
        var hours = timeSpan.Hours;
        // Integer division gives whole days elapsed: floor(1350) / 600 = 2.
        int days = (int)Math.Floor(worldTime) / Game.Settings.SecondsPerDay;

        var stringRef = I2.Loc.LocalizationManager.GetTranslation("Common/Time/TotalTime");
        // "D2" zero-pads, so 6 becomes "06".
        I2.Loc.LocalizationManager.ApplyLocalizationParams(ref stringRef, "Hours", hours.ToString("D2"));
        I2.Loc.LocalizationManager.ApplyLocalizationParams(ref stringRef, "Days", days.ToString("F0"));
        stringRef = I2.Loc.LocalizationManager.FixRTL_IfNeeded(stringRef);
        return stringRef;
    }

    /// <summary>
    /// Returns a string representation of the time as a duration.
    /// </summary>
    /// <param name="time">The time (in seconds)</param>
    /// <returns></returns>
    public static string GetTimeString(double worldTime)
    {
        // Same computation as GetDateString. Only the localization term differs.
        var timeSpan = TimeSpan.FromDays(worldTime / Game.Settings.SecondsPerDay);
        var hours = timeSpan.Hours;
        var days = (int)Math.Floor(worldTime) / Game.Settings.SecondsPerDay;

        var stringRef = I2.Loc.LocalizationManager.GetTranslation("Common/Time/DurationTime");
        I2.Loc.LocalizationManager.ApplyLocalizationParams(ref stringRef, "Hours", hours.ToString("D2"));
        I2.Loc.LocalizationManager.ApplyLocalizationParams(ref stringRef, "Days", days.ToString("F0"));
        stringRef = I2.Loc.LocalizationManager.FixRTL_IfNeeded(stringRef);
        return stringRef;
    }

    /// <summary>
    /// Returns a string representation of the time as a duration.
    /// </summary>
    /// <param name="time">The time (in seconds)</param>
    /// <returns></returns>
    public static string GetTimeString(float worldTime)
    {
        // Float overload. The division happens in float before it is widened to double for
        // TimeSpan.
        var timeSpan = TimeSpan.FromDays(worldTime / Game.Settings.SecondsPerDay);
        var hours = timeSpan.Hours;
        var days = Mathf.FloorToInt(worldTime) / Game.Settings.SecondsPerDay;

        var stringRef = I2.Loc.LocalizationManager.GetTranslation("Common/Time/DurationTime");
        I2.Loc.LocalizationManager.ApplyLocalizationParams(ref stringRef, "Hours", hours.ToString("D2"));
        I2.Loc.LocalizationManager.ApplyLocalizationParams(ref stringRef, "Days", days.ToString("F0"));
        stringRef = I2.Loc.LocalizationManager.FixRTL_IfNeeded(stringRef);
        return stringRef;
    }

    /// <summary>
    /// Returns the time of day as a string.
    /// </summary>
    /// <param name="time">The time (in seconds)</param>
    /// <returns></returns>
    public static string GetTimeOfDayString(double worldTime)
    {
        // Only the hour within the day is shown. Whole days are dropped.
        var timeSpan = TimeSpan.FromDays(worldTime / Game.Settings.SecondsPerDay);
        var hours = timeSpan.Hours;

        var stringRef = I2.Loc.LocalizationManager.GetTranslation("Common/Time/TimeOfDay");
        I2.Loc.LocalizationManager.ApplyLocalizationParams(ref stringRef, "Hours", hours.ToString("D2"));
        stringRef = I2.Loc.LocalizationManager.FixRTL_IfNeeded(stringRef);
        return stringRef;
    }

    /// <summary>
    /// Night covers hours 21 through 5, that is 21:00 to 05:59 on the scaled day clock. With
    /// SecondsPerDay = 600, that is world second 525 of each day through second 149 of the next.
    /// </summary>
    public static bool IsNight(World world)
    {
        var timeSpan = TimeSpan.FromDays(world.Time.Time / Game.Settings.SecondsPerDay);
        var hours = timeSpan.Hours;
        return hours >= 21 || hours <= 5;
    }

    /// <summary>
    /// Expects a linear 0–1 volume. The result is clamped to the mixer's -80..0 dB range, so values
    /// above 1 stay at 0 dB.
    /// </summary>
    private static float PercentageToDecibel(float volume)
    {
        return Mathf.Clamp(20 * Mathf.Log10(volume), -80, 0);
    }

    /// <summary>
    /// Maximum selectable speed: 4, or 100 when the debug unlock is set.
    /// </summary>
    public static int GetMaxSpeed()
    {
        if (!Game.Data.DebugData.UnlockTimeScale)
        {
            return 4;
        }
        else
        {
            return 100;
        }
    }

    /// <summary>
    /// Sets the current time depending on a time scale.
    /// </summary>
    public static void SetTimeScale(World world, int scale)
    {
        // Only the upper bound is clamped. Values at or below the maximum pass unchanged.
        world.Time.SelectedTimeScale = Mathf.Min(scale, GetMaxSpeed());
    }

    /// <summary>
    /// Pauses the current game time.
    /// </summary>
    public static void Pause(World world, bool pause, bool manual = false)
    {
        if (world == null)
        {
            return;
        }

        // If the state is the same, do nothing.
        if (!manual)
        {
            // An automatic call does nothing if the state already matches, and it never lifts a
            // manual pause. Only a manual call can end one.
            if (world.Time.IsPaused == pause || (!pause && world.Time.IsManuallyPaused))
            {
                return;
            }
        }

        world.Time.IsPaused = pause;
        // The manual flag is true only for a manual pause. Any unpause clears it.
        world.Time.IsManuallyPaused = pause && manual;

        // If pausing: Store last screenToWorld matrix and pause Sounds.
        if (pause && Game.SceneReferences.Camera != null)
        {
            // Snapshot of projection × worldToCamera taken when pausing. It is skipped when there
            // is no camera, leaving the previous value.
            world.CameraMovement.PauseWorldToScreenMatrix = Game.SceneReferences.Camera.projectionMatrix * Game.SceneReferences.Camera.worldToCameraMatrix;
        }
    }

    /// <summary>
    /// Returns if the game is paused.
    /// </summary>
    public static bool IsPaused(World world)
    {
        return world.Time.IsPaused;
    }
}
