/*
 * Declares a positioned fog remover with a discovery radius, a shaping material, and a test of
 * whether a point, given a radius, is discovered.
 */
using Meve.Worlds.Models;
using UnityEngine;

namespace Slipways.Main.Things.Fogs
{
    /// <summary>
    /// A simple fog-removing thing.
    /// </summary>
    public interface IFogRemover : IModel
    {
        Vector2 Position { get; }
        float DiscoveryRadius { get; }

        Material ConfigureAndReturnShapingMaterial();

        bool IsPointDiscovered(Vector2 point, float radius);
    }
}
