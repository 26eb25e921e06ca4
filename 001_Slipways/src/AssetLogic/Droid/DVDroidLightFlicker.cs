/*
 * Animates a UI light every frame. Its alpha follows a sine pulse scaled by maxBrightness, plus
 * random noise. Its host rectangle wobbles around the anchored position captured in Start, along a
 * circling direction whose reach grows with the pulse.
 */
using Meve.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.AssetLogic.Droid
{
	public class DVDroidLightFlicker : MonoBehaviour
	{
		public RectTransform lightHost;
		public Image lightImage;
		public float maxBrightness = 1;
		public float pulseSpeed = 1;
		public float brightnessJitter = 0.05f;
		public float positionJitter = 5;
		public float jitterSpiral = 12;
		public float jitterShake = 20;
		private Vector2 _referencePosition;
		
		void Start()
		{
			_referencePosition = lightHost.anchoredPosition;
		}
		
		void Update()
		{
			var wave = 0.5f + Mathf.Sin(Time.time * pulseSpeed) * 0.5f;
			wave *= maxBrightness;
			
			var circling = Time.time * jitterSpiral;
			var spiral = new Vector2(Mathf.Cos(circling), Mathf.Sin(circling));
			
			// The offset is sin(time × jitterShake) × positionJitter × wave, along the circling
			// unit vector, so at zero brightness the light sits exactly on its reference position.
			lightHost.anchoredPosition = _referencePosition
			                             + Mathf.Sin(Time.time * jitterShake) * positionJitter * wave * spiral;
			
			// Noise is added after the position is set, so it flickers only the alpha; alpha can
			// stray up to brightnessJitter outside 0..maxBrightness and is not clamped here.
			wave += Random.Range(-1f, 1f) * brightnessJitter;

			lightImage.color = lightImage.color.WithAlpha(wave);
		}
	}
}
