namespace Meve.Utilities {
	using UnityEngine;

	public static class Quaternions {

		/// <summary>
		/// Quaternion.LookRotation that never fails: a zero direction gives no rotation, and an up
		/// vector that is zero or parallel to the direction is replaced by one perpendicular to it.
		/// </summary>
		public static Quaternion SafeLook(Vector3 forward, Vector3 up) {
			if (forward.sqrMagnitude < 1e-12f) return Quaternion.identity;
			if (Vector3.Cross(forward, up).sqrMagnitude <= 1e-10f * forward.sqrMagnitude * up.sqrMagnitude) {
				up = Mathf.Abs(forward.normalized.y) < 0.99f ? Vector3.up : Vector3.forward;
			}
			return Quaternion.LookRotation(forward, up);
		}
	}

}
