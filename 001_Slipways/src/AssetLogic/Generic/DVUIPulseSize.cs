/*
 * Makes a UI rectangle breathe by pushing offsetMin down-left and offsetMax up-right by up to
 * offset units from the values captured in Start, on a sine remapped to 0..1.
 */
using UnityEngine;

namespace Slipways.AssetLogic.Generic
{
	public class DVUIPulseSize : MonoBehaviour
	{
		public RectTransform rectTransform;
		public float offset = 10;
		public float pulseSpeed;
		private Vector2 _referenceMin;
		private Vector2 _referenceMax;
		
		void Start()
		{
			_referenceMin = rectTransform.offsetMin;
			_referenceMax = rectTransform.offsetMax;
		}
		
		void Update()
		{
			var t = Mathf.Sin(Time.time * pulseSpeed) * 0.5f + 0.5f;
			
			// At t = 1 with offset 10, every edge moves 10 units outward, so width and height each
			// grow by 20.
			var a = Vector2.Lerp(_referenceMin, _referenceMin - Vector2.one * offset, t);
			var b = Vector2.Lerp(_referenceMax, _referenceMax + Vector2.one * offset, t);
			
			rectTransform.offsetMin = a;
			rectTransform.offsetMax = b;
		}
	}
}
