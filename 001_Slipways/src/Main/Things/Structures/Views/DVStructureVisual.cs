/*
 * Holds a structure model's assumed radius, the distance for slipway gates, and whether it gets
 * gates. When selected in the editor, it draws the slipway radius in yellow and the object radius
 * in red.
 */
using UnityEngine;

namespace Slipways.Main.Things.Structures.Views
{
	public class DVStructureVisual : MonoBehaviour
	{
		[Tooltip("What the assumed radius of this object is.")]
		public float objectRadius = 0.5f;
		[Tooltip("How far slipway gates are placed from this model.")]
		public float slipwayRadius = 0.5f;
		[Tooltip("Whether a slipgate should be added when a slipway connects to this node.")]
		public bool needsGates = true;

		private void OnDrawGizmosSelected()
		{
			Gizmos.color = Color.yellow;
			Gizmos.DrawWireSphere(transform.position, slipwayRadius);
			Gizmos.color = Color.red;
			Gizmos.DrawWireSphere(transform.position, objectRadius);
		}
	}
}
