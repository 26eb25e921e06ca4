namespace Meve.Extensions {
	using System.Collections.Generic;
	using UnityEngine;

	public static class MaterialPropertyBlockExtensions {

		/// <summary>Sets each float property (by shader property id) to its value.</summary>
		public static void SetAll(this MaterialPropertyBlock block, IEnumerable<KeyValuePair<int, float>> values) {
			foreach (var pair in values) block.SetFloat(pair.Key, pair.Value);
		}
	}

}
