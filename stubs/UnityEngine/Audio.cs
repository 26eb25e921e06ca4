// Stand-in for the game engine's audio (UnityEngine, UnityEngine.Audio): plain holders of what is
// set on them; nothing is heard. Play/Stop record whether a source plays, a clip's length bounds it.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public float length { get; set; }
    }

    /// <summary>The audio clock: the unscaled game time, so runs repeat.</summary>
    public static class AudioSettings
    {
        public static double dspTime => Time.unscaledTime;
    }

    public class AudioSource : Behaviour
    {
        private bool _playing;
        private double _startedAt;
        private float _offset;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public float panStereo { get; set; }
        public float spatialBlend { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }

        /// <summary>Playing from Play/PlayScheduled until Stop or until a non-looping clip has run out.</summary>
        public bool isPlaying
        {
            get
            {
                if (!_playing || clip == null) return false;
                if (loop) return true;
                return AudioSettings.dspTime < _startedAt + (clip.length - _offset) / System.Math.Max(0.01f, System.Math.Abs(pitch));
            }
        }

        /// <summary>Seconds into the clip.</summary>
        public float time
        {
            get
            {
                if (!_playing || clip == null || clip.length <= 0) return _offset;
                float t = _offset + (float)(AudioSettings.dspTime - _startedAt) * System.Math.Abs(pitch);
                if (t < 0) return 0;
                return loop ? t % clip.length : System.Math.Min(t, clip.length);
            }
            set
            {
                _offset = value;
                _startedAt = AudioSettings.dspTime;
            }
        }

        public void Play() => PlayScheduled(AudioSettings.dspTime);
        public void PlayScheduled(double time)
        {
            _playing = true;
            _startedAt = time;
            _offset = 0;
        }
        public void Stop() { _playing = false; _offset = 0; }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, AudioMixerSnapshot> _snapshots = new Dictionary<string, AudioMixerSnapshot>();
        private readonly Dictionary<string, float> _params = new Dictionary<string, float>();

        private AudioMixerSnapshot _current;

        /// <summary>A placeholder mixer holds a snapshot under every name.</summary>
        public AudioMixerSnapshot FindSnapshot(string name)
        {
            if (!_snapshots.TryGetValue(name, out var s))
                _snapshots[name] = s = new AudioMixerSnapshot { name = name };
            return s;
        }

        public void TransitionToSnapshots(AudioMixerSnapshot[] snapshots, float[] weights, float timeToReach)
        {
            int best = -1;
            for (int i = 0; i < snapshots.Length; i++)
                if (best < 0 || weights[i] > weights[best]) best = i;
            if (best >= 0) _current = snapshots[best];
        }

        public bool SetFloat(string name, float value) { _params[name] = value; return true; }
    }

    public class AudioMixerSnapshot : Object { }

    public class AudioMixerGroup : Object { }
}
