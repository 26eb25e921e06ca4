/*
 * Declares generated data tied to its source engine that spawns map and close-up mesh renderers
 * under a target transform.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Slipways.Main.Generation
{
    public interface IGeneratedData
    {
        IPlanetGenerationEngine SourceEngine { get; }

        IEnumerable<MeshRenderer> SpawnMapVisuals(DVGenerationSupport support, Transform targetTransform);
        IEnumerable<MeshRenderer> SpawnCloseupVisuals(DVGenerationSupport support, Transform targetTransform);
    }
}
