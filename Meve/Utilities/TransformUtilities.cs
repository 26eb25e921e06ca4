namespace Meve.Utilities {
	using UnityEngine;

	public static class TransformUtilities {

		/// <summary>
		/// Destroys every child object and takes it off the transform at once, so the transform is
		/// empty right away (destruction itself waits for the end of the frame). Does nothing for a
		/// missing or destroyed transform.
		/// </summary>
		public static void DestroyAllChildrenSafely(this Transform transform) {
			if (transform == null) return;
			for (var i = transform.childCount - 1; i >= 0; i--) {
				var child = transform.GetChild(i);
				child.gameObject.SetActive(false);
				child.SetParent(null, false);
				Object.Destroy(child.gameObject);
			}
		}

		/// <summary>Destroys the component at the frame's end; does nothing for a missing or destroyed one.</summary>
		public static void DestroySafely(this Component component) {
			if (component == null) return;
			Object.Destroy(component);
		}
	}

}
