/*
 * Each layer gets its own AudioSource on this object, tracked by a Track with a 0 to 1 fade factor
 * and a signed fade speed. Music and environment tracks fade independently, chosen by their
 * Environment flag. Update advances fades on unscaled time and destroys sources that have faded
 * out. After FadeAllOutAndDestroy, the object removes itself once no track is left.
 */
using System.Collections.Generic;
using UnityEngine;

// Plays the music and environment loops (each a set of layered clips), cross-fading when they change.
public class MusicPlayer : MonoBehaviour
{
    public MusicSetting StartMusic;
    public float FadeOutTime = 1f;

    private class Track
    {
        public AudioSource Source;
        public bool Environment;
        public float Volume;
        public float Fade;
        /// <summary>
        /// The fade factor changes by this much per second. A positive speed fades in, a negative
        /// one fades out.
        /// </summary>
        public float FadeSpeed;
    }

    private readonly List<Track> _tracks = new List<Track>();
    private MusicSetting _music;
    private MusicSetting _environmentMusic;
    private bool _destroyWhenSilent;

    public void Start()
    {
        if (StartMusic != null)
        {
            _music = StartMusic;
            // FadeOutTime doubles as the fade-in time of the start music, and the environment loop
            // stays unset.
            StartLayers(StartMusic, false, FadeOutTime);
        }
    }

    public void PlayBiomeMusic(MusicSetting music, MusicSetting environmentMusic)
    {
        var fadeTime = Game.Settings.AudioSettings.MusicCrossFadeTime;
        // Settings are compared by reference, so the same setting keeps playing uninterrupted. A
        // null setting only fades out the old layers.
        if (music != _music)
        {
            FadeOut(false, fadeTime);
            StartLayers(music, false, fadeTime);
            _music = music;
        }
        if (environmentMusic != _environmentMusic)
        {
            FadeOut(true, fadeTime);
            StartLayers(environmentMusic, true, fadeTime);
            _environmentMusic = environmentMusic;
        }
    }

    public void FadeAllOutAndDestroy()
    {
        FadeOut(false, FadeOutTime);
        FadeOut(true, FadeOutTime);
        _destroyWhenSilent = true;
    }

    public void Update()
    {
        // The loop runs backwards so RemoveAt does not skip the next track.
        for (int i = _tracks.Count - 1; i >= 0; i--)
        {
            var track = _tracks[i];
            // With a 2 s fade the speed is 0.5, so after 1 s a layer plays at half its Volume.
            track.Fade = Mathf.Clamp01(track.Fade + track.FadeSpeed * Time.unscaledDeltaTime);
            track.Source.volume = track.Volume * track.Fade;
            // Only tracks fading out are removed. A track that has faded in stays clamped at 1.
            if (track.FadeSpeed < 0 && track.Fade <= 0f)
            {
                track.Source.Stop();
                Destroy(track.Source);
                _tracks.RemoveAt(i);
            }
        }

        if (_destroyWhenSilent && _tracks.Count == 0)
        {
            Destroy(gameObject);
        }
    }

    private void StartLayers(MusicSetting music, bool environment, float fadeTime)
    {
        if (music == null)
        {
            return;
        }

        foreach (var layer in music.Layers)
        {
            var source = gameObject.AddComponent<AudioSource>();
            source.clip = layer.Clip;
            source.outputAudioMixerGroup = layer.Group;
            source.loop = true;
            // Sources start silent, and the next Update sets their real volume.
            source.volume = 0f;
            source.Play();
            _tracks.Add(new Track
            {
                Source = source,
                Environment = environment,
                Volume = layer.Volume,
                Fade = fadeTime > 0 ? 0f : 1f,
                FadeSpeed = fadeTime > 0 ? 1f / fadeTime : 0f
            });
        }
    }

    private void FadeOut(bool environment, float fadeTime)
    {
        foreach (var track in _tracks)
        {
            if (track.Environment == environment)
            {
                // A zero fade time drives the fade factor to 0 on the next Update with elapsed
                // time, so the track is stopped and removed in that frame.
                track.FadeSpeed = fadeTime > 0 ? -1f / fadeTime : -float.MaxValue;
            }
        }
    }
}
