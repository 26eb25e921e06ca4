/*
 * Audio data and the request builder that turns a SoundCue into a played sound. SoundEffectData
 * pairs a clip with its mixer group, volume and trigger name. SoundRequest holds the options for
 * one playback; each option method changes the request and returns the same instance. Play passes
 * the request to G.Audio.
 */
using UnityEngine;
using UnityEngine.Audio;
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using Meve.Worlds;
using Meve.Worlds.Views;
using DG.Tweening;
using UnityEngine.Events;
using Newtonsoft.Json;

namespace Slipways.General.Audio
{
    public class SoundEffectList : MonoBehaviour
    {
        /// <summary>
        /// List of effect data held on the component.
        /// </summary>
        public List<SoundEffectData> sfx = new List<SoundEffectData>();
    }

    [Serializable]
    public struct SoundEffectData
    {
        public string triggerName;
        public AudioClip clip;
        public AudioMixerGroup mixingGroup;
        public float volume;

        public SoundCue Trigger()
        {
            // Looks up the named cue whose enum name matches triggerName.
            return SoundCue.ValueByName<SoundCue>(triggerName);
        }
    }

    public class SoundRequest
    {
        internal SoundCue cue;

        /// <summary>
        /// Defaults apply when no option method is called: linger 0.1, and volume, pitch and fade
        /// at 1.
        /// </summary>
        internal float linger = .1f;
        internal float volume = 1f;
        internal float pitch = 1f;
        internal float fade = 1f;
        internal string exclusionGroup;
        internal int exclusionPriority;
        internal bool isLooped;
        internal IView referenceView;
        internal Transform emitter;
        internal bool depthSound;
        internal float offset;
        /// <summary>
        /// Null means play at once. PlayScheduled sets it to an absolute DSP time.
        /// </summary>
        internal double? scheduledOn;

        private SoundRequest(SoundCue cue)
        {
            this.cue = cue;
        }

        /// <summary>
        /// Lets a SoundCue be passed wherever a SoundRequest is expected.
        /// </summary>
        public static implicit operator SoundRequest(SoundCue cue) => For(cue);

        public static SoundRequest For(SoundCue cue)
        {
            return new SoundRequest(cue);
        }

        public SoundRequest Exclude(string groupId, int priority = 0)
        {
            this.exclusionGroup = groupId;
            this.exclusionPriority = priority;
            return this;
        }

        /// <summary>
        /// Uses the cue's own enum name as the exclusion group.
        /// </summary>
        public SoundRequest Exclude(int priority = 0)
        {
            this.exclusionGroup = this.cue.EnumName;
            this.exclusionPriority = priority;
            return this;
        }

        public SoundRequest Loop()
        {
            this.isLooped = true;
            return this;
        }

        public SoundRequest EmitFrom(Transform transform, bool takeDepthIntoAccount = false)
        {
            this.emitter = transform;
            this.depthSound = takeDepthIntoAccount;
            return this;
        }

        public SoundRequest DieWith(IView view)
        {
            this.referenceView = view;
            return this;
        }

        public SoundRequest Volume(float volume)
        {
            this.volume = volume;
            return this;
        }

        public SoundRequest Pitch(float pitch)
        {
            this.pitch = pitch;
            return this;
        }

        public SoundRequest Linger(float duration)
        {
            this.linger = duration;
            return this;
        }

        public SoundRequest Fade(float duration)
        {
            this.fade = duration;
            return this;
        }

        public SoundRequest StartFrom(float offset)
        {
            this.offset = offset;
            return this;
        }

        public PlayingSound Play()
        {
            // Returns null when G.Audio is null.
            return G.Audio?.Play(this);
        }

        public PlayingSound PlayScheduled(double scheduledDspTime)
        {
            scheduledOn = scheduledDspTime;
            return Play();
        }

        public PlayingSound PlayDelayed(double delay)
        {
            // Turns a relative delay into an absolute DSP time. Example: dspTime 100.0 with delay
            // 0.5 schedules the sound at 100.5.
            return PlayScheduled(AudioSettings.dspTime + delay);
        }
    }
}
