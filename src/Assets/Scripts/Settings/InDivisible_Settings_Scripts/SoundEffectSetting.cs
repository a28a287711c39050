/*
 * Describes how one sound effect plays: the clip and optional faster-speed variants, the mixer
 * group, volume and pitch ranges, and 2D or 3D rolloff.
 */
using UnityEngine;
using UnityEngine.Audio;

[CreateAssetMenu(fileName = "SoundEffect", menuName = "Settings/Sounds/SoundEffect")]
public class SoundEffectSetting : ScriptableObject
{

	[Range(0, 256)]
	public byte Priority = 128;

	public AudioClip Clip;

	[Space]
	public bool DifferentSpeedVersions;
	public AudioClip Clip_2x;
	public AudioClip Clip_4x;

	[Space]
	public AudioMixerGroup Group;

	[Space]
	public Range Volume = new Range() { Min = 1, Max = 1 };
	public Range Pitch = new Range() { Min = 1, Max = 1 };
	public bool UseTimescaleAsPitch;

	[Space]
	public bool Is2DSound = true;
	public AudioRolloffMode VolumeRolloff;

	public float MinDistance;
	public float MaxDistance;
	public AnimationCurve CustomRolloff;
	/// <summary>
	/// True for 2D sounds or non-Custom rolloff, where CustomRolloff has no effect.
	/// </summary>
	private bool HideCustomRolloff => Is2DSound || VolumeRolloff != AudioRolloffMode.Custom;
}
