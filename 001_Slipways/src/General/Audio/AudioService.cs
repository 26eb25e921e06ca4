/*
 * Plays sound effects through a pool of AudioSource components on its own GameObject, and switches
 * mixer snapshots as the global game state and the application's focus change. Play resolves a cue
 * to effect data, either hardwired on the cue or looked up in sfxList through an index built in
 * OnInitialize. It then borrows a source, configures it and wraps it in a PlayingSound tracked in
 * _playing. Update polls the tracked sounds and drops finished ones, and each PlayingSound hands
 * its source back through UnlockSource. PrepareForCleanUp, QueueUp and CleanUp defer actions until
 * CleanUp raises AfterReady.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Meve.BuiltinServices;
using Meve.Extensions;
using Meve.Utilities;
using Meve.Worlds;
using Meve.Worlds.Events;
using Meve.Worlds.Services;
using Meve.Worlds.Views;
using Slipways.General.Scenes;
using Slipways.General.UserConfiguration;
using Slipways.Main;
using Slipways.Main.States;
using UnityEngine;
using UnityEngine.Audio;
using Tweening = Slipways.General.Animations.Tweening;

namespace Slipways.General.Audio
{
	public class AudioService : MonoBehaviourService
	{
		public static class Events
		{
			public static readonly Event<AudioService> AfterReady = new Event<AudioService>("AfterReady");
		}

		/// <summary>
		/// Read by PlayingSound when it computes stereo pan from an emitter's horizontal screen
		/// offset; the pan is clamped to -1..1.
		/// </summary>
		public float panningStrength = 1.5f;
		/// <summary>
		/// Both distances are compared against a squared normalized screen offset; 0.09 and 6.25
		/// correspond to offsets of 0.3 and 2.5.
		/// </summary>
		public float fullVolumeDistanceSquared = 0.09f;
		public float silenceDistanceSquared = 6.25f;
		/// <summary>
		/// Camera-to-emitter depth at or beyond silenceZ is silent, and at or below fullVolumeZ is
		/// full; this only applies to requests with depthSound set.
		/// </summary>
		public float silenceZ = 90;
		public float fullVolumeZ = 20;
		public float mixFadeDuration = 0.15f;

		public AudioMixer mainMix = default!;
		public AudioMixerSnapshot defaultMixSnapshot = default!;

		public SoundEffectList sfxList = default!;
		public AudioMixerGroup defaultSfxGroup = default!;

		/// <summary>
		/// Maps each cue to its index in sfxList.sfx and is filled in OnInitialize.
		/// </summary>
		Dictionary<SoundCue, int> _sfxIndices = default!;
		/// <summary>
		/// Idle sources waiting for reuse; this class adds sources to its GameObject but does not
		/// remove them.
		/// </summary>
		List<AudioSource> _freeSources = new List<AudioSource>();
		HashSet<PlayingSound> _playing = new HashSet<PlayingSound>();
		/// <summary>
		/// The last sound admitted for each exclusion group name, used to decide which sound wins
		/// when a new request names the same group.
		/// </summary>
		Dictionary<string, PlayingSound> _exclusionGroups = new Dictionary<string, PlayingSound>();
		/// <summary>
		/// Holds the snapshot the game state asks for, so that it can be restored when focus
		/// returns after muting.
		/// </summary>
		Latch<AudioMixerSnapshot> _activeSnapshot = default!;
		Latch<bool> _muted = false;

		/// <summary>
		/// Set between PrepareForCleanUp and CleanUp, and makes QueueUp defer actions instead of
		/// running them.
		/// </summary>
		bool _beforeCleanup;

		public static AudioService Setup(ServiceRegistry services)
		{
			var service = FindObjectOfType<AudioService>();
			if (service == null)
				service = Instantiate(Resources.Load<GameObject>("Audio/AudioSetup")).GetComponent<AudioService>();
			// Sets the exposed MasterVolume parameter to -100 at setup; nothing in this class
			// raises it again.
			service.mainMix.SetFloat("MasterVolume", -100);

			services.Register(service);

			return service;
		}

		public override void OnInitialize()
		{
			// Keeps the service, its pooled sources and any sounds playing on them alive across
			// scene loads.
			DontDestroyOnLoad(gameObject);

			_sfxIndices = new Dictionary<SoundCue, int>();
			// If two entries trigger the same cue, the later index overwrites the earlier one.
			for (int i = 0; i < sfxList.sfx.Count; i++)
				_sfxIndices[sfxList.sfx[i].Trigger()] = i;

			Services.Get<World>().EventSystem
				.ListenTo<GameState>(EventSelector.ThingsOfType<StateStack>(), GameState.Events.GlobalStateChanged,
					this,
					ChangeMixIfNecessary
				);

			_activeSnapshot = defaultMixSnapshot;
		}

		void Update()
		{
			_playing.RemoveWhere(sound => sound.Update());
		}

		void OnApplicationFocus(bool hasFocus)
		{
			var muteInBack = SettingKinds.MuteInBackground.Grab(Services.Get<World>());
			// Mutes only when focus is lost and the player's MuteInBackground setting is on;
			// regaining focus always unmutes.
			var mute = !hasFocus && muteInBack;

			if (_muted.WasNot(mute))
			{
				if (_muted.Value)
				{
					var focusLost = FindSnapshot("Silence");
					mainMix.TransitionToSnapshots(new[] { focusLost }, new[] { 1f }, 0.5f);
				}
				else
					mainMix.TransitionToSnapshots(new[] { _activeSnapshot.Value }, new[] { 1f }, 0.5f);
			}
		}

		public AudioMixerSnapshot FindSnapshot(string name)
		{
			var result = mainMix.FindSnapshot(name);
			if (result == null) throw new ArgumentException("No snapshot under this name: '" + name + "'.");
			return result;
		}

		void ChangeMixIfNecessary(GameState state)
		{
			// States that give no AudioState fall back to the default snapshot, and a transition
			// happens only when the snapshot actually changes.
			var snapshot = state.AudioState ?? defaultMixSnapshot;

			if (_activeSnapshot.WasNot(snapshot))
			{
				mainMix.TransitionToSnapshots(new[] { snapshot }, new[] { 1f }, mixFadeDuration);
			}
		}

		public PlayingSound Play(SoundRequest request)
		{
			// While the world is restoring, and for cues with no effect data, callers get a mock
			// that is already done, so they never receive null and nothing is heard.
			if (Services.Get<World>().IsRestoring)
			{
				return PlayingSound.EmptyMock(Services, request);
			}

			var sound = SoundEffect(request.cue);
			if (sound == null)
				return PlayingSound.EmptyMock(Services, request);

			var source = LockSource();

			ConfigureSource(source, (SoundEffectData) sound, request);

			var playing = new PlayingSound(Services, source, (SoundEffectData) sound, request);
			// The sound is started before exclusion is resolved, so a request that loses stops at
			// once; it stays in _playing until the next Update returns its source.
			playing.Start();

			_playing.Add(playing);

			HandleExclusion(request, playing);
			HandleAutoStop(request, playing);

			return playing;
		}

		public void CleanUp()
		{
			// Fades one-shot as well as looped sounds over 0.16 s, sparing cues that persist
			// between scenes, then triggers AfterReady to run any deferred actions.
			FadeEverythingOut(0.16f, false, true);
			_beforeCleanup = false;

			Services.Get<EventSystem>().Trigger(this, Events.AfterReady, this);
		}

		public void PrepareForCleanUp()
		{
			_beforeCleanup = true;
		}

		public void QueueUp(Action action)
		{
			if (_beforeCleanup)
			{
				// Declared before assignment so that the callback can remove its own listener; the
				// finally ensures each queued action fires once even if it throws.
				IEventListener listener = default!;
				listener = ListenTo(Events.AfterReady, () => {
					try {
						action();
					} finally {
						Services.Get<EventSystem>().RemoveListener(listener);
					}
				}, this);
			}
			else
			{
				action();
			}
		}

		public void FadeEverythingOut(float duration, bool loopedOnly = true, bool keepPersistent = true)
		{
			// By default only looped sounds are faded, and keepPersistent spares cues marked
			// PersistsBetweenScenes.
			foreach (var ps in _playing.Where(ps => ps.IsPlaying && (!loopedOnly || ps.Request.isLooped)).ToArray())
			{
				if (!keepPersistent || !ps.Request.cue.PersistsBetweenScenes)
					ps.FadeOut(duration);
			}
		}

		SoundEffectData? SoundEffect(SoundCue cue)
		{
			// A hardwired sound on the cue takes precedence over the sfxList lookup.
			if (cue.HardwiredSound != null)
				return cue.HardwiredSound;

			if (!_sfxIndices.TryGetValue(cue, out var index))
				return null;

			return sfxList.sfx[index];
		}

		void ConfigureSource(AudioSource source, SoundEffectData sound, SoundRequest request)
		{
			source.clip = sound.clip;
			source.outputAudioMixerGroup = sound.mixingGroup;
			source.volume = sound.volume;
			// Keeps the source fully 2D; PlayingSound applies distance volume and pan itself.
			source.spatialBlend = 0;
			source.pitch = request.pitch;
			source.loop = request.isLooped;
			source.time = request.offset;
			source.panStereo = 0; // default is centered
		}

		AudioSource LockSource()
			=> _freeSources.PopLastOrDefault() ?? SpawnNewSource();

		internal void UnlockSource(AudioSource src)
			=> _freeSources.Add(src);

		AudioSource SpawnNewSource()
		{
			var source = gameObject.AddComponent<AudioSource>();
			// A new source stays silent until PlayingSound.Start plays it.
			source.playOnAwake = false;
			return source;
		}

		void HandleExclusion(SoundRequest request, PlayingSound sound)
		{
			var group = request.exclusionGroup;
			if (group != null)
			{
				_exclusionGroups.TryGetValue(group, out var exSnd);
				// True only when the group has a previous sound that has not finished.
				if (!exSnd?.IsDone ?? false)
				{
					// If the new sound has a high enough priority, stop the old one 
					var priority = exSnd?.Request.exclusionPriority ?? 0;
					// Ties go to the new sound: with an old priority of 2, a new request of 2
					// stops the old sound, while a new request of 1 is stopped itself and never
					// recorded.
					if (request.exclusionPriority >= priority)
						exSnd?.StopImmediately();
					else
					{
						sound.StopImmediately();
						return;
					}
				}

				_exclusionGroups[group] = sound;
			}
		}

		void HandleAutoStop(SoundRequest request, PlayingSound sound)
		{
			// Looped sounds bound to a view fade out over their linger when that view is
			// discarded; the sound owns the listener, which is removed on completion.
			if (request.isLooped && request.referenceView != null)
			{
				IEventListener listener = default!;

				listener = Services.Get<EventSystem>().ListenTo(request.referenceView.ID, View.Events.AfterViewDiscarded, this, () => {
					sound.FadeOut();
				});

				sound.OwnListener(listener);
			}
		}
	}
}
