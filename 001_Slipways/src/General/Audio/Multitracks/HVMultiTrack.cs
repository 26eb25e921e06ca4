/*
 * Keeps a set of named music tracks that are queued to start at a scheduled time on the audio
 * clock, and runs timed effects on them. SchedulePlay hands each clip to the audio system with its
 * start time and puts a Track record in a queue. Every Update moves a queued record into the
 * playing map once its start time has passed, drops playing tracks whose sound is done, and then
 * advances the effects. An effect refers to its track by id, so it acts on whatever track holds
 * that id in the playing map on each frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using UnityEngine;
using UnityEngine.Audio;

namespace Slipways.General.Audio.Multitracks
{
    [NoPrefab]
    public class HVMultiTrack : HeadlessView
    {
        /// <summary>
        /// Mixer group given to every sound started by SchedulePlay; it is null until Setup is
        /// called.
        /// </summary>
        private AudioMixerGroup _mixingGroup;

        /// <summary>
        /// Tracks that have reached their start time, keyed by id. Each id holds at most one track,
        /// because ReplaceTrack stops the previous holder.
        /// </summary>
        private Dictionary<string, Track> _playingTracks = new Dictionary<string, Track>();
        /// <summary>
        /// Tracks scheduled but not yet due. Several entries may share an id, since SchedulePlay
        /// does not check for one.
        /// </summary>
        private List<Track> _queuedTracks = new List<Track>();
        private List<BoundEffect> _effects = new List<BoundEffect>();

        public class Track
        {
            public string id;
            public AudioClip clip;
            public double startTime;
            public PlayingSound sound;

            /// <summary>
            /// False when no sound was returned for the track.
            /// </summary>
            public bool IsPlaying => sound?.IsPlaying ?? false;
        }

        public class BoundEffect
        {
            public string trackId;
            public double startTime;
            public double duration;
            public ITrackEffect logic;
            /// <summary>
            /// Set after the first Setup call so that Setup runs once per effect, even if a
            /// different track later takes over the id.
            /// </summary>
            public bool wasSetup;
        }

        /// <summary>
        /// Returns this so the call can be chained after creation.
        /// </summary>
        public HVMultiTrack Setup(AudioMixerGroup mixingGroup)
        {
            _mixingGroup = mixingGroup;

            return this;
        }

        void Update()
        {
            // Start queued tracks (essentially "if startTime <= now")
            var ticks = AudioSettings.dspTime;
            // The index only moves forward when nothing is removed, because RemoveAt shifts the
            // next item down into slot i.
            for (int i = 0; i < _queuedTracks.Count;)
            {
                var track = _queuedTracks[i];
                if (track.startTime <= ticks)
                {
                    // The sound was already scheduled in SchedulePlay. This step only moves the
                    // record, and it stops any track that held the same id.
                    ReplaceTrack(track.id, track);
                    _queuedTracks.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }

            // Remove finished tracks
            List<string> toBeRemoved = null;
            // Finished ids are collected first, because removing from a Dictionary while its Keys
            // are being enumerated throws. The list is created only when something has finished.
            foreach (var id in _playingTracks.Keys)
            {
                var track = _playingTracks[id];
                if (track.sound.IsDone)
                {
                    toBeRemoved = toBeRemoved ?? new List<string>();
                    toBeRemoved.Add(id);
                }
            }

            toBeRemoved?.ForEach(id => _playingTracks.Remove(id));

            // Apply all effects
            ProcessEffects();
        }

        private void ReplaceTrack(string id, Track newTrack)
        {
            if (_playingTracks.TryGetValue(id, out var oldTrack))
            {
                oldTrack.sound.StopImmediately();
            }
            _playingTracks[id] = newTrack;
        }

        /// <summary>
        /// Advances each effect by the fraction of its window that has passed on the DSP clock.
        /// </summary>
        private void ProcessEffects()
        {
            var now = AudioSettings.dspTime;

            for (int i = 0; i < _effects.Count; )
            {
                var eff = _effects[i];
                // Looked up again on every pass, so an effect waits until a track is playing on
                // its id and follows any replacement.
                _playingTracks.TryGetValue(eff.trackId, out var track);

                // Not started
                if (now < eff.startTime)
                {
                    i++;
                    continue;
                }

                // A zero duration comes here at once, so the division below never sees zero. An
                // effect first reached after its end gets Apply(…, 1) without Setup. If no track
                // holds the id by then, it is dropped and never applied.
                if (now >= eff.startTime + eff.duration)
                {
                    // Force completion state if track exists
                    if (track != null) eff.logic.Apply(track.sound, 1f);

                    _effects.RemoveAt(i); // Finished effect
                    continue;
                }

                // Example: startTime 10.0, duration 2.0, now 10.5 gives t = 0.25. Values stay in
                // [0, 1) here.
                double t = (now - eff.startTime) / eff.duration;

                if (track != null)
                {
                    if (!eff.wasSetup)
                    {
                        eff.logic.Setup(track.sound);
                        eff.wasSetup = true;
                    }
                    eff.logic.Apply(track.sound, (float)t);
                }

                i++;
            }
        }

        /// <summary>
        /// The same clock that start times and effect windows are measured against.
        /// </summary>
        public double Now => AudioSettings.dspTime;

        public void SchedulePlay(string trackId, AudioClip clip, double startTime, float startVolume = 1, bool loop = false, bool startSilent = false)
        {
            var track = SoundRequest.For(SoundCue.Hardwired(new SoundEffectData
            {
                clip = clip,
                mixingGroup = _mixingGroup,
                volume = startVolume,
                triggerName = null
            }));
            if (loop) track.Loop();
            // Sets the request's fade to 0, so a fade effect can bring the track up later.
            if (startSilent) track.Fade(0f);

            var sound = track.PlayScheduled(startTime);
            _queuedTracks.Add(new Track { id = trackId, clip = clip, startTime = startTime, sound = sound });

            // Runs at once so that a start time already past is promoted straight away, and
            // CurrentlyPlaying reports the track in the same call.
            Update();
        }

        public void ScheduleEffect(string trackId, double startTime, double duration, ITrackEffect effect)
        {
            var eff = new BoundEffect
            {
                trackId = trackId,
                startTime = startTime,
                duration = duration,
                logic = effect,
                wasSetup = false
            };
            _effects.Add(eff);

            // An effect that is already due is applied now rather than on the next frame.
            if (startTime <= AudioSettings.dspTime) ProcessEffects();
        }

        public Track CurrentlyPlaying(string trackId)
        {
            _playingTracks.TryGetValue(trackId, out var track);
            return track;
        }
        public Track CurrentlyQueued(string trackId) => _queuedTracks.FirstOrDefault(t => t.id == trackId);
        /// <summary>
        /// Removes and stops only the first queued track with this id; others that share the id
        /// stay queued.
        /// </summary>
        public void CancelIfQueued(string trackId)
        {
            var track = CurrentlyQueued(trackId);
            if (track != null)
            {
                _queuedTracks.Remove(track);
                track.sound.StopImmediately();
            }
        }

        /// <summary>
        /// Throws InvalidOperationException when nothing plays on oldId. Any track already on newId
        /// is stopped and replaced.
        /// </summary>
        public void MovePlayingTrack(string oldId, string newId)
        {
            var track = CurrentlyPlaying(oldId);
            if (track == null) throw new InvalidOperationException($"Cannot move track from '{oldId}' - nothing playing on that ID.");

            // Removed before ReplaceTrack so the moved track is not stopped as the old holder.
            // With newId equal to oldId it is simply put back.
            _playingTracks.Remove(oldId);
            track.id = newId;
            ReplaceTrack(newId, track);
        }

        public void StopAll()
        {
            foreach (var track in _queuedTracks.Concat(_playingTracks.Values))
            {
                track.sound?.StopImmediately();
            }

            _queuedTracks.Clear();
            _playingTracks.Clear();
            // Pending effects are dropped without their final Apply.
            _effects.Clear();
        }
    }
}
