/*
 * Bobs a UI rectangle up and down around the anchored position captured in Start, following a sine
 * with period 2π/speed; timeOffset shifts the phase.
 */
using UnityEngine;

namespace Slipways.AssetLogic.Generic
{
	public class DVUIFloatUpDown : MonoBehaviour
	{
		public RectTransform target;
		public float speed = 1;
		public float amplitude = 10;
		public float timeOffset;
		private Vector2 _referencePosition;
		
		void Start()
		{
			_referencePosition = target.anchoredPosition;
		}

		void Update()
		{
			var progress = Mathf.Sin(Time.time * speed + timeOffset);
			target.anchoredPosition = _referencePosition + Vector2.up * progress * amplitude;
		}
	}
}
