/*
 * Inspector-set description of one piece of music: its mixer group, whether it opens with an
 * intro, and its ordered parts.
 */
using System;
using UnityEngine;


namespace Slipways.General.Audio.Highlights
{
    public class MultipartMusic : MonoBehaviour
    {
        [Serializable]
        public class Part
        {
            public AudioClip clip;
            public float outTime;
            public float volume = 1.0f;
        }

        public UnityEngine.Audio.AudioMixerGroup mixingGroup;

        public bool    startsWithIntro;
        /// <summary>
        /// IngameMusic reads even indices as per-level ambience and odd indices as the highlight
        /// before it.
        /// </summary>
        public Part[]  parts;
    }
}
