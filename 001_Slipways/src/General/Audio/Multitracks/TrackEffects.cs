/*
 * Fade effects for HVMultiTrack, driven by a transition value from 0 to 1. Those that read the
 * sound's current Fade in Setup move from that level, so their start depends on when the effect
 * first finds the track.
 */
using UnityEngine;

namespace Slipways.General.Audio.Multitracks
{
    public class FadeIn : ITrackEffect
    {
        private float _targetLevel;

        public FadeIn(float targetLevel = 1f)
        {
            _targetLevel = targetLevel;
        }

        public void Setup(PlayingSound sound)
        {
            // Starts from silence whatever the level was before.
            sound.SetFade(0f);
        }

        public void Apply(PlayingSound sound, float transitionValue)
        {
            sound.SetFade(transitionValue * _targetLevel);
        }
    }
    public class FadeOut : ITrackEffect
    {
        private float _startingValue;

        public void Setup(PlayingSound sound) => _startingValue = sound.Fade;
        /// <summary>
        /// Scales down from the captured level, reaching 0 at 1.
        /// </summary>
        public void Apply(PlayingSound sound, float transitionValue) => sound.SetFade((1f - transitionValue) * _startingValue);
    }

    public class FadeTo : ITrackEffect
    {
        private float _startingValue;
        private float _targetValue;

        public FadeTo(float targetValue)
        {
            _targetValue = targetValue;
        }

        public void Setup(PlayingSound sound) => _startingValue = sound.Fade;
        /// <summary>
        /// Example: start 0.8, target 0.2, t 0.5 gives 0.5.
        /// </summary>
        public void Apply(PlayingSound sound, float transitionValue) => sound.SetFade(Mathf.Lerp(_startingValue, _targetValue, transitionValue));
    }
    

    public class FadeOutAndStop : ITrackEffect
    {
        private float _startingValue;

        public void Setup(PlayingSound sound) => _startingValue = sound.Fade;
        public void Apply(PlayingSound sound, float transitionValue) {
            sound.SetFade((1f - transitionValue) * _startingValue);
            // Exactly 1f is passed by ProcessEffects when the window ends, so the stop happens on
            // completion.
            if (transitionValue == 1f)
            {
                sound.StopImmediately();
            }
        }
    }
}
