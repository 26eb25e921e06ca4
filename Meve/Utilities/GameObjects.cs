namespace Meve.Utilities {
	using UnityEngine;

	public static class GameObjects {

		/// <summary>A new object with no components but its transform, under the parent if one is given.</summary>
		public static GameObject Empty(string name, Transform parent = null) {
			var gameObject = new GameObject(name);
			if (parent != null) gameObject.transform.SetParent(parent, false);
			return gameObject;
		}
	}

}
