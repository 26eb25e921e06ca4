/*
 * Treats the direct children of this object as named anchor transforms. On initialization it
 * indexes those children by name, then destroys every object placed under them, leaving the
 * anchors empty. Anchor looks a name up in that index.
 */
using Meve.Worlds.Services;
using System.Collections.Generic;
using UnityEngine;

namespace Slipways.General.ViewAnchoring
{
    /// <summary>
    /// Service working with predefined anchoring points object hierarchies.
    /// </summary>
    public class AnchorService : MonoBehaviourService
    {
        private Dictionary<string, Transform> _anchors = new Dictionary<string, Transform>();

        public override void OnInitialize()
        {
            ScanForAnchorPoints();
            RemoveNestedObjects();
        }

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException for any name that is not a direct
        /// child.
        /// </summary>
        public Transform Anchor(string name)
        {
            return _anchors[name];
        }

        private void ScanForAnchorPoints()
        {
            foreach (Transform child in transform)
            {
                // Children that share a name overwrite each other, so the last one scanned wins.
                _anchors[child.name] = child;
            }
        }

        private void RemoveNestedObjects()
        {
            foreach (Transform child in transform)
            {
                foreach (Transform subChild in child)
                {
                    Destroy(subChild.gameObject);
                }
            }
        }
    }
}
