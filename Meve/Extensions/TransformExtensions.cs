namespace Meve.Extensions {
	using UnityEngine;

	public static class TransformExtensions {

		/// <summary>Destroys every child object (the engine removes them at the end of the frame).</summary>
		public static void DestroyAllChildren(this Transform transform) {
			for (var i = transform.childCount - 1; i >= 0; i--) {
				Object.Destroy(transform.GetChild(i).gameObject);
			}
		}
	}

}
