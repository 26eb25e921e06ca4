/*
 * Pulses an image's alpha between lowestAlpha and the alpha it had at Start, using a sine remapped
 * to 0..1; the color channels are left as they are.
 */
using Meve.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.AssetLogic.Generic
{
	public class DVUIPulseImage : MonoBehaviour
	{
		public Image image;
		public float lowestAlpha;
		public float pulseSpeed;
		private float _referenceAlpha;
		
		void Start()
		{
			_referenceAlpha = image.color.a;
		}
		
		void Update()
		{
			var t = Mathf.Sin(Time.time * pulseSpeed) * 0.5f + 0.5f;
			
			var a = Mathf.Lerp(lowestAlpha, _referenceAlpha, t);

			image.color = image.color.WithAlpha(a);
		}
	}
}
