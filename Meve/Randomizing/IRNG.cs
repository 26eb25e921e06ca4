namespace Meve.Randomizing {
	using System.Collections.Generic;
	using UnityEngine;

	/// <summary>A source of random numbers; a seeded one gives the same sequence for the same seed.</summary>
	public interface IRNG {
		/// <summary>Uniform in [min, max).</summary>
		float Float(float min, float max);
		/// <summary>Uniform in [0, max).</summary>
		int Int(int max);
		/// <summary>Uniform in [min, max).</summary>
		int Int(int min, int max);
		/// <summary>Uniform in [0, max).</summary>
		int RandomIntUnder(int max);
		bool WithProbability(float probability);
		T Pick<T>(IEnumerable<T> items);
		void Shuffle<T>(IList<T> items);
		/// <summary>Uniform inside the rectangle.</summary>
		Vector2 PointIn(Rect area);
		Vector3 PointInsideUnitSphere();
		Vector3 PointOnUnitSphere();
	}

}
