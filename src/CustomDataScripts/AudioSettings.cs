/*
 * Central audio asset. It holds the prefabs for one-shot and occupant sound effects, the main and
 * SFX mixers, crossfade times, and named sound settings for UI, animal and zoom sounds. Its only
 * behaviour is toggling EditMode.
 */
using System;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;

[Serializable]
public class AudioSettings : ScriptableObject
{
    public AudioSource SoundEffectPrefab;
    public OccupantSoundEffect OccupantSoundEffectPrefab;

    public AudioMixer MainMixer;
    public AudioMixer SFXMixer;

    /// <summary>
    /// Hidden in the inspector but still serialized, because it is a public field.
    /// </summary>
    [HideInInspector]
    public AudioMixer[] AllMixers;

    public float MusicCrossFadeTime;
    public float SnapshotCrossFadeTime;

    public SoundEffectSetting BuildingPlacementSound;
    public SoundEffectSetting BuildingDeconstructionSound;
    public SoundEffectSetting HarvestSelectSound;
    public SoundEffectSetting CancelSound;
    public SoundEffectSetting DefaultButtonSound;
    public SoundEffectSetting BuildingMenuOpenSound;
    public SoundEffectSetting BuildingMenuCloseSound;
    public SoundEffectSetting ResearchPopUpSound;
    public SoundEffectSetting DefaultDecision;
    public SoundEffectSetting DefaultNotificationNormal;
    public SoundEffectSetting DefaultNotificationWarning;
    public SoundEffectSetting PriorityNoneSound;
    public SoundEffectSetting PriorityHighSound;
    public SoundEffectSetting PriorityHigherSound;
    public SoundEffectSetting PriorityHighestSound;

    public SoundEffectSetting Stomp;
    public SoundEffectSetting SitDown;
    public SoundEffectSetting StandUp;
    public SoundEffectSetting FallAsleep;
    public SoundEffectSetting Snore;
    public SoundEffectSetting WakeUp;
    public SoundEffectSetting Happy;
    public SoundEffectSetting Refuse;
    public SoundEffectSetting Eat;
    public SoundEffectSetting EatStart;
    public SoundEffectSetting EatStop;
    public SoundEffectSetting Sneeze;
    public SoundEffectSetting Shake;
    public SoundEffectSetting CatchFood;
    public SoundEffectSetting Heartbeat;

    public SoundEffectSetting ZoomInShort;
    public SoundEffectSetting ZoomOutShort;
    public SoundEffectSetting ZoomInLong;
    public SoundEffectSetting ZoomOutLong;

    /// <summary>
    /// Tweak Mode
    /// </summary>
    public bool EditMode;
    /// <summary>
    /// Flips EditMode and changes nothing else.
    /// </summary>
    public void ToggleEditMode()
    {
        EditMode = !EditMode;
    }
}
