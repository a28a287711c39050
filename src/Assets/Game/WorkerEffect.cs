/*
 * Plays particle and sound effects that follow one worker's animation, then returns itself to a
 * Lean pool once that animation ends. Init records which worker, animation and frame variant the
 * effect belongs to, and the longest particle duration. Each Update looks the worker up again,
 * copies its position and camera-facing rotation, and calls ApplyFrame when the frame index
 * changes. It also starts or moves the looping sounds. When the world is gone or the worker no
 * longer matches, Return stops the loops and particles and despawns.
 */
using UnityEngine;

public class WorkerEffect : MonoBehaviour {

	public Particle[] Particles;
	public Sound[] Sounds;
	public bool DontRotateWithCamera;

	/// <summary>
	/// Init sets this to -1, so the first Update applies whatever frame the worker is on.
	/// </summary>
	private int _lastFrame;

	private short _animationID;
	private AnimationType _animationType;
	private WorkerID _workerID;
	/// <summary>
	/// Largest main duration among the particle systems. Return uses it as the despawn delay so
	/// emitted particles can play out.
	/// </summary>
	private float _destroyDelay;
	private byte _frameVariant;

	[System.Serializable]
	public struct Particle {
		public ParticleSystem System;
		public ParticleFrameData[] Frames;

		[System.Serializable]
		public struct ParticleFrameData {
			public Transform Position;
			public int SpawnAmount;
		}
	}

	[System.Serializable]
	public struct Sound {
		public bool Loop;
		public int FrameIndex;
		public SoundEffectSetting Setting;
	}

	public void Init(Worker worker) {
		_lastFrame = -1;
		_animationID = worker.AnimationID;
		_animationType = worker.AnimationType;
		_frameVariant = worker.FrameVariantIndex;
		_workerID = worker.ID;

		for (int i = 0; i < Particles.Length; i++) {
			float duration = Particles[i].System.main.duration;
			if (duration > _destroyDelay) {
				_destroyDelay = duration;
			}
		}
	}

	public void Update() {
		World world = Game.Data.World;
		if (world == null) {
			Return(true);
			return;
		}

		Worker worker;
		// The effect stays alive only while the worker exists and still has the animation ID, type
		// and frame variant captured in Init.
		if (WorldUtil.GetWorker(world, _workerID, out worker) == true 
				&& worker.AnimationID == _animationID 
				&& worker.AnimationType == _animationType
				&& _frameVariant == worker.FrameVariantIndex) {

			Quaternion rot = world.CameraMovement.CurrentRotation;

			// A flipped animation adds a 180 degree yaw on top of the camera rotation.
			if (worker.AnimationFlipped) {
				rot *= Quaternion.Euler(0f, 180f, 0f);
			}

			if (DontRotateWithCamera == false) {
				transform.rotation = rot;
			}

			transform.position = worker.Position.ToWorldPosition();

			if (worker.FrameIndex != _lastFrame) {
				ApplyFrame(worker.FrameIndex);
			}

			// Looping sounds are started on the first matching Update and keyed by their setting;
			// later frames only move them to the effect. Two looping entries with the same setting
			// would make Dictionary.Add throw.
			if (_soundLoops == null) {
				_soundLoops = new System.Collections.Generic.Dictionary<SoundEffectSetting, AudioSource>();
				for (int i = 0; i < Sounds.Length; i++) {
					if (Sounds[i].Loop == true) {

						AudioSource sound = AudioSystem.StartSoundLoop(Sounds[i].Setting, transform.position);
						_soundLoops.Add(Sounds[i].Setting, sound);
					}
				}
			} else {
				foreach (var sound in _soundLoops) {
					sound.Value.transform.position = transform.position;
				}
			}


		} else {
			// Zeroes the stored worker ID, then despawns after the particle delay rather than at
			// once.
			_workerID.ID = 0;
			Return(false);
		}
	}

	/// <summary>
	/// Records the frame, then moves each particle system to that frame's marker and emits its
	/// spawn amount. Systems with fewer frames than the index are skipped. Non-looping sounds play
	/// once when their FrameIndex equals the frame.
	/// </summary>
	public void ApplyFrame(int frameIndex) {
		_lastFrame = frameIndex;

		for (int i = 0; i < Particles.Length; ++i) {
			var particle = Particles[i];
			if (particle.Frames.Length > frameIndex) {
				var frameData = particle.Frames[frameIndex];

				if (frameData.Position != null) {
					particle.System.transform.localPosition = frameData.Position.localPosition;
				}

				if (frameData.SpawnAmount > 0) {
					particle.System.Emit(frameData.SpawnAmount);
				}
			}
		}

		for (int i = 0; i < Sounds.Length; ++i) {
			var sound = Sounds[i];
			if (!sound.Loop && sound.FrameIndex == frameIndex) {
				AudioSystem.PlaySoundEffect(Sounds[i].Setting, transform.position);
			}
		}
	}

	private System.Collections.Generic.Dictionary<SoundEffectSetting, AudioSource> _soundLoops;

	/// <summary>
	/// A true argument (world missing) despawns with no delay; false waits _destroyDelay. Setting
	/// _soundLoops to null lets a pooled instance start its loops again.
	/// </summary>
	public void Return(bool immediately) {
		if (_soundLoops != null) {
			foreach (var sound in _soundLoops) {
				AudioSystem.StopSoundLoop(sound.Value);
			}
			_soundLoops.Clear();
			_soundLoops = null;
		}

		for (int i = 0; i < Particles.Length; ++i) {
			Particles[i].System.Stop();
		}

		float delay = immediately ? 0f : _destroyDelay;
		Lean.Pool.LeanPool.Despawn(this, delay);
	}
}
