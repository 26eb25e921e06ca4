/*
 * Tracks one sound for its lifetime on an AudioSource borrowed from AudioService. Start sets the
 * volume, and pan when there is an emitter, then plays or schedules. Update runs each frame: it
 * refreshes spatial volume and, once the source has stopped, Complete removes owned listeners,
 * returns the source and marks the sound done. Volume is the product of request volume, effect
 * volume, spatial factor and fade, and fades tween the fade factor with DOTween. A mock has no
 * source and starts done, so most calls do nothing on it.
 */
using DG.Tweening;
using Meve.BuiltinServices;
using Meve.Worlds.Events;
using Meve.Worlds.Services;
using UnityEngine;
using System.Collections.Generic;
using Slipways.General.Timing;

namespace Slipways.General.Audio
{
	public class PlayingSound
	{
		/// <summary>
		/// Subtracted so that the horizontal centre of the screen maps to zero.
		/// </summary>
		static readonly Vector2 VHalves = new Vector2(0.5f, 0.5f);
		
		ServiceRegistry _services = default!;
		AudioService _audioSrv = default!;

		public SoundCue Cue => Request.cue;
		public SoundEffectData Sound { get; private set; }
		public AudioSource? Source { get; private set; }
		public SoundRequest Request { get; private set; }
		/// <summary>
		/// Valid only while Source is set; Complete clears it.
		/// </summary>
		public AudioClip Clip => Source!.clip;

		List<IEventListener>? OwnedListeners { get; set; }
		
		public bool IsMock => Source == null;
		public bool IsDone { get; private set; }
		public float Fade => _volumeFade;

		float _spatialVolume = 1;
		float _volumeFade = 1;

		public PlayingSound(ServiceRegistry services, AudioSource? source, SoundEffectData sound, SoundRequest request)
		{
			_services = services;
			_audioSrv = services.Get<AudioService>();
			Source = source;
			Sound = sound;
			Request = request;
			// The fade factor starts from the request, so a sound can begin quieter than full.
			_volumeFade = request.fade;
		}

		public void FadeOut(float? duration = null)
		{
			if (IsMock) return;

			// Without an explicit duration, the request's linger is used.
			var finalDuration = duration ?? Request.linger;

			DOTween.Kill(this);
			DOTween.To(() => _volumeFade, v => {
				_volumeFade = v;
				UpdateVolume();
			}, 0, finalDuration).OnComplete(StopImmediately);
		}

		public void FadeTo(float volume, float duration)
		{
			if (IsMock) return;
			
			// Cancels any tween registered under this object, such as an earlier FadeTo, so two
			// tweens never fight over the fade.
			DOTween.Kill(this);
			
			DOTween.To(
				() => _volumeFade,
				v => {
					_volumeFade = v;
					UpdateVolume();
				},
				volume,
				duration
			).SetId(this);
		}
		
		public void SetFade(float volume)
		{
			if (IsDone || IsMock) return;
			
			DOTween.Kill(this);
			
			_volumeFade = volume;
			UpdateVolume();
		}
		
		public void StopImmediately()
		{
			if (IsMock || IsDone) return;
			// Only stops playback; the source is returned to the pool later, when Update sees that
			// it is no longer playing.
			Source!.Stop();
		}

		/// <summary>
		/// For a mock, IsDone is true, so Source is never dereferenced.
		/// </summary>
		public bool IsPlaying => !IsDone && Source!.isPlaying;

		public static PlayingSound EmptyMock(ServiceRegistry services, SoundRequest request)
			=> new PlayingSound(services, null, default, request) { IsDone = true };

		public void OwnListener(IEventListener listener)
		{
			if (IsMock) return;
			
			if (OwnedListeners == null)
				OwnedListeners = new List<IEventListener>() { listener };
			else
				OwnedListeners.Add(listener);
		}

		public void Start()
		{
			// Spatial volume is computed before the first volume update, so a distant emitter does
			// not start at full volume.
			if (Request.emitter != null)
				UpdateSpatialSound();
			UpdateVolume();
			
			if (Request.scheduledOn.HasValue)
				Source?.PlayScheduled(Request.scheduledOn.Value);
			else
				Source?.Play();
		}

		public bool Update()
		{
			// Update the spatial sound volume
			if (Request.emitter != null)
			{
				UpdateSpatialSound();
				UpdateVolume();
			}

			// Returns true exactly once, on the frame the sound finishes, so that AudioService
			// drops it from its set.
			if (IsMock || !Source!.isPlaying)
			{
				Complete();
				return true;
			}

			return false;
		}

		private void Complete()
		{
			// Guards against completing twice and returning the same source to the pool twice.
			if (IsDone) return;

			if (OwnedListeners != null)
			{
				var eventSystem = _services.Get<EventSystem>();
				foreach (var lsn in OwnedListeners)
					eventSystem.RemoveListener(lsn);
				OwnedListeners = null;
			}
			
			_audioSrv.UnlockSource(Source!);
			Source = null;
			IsDone = true;
		}

		void UpdateVolume()
		{
			// For example, request 0.8 × effect 0.5 × spatial 1 × fade 0.5 gives 0.2.
			var vol = Request.volume * Sound.volume * _spatialVolume * _volumeFade;
			Source!.volume = vol;
		}

		void UpdateSpatialSound()
		{
			var cameraView = _services.Get<CameraService>().Camera;
			// Both axes are divided by screen width; on a 1920-wide screen an emitter at x = 1440
			// gives n.x = 0.25, which pans to 0.375 at a strength of 1.5.
			var n = (Vector2) cameraView.WorldToScreenPoint(Request.emitter!.position) / Screen.width - VHalves;
			var z = Mathf.Abs(cameraView.transform.position.z - Request.emitter.position.z);

			// With the default 0.09 and 6.25, a squared offset of 3.17 gives (6.25 − 3.17) / 6.16
			// = 0.5.
			var spatialVolume = Mathf.InverseLerp(_audioSrv.silenceDistanceSquared, _audioSrv.fullVolumeDistanceSquared, n.sqrMagnitude);
			if (Request.depthSound)
			{
				var depthVolume = Mathf.InverseLerp(_audioSrv.silenceZ, _audioSrv.fullVolumeZ, z);
				spatialVolume *= depthVolume;
			}
			
			_spatialVolume = Mathf.Clamp01(spatialVolume);
			Source!.panStereo = Mathf.Clamp(n.x * _audioSrv.panningStrength, -1, 1);
		}
	}
}
