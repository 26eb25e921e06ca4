/*
 * Per-race portrait art, badge and text colours and a speech clip, set in the inspector for each
 * alien race.
 */
using NaughtyAttributes;
using UnityEngine;

namespace Slipways.Main.Assets
{
	public class AlienRaceAssets : MonoBehaviour
	{
		[Header("Graphics")]
		public Sprite portrait;
		public GameObject portraitPrefab;
		public Vector2 portraitOffset = Vector2.zero;
		public float portraitScale = 1;
		public Sprite badge;
		public Color badgeBackColor = new Color(.3f, .3f, .3f);
		public Sprite miniFace;
		/// <summary>
		/// The portrait view blends its image from white toward this colour as its shadow amount
		/// goes from 0 to 1.
		/// </summary>
		public Color shadowColor = new Color(.5f, .5f, .5f);
		public Color glowColor;
		public Color textColor = Color.white;
		
		[Header("Audio")]
		public AudioClip speech;
	}
}
