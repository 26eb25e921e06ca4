/*
 * Holds a structure model's collision radius, slipway end radius and gate flag, and draws both
 * radii in the editor when selected.
 */
using UnityEngine;

namespace Slipways.General.Modding.API
{
    public class SWStructureVisual : MonoBehaviour
    {
        [Tooltip("What the collision radius of this object is.")]
        public float objectRadius = 0.5f;
        [Tooltip("How far away from the object slipways end.")]
        public float slipwayRadius = 0.5f;
        [Tooltip("Whether a slipgate 3D model should be added to terminate a slipway connecting to this structure.")]
        public bool needsGates = true;

        private void OnDrawGizmosSelected()
        {
            // Yellow marks slipwayRadius and red objectRadius; with both at the default 0.5 the
            // two spheres coincide.
            Gizmos.color = Color.yellow;
            Gizmos.DrawWireSphere(transform.position, slipwayRadius);
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(transform.position, objectRadius);
        }
    }
}
