/*
 * Plays pooled AudioSource instances configured from a SoundEffectSetting, with three lifetimes:
 * one-shot effects that despawn themselves after the clip ends, click sounds held in a shared list
 * until StopAllClickSounds stops and despawns them, and loops that run until the caller hands the
 * source to StopSoundLoop. Every source is spawned from LeanPool with the prefab in the audio
 * settings. Update separately cross-fades each mixer to a snapshot chosen by camera mode.
 */
using System.Collections.Generic;
using Lean.Pool;
using UnityEngine;
using UnityEngine.Audio;

public static class AudioSystem
{
    /// <summary>
    /// Click sounds get no timed despawn, so they stay spawned until StopAllClickSounds empties
    /// this list.
    /// </summary>
    private static readonly List<AudioSource> CurrentClickSounds = new List<AudioSource>();
    
    public static AudioSource PlaySoundEffect(SoundEffectSetting setting, Vector3 position = default)
    {
        // A null setting spawns nothing and returns null, so callers must handle a null source.
        if (setting == null) return null;
        Transform parent = Game.SceneReferences != null ? Game.SceneReferences.SoundEffectParent : null;
        AudioSource sound = LeanPool.Spawn(Game.Settings.AudioSettings.SoundEffectPrefab, position, Quaternion.identity, parent);

        var clip = setting.Clip;
        // Speed variants are only picked at time scales within 0.1 of 2 or 4; a scale of 3, or a
        // missing variant clip, keeps the base clip.
        if (setting.DifferentSpeedVersions && Time.timeScale > 1)
        {
            if (System.Math.Abs(Time.timeScale - 2) < 0.1f)
            {
                clip = setting.Clip_2x != null ? setting.Clip_2x : clip;
            }
            else if(System.Math.Abs(Time.timeScale - 4) < 0.1f)
            {
                clip = setting.Clip_4x != null ? setting.Clip_4x : clip;
            }
        }
        sound.clip = clip;
        sound.outputAudioMixerGroup = setting.Group;
        sound.volume = setting.Volume.Random();
        sound.loop = false;
        sound.pitch = setting.Pitch.Random();
        sound.spatialBlend = setting.Is2DSound ? 0 : 1;
        sound.rolloffMode = setting.VolumeRolloff;
        sound.minDistance = setting.MinDistance;
        sound.maxDistance = setting.MaxDistance;
        // Set after the random pitch, so it replaces it: at time scale 2 the clip plays at pitch
        // 2.
        if (setting.UseTimescaleAsPitch)
        {
            sound.pitch = Time.timeScale;
        }
        if (setting.VolumeRolloff == AudioRolloffMode.Custom && !setting.Is2DSound)
        {
            sound.SetCustomCurve(AudioSourceCurveType.CustomRolloff, setting.CustomRolloff);
        }

        sound.Play();

        // Returns the source to the pool once the clip has played at its final pitch, plus one
        // second: a 3 s clip at pitch 1.5 despawns after 3 / 1.5 + 1 = 3 s.
        LeanPool.Despawn(sound, clip.length / sound.pitch + 1f);

        return sound;
    }

    public static void StopAllClickSounds()
    {
        // Sources already destroyed compare equal to null under Unity's equality and are skipped;
        // the list is cleared either way.
        foreach (var sound in CurrentClickSounds)
        {
            if (sound != null)
            {
                sound.Stop();
                if(sound.gameObject != null)
                    LeanPool.Despawn(sound.gameObject);
            }
        }
        CurrentClickSounds.Clear();
    }
    
    public static void PlayClickSoundEffect(SoundEffectSetting setting, Vector3 position)
    {
        AudioSource sound = LeanPool.Spawn(Game.Settings.AudioSettings.SoundEffectPrefab, position, Quaternion.identity, Game.SceneReferences.SoundEffectParent);
        
        sound.clip = setting.Clip;
        sound.outputAudioMixerGroup = setting.Group;
        sound.volume = setting.Volume.Random();
        sound.loop = false;
        sound.pitch = setting.Pitch.Random();
        sound.spatialBlend = setting.Is2DSound ? 0 : 1;
        sound.rolloffMode = setting.VolumeRolloff;
        sound.minDistance = setting.MinDistance;
        sound.maxDistance = setting.MaxDistance;
        if (setting.UseTimescaleAsPitch)
        {
            sound.pitch = Time.timeScale;
        }
        if (setting.VolumeRolloff == AudioRolloffMode.Custom && !setting.Is2DSound)
        {
            sound.SetCustomCurve(AudioSourceCurveType.CustomRolloff, setting.CustomRolloff);
        }

        sound.Play();

        // Tracked so StopAllClickSounds can stop it; no despawn is scheduled here.
        CurrentClickSounds.Add(sound);
    }
    
    public static AudioSource StartSoundLoop(SoundEffectSetting setting, Vector3 position)
    {
        AudioSource sound = LeanPool.Spawn(Game.Settings.AudioSettings.SoundEffectPrefab, position, Quaternion.identity, Game.SceneReferences.SoundEffectParent);
        // Unlike the one-shot paths, nothing is despawned automatically and time scale affects
        // neither clip nor pitch.
        sound.loop = true;
        sound.clip = setting.Clip;
        sound.outputAudioMixerGroup = setting.Group;
        sound.volume = setting.Volume.Random();
        sound.pitch = setting.Pitch.Random();
        sound.spatialBlend = setting.Is2DSound ? 0 : 1;
        sound.rolloffMode = setting.VolumeRolloff;
        sound.minDistance = setting.MinDistance;
        sound.maxDistance = setting.MaxDistance;
        if (setting.VolumeRolloff == AudioRolloffMode.Custom  && !setting.Is2DSound)
        {
            sound.SetCustomCurve(AudioSourceCurveType.CustomRolloff, setting.CustomRolloff);
        }
        sound.Play();

        return sound;
    }

    public static void StopSoundLoop(AudioSource sound)
    {
        LeanPool.Despawn(sound);
    }

    public static void Update(World world)
    {
        // In edit mode the mixers are left on whatever snapshot they have.
        if (Game.Settings.AudioSettings.EditMode)
        {
            return;
        }

        foreach (AudioMixer mixer in Game.Settings.AudioSettings.AllMixers)
        {
            // StrategyView is the default; Animal and Overview camera modes swap in their own
            // snapshot, and a mixer without the chosen name is skipped.
            AudioMixerSnapshot snapshot = mixer.FindSnapshot("StrategyView");
            if (world.CameraMovement.CameraMode == CameraMode.Animal)
            {
                snapshot = mixer.FindSnapshot("AnimalView");
            }
            else if (world.CameraMovement.CameraMode == CameraMode.Overview)
            {
                snapshot = mixer.FindSnapshot("WorldMapView");
            }

            if (snapshot != null)
            {
                int timescale = world.Time.SelectedTimeScale;
                // The fade time is multiplied by the selected time scale: a 1.5 s setting at time
                // scale 2 passes 3 s to TransitionTo.
                snapshot.TransitionTo(Game.Settings.AudioSettings.SnapshotCrossFadeTime * timescale);
            }
        }
    }
}
