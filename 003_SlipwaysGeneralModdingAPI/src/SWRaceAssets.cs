/*
 * Inspector-filled bundle of one race's portrait art, badge and face sprites, tint colours and
 * speech clip.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.General.Modding.API
{
    public class SWRaceAssets : MonoBehaviour
    {
        [Header("Graphics")]
        public Sprite portrait;
        public GameObject portraitPrefab;
        public Vector2 portraitOffset = new Vector2(0.0f, 0.0f);
        public float portraitScale = 1.0f;
        public Sprite badge;
        public Sprite miniFace;
        public Color badgeBackColor = new Color(0.3f, 0.3f, 0.3f);
        /// <summary>
        /// SWRacePortraitPrefab blends the portrait from white toward this colour as its shadow
        /// level goes from 0 to 1.
        /// </summary>
        public Color shadowColor = new Color(0.5f, 0.5f, 0.5f);
        public Color glowColor;
        public Color textColor = Color.white;

        [Header("Audio")]
        public AudioClip speech;
    }
}
