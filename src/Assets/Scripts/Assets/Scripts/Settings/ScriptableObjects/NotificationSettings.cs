/*
 * Central table for notifications. It holds background and text colours per log category and
 * severity, and one NotificationSetting asset for each Onbu reaction, command response, state
 * change and village or world event. It also holds a death-reason array and the thresholds and
 * distance that tune some of these. A message's colours are found in two steps: CategoryColors by
 * category, then SeverityColors by severity.
 */
using Sirenix.OdinInspector;
using System;
using UnityEngine;
using Utilities;

public class NotificationSettings : ScriptableObject
{
    /// <summary>
    /// Nested per category so each category can colour its severities differently; a ColorPair
    /// holds the background colour behind the text and the text colour itself.
    /// </summary>
    [Serializable]
    public class LogCategorySeverity
    {
        [Serializable]
        public class ColorPair
        {
            public Color BackgroundColor;
            public Color TextColor;
        }

        [EnumArray(typeof(ELogSeverity))]
        public ColorPair[] SeverityColors;
    }

    [EnumArray(typeof(ELogCategory))]
    public LogCategorySeverity[] CategoryColors;

    [Header("Onbu Reactions")]
    public NotificationSetting OnbuReactionPoisoned;
    public NotificationSetting OnbuReactionSleepy;
    public NotificationSetting OnbuReactionHungry;
    public NotificationSetting OnbuReactionLowHealth;
    public NotificationSetting OnbuReactionHighTrust;
    public NotificationSetting OnbuReactionLowTrust;
    public NotificationSetting OnbuReactionShakeLowTrust;
    public NotificationSetting OnbuReactionSneeze;
    public NotificationSetting OnbuReactionPoop;

    [Header("Onbu Commands")]
    public NotificationSetting OnbuRejectionIgnored;
    public NotificationSetting OnbuRejectionAnnoyed;
    public NotificationSetting OnbuRejectionAlreadyFollowing;
    [Space]
    public NotificationSetting OnbuRejectionLowTrust;
    public NotificationSetting OnbuRejectionLowHealth;
    [Space]
    public NotificationSetting OnbuRejectionNoFood;
    public NotificationSetting OnbuRejectionLowFood;
    public NotificationSetting OnbuRejectionTooMuchFood;
    [Space]
    public NotificationSetting OnbuRejectionNoEnergy;
    public NotificationSetting OnbuRejectionLowEnergy;
    public NotificationSetting OnbuRejectionTooMuchEnergy;
    [Space]
    public NotificationSetting OnbuRejectionCannotReachFood;
    public NotificationSetting OnbuRejectionEating;
    /// <summary>
    /// OnbuAcceptCommand is the one positive response among the command notifications; the rest are
    /// rejections grouped by cause.
    /// </summary>
    [Space]
    public NotificationSetting OnbuAcceptCommand;

    [Header("Onbu State Changes")]
    public NotificationSetting OnbuStateWalk;
    public NotificationSetting OnbuStateRun;
    public NotificationSetting OnbuStateRest;
    public NotificationSetting OnbuStateSleep;
    public NotificationSetting OnbuStateGetUp;
    public NotificationSetting OnbuStateSit;
    public NotificationSetting OnbuStateEat;
    public NotificationSetting OnbuStateDie;

    [Header("Village")]
    public NotificationSetting PopulationLevelUp;
    public NotificationSetting PopulationLevelDown;
    public NotificationSetting ManyPoisoned;
    public NotificationSetting ManyStarving;
    /// <summary>
    /// One notification per worker death reason, laid out by EWorkerDeathReason.
    /// </summary>
    [EnumArray(typeof(EWorkerDeathReason))]
    public NotificationSetting[] WorkerDeathReasons;

    [Space]
    public NotificationSetting Researched;

    public NotificationSetting BuildingConstructed;
    public NotificationSetting BuildingCollapsed;
    public NotificationSetting BuildingCollapsedMultiple;

    [Space]
    public NotificationSetting NewDay;
    public NotificationSetting NewBiome;
    public NotificationSetting ApproachingWaypoint;

    /// <summary>
    /// Each warning percentage has a matching reset percentage, and the inspector keeps both
    /// between 0 and 1.
    /// </summary>
    [Header("Settings")]
    [Range(0f,1f)]
    public float PoisonedWarningPercentage;
    [Range(0f, 1f)]
    public float PosionedWarningResetPercentage;
    [Range(0f,1f)]
    public float StarvingWarningPercentage;
    [Range(0f, 1f)]
    public float StarvingWarningResetPercentage;

    /// <summary>
    /// A whole-number count of collapsed buildings, kept beside the single and multiple collapse
    /// notifications.
    /// </summary>
    public int MultipleCollapsedBuildingsThreshold;
    
    public float ApproachingWaypointDistance;
}
