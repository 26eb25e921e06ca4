/*
 * Declares a planet generator configured from a value dictionary and generation parameters, which
 * produces a planet asynchronously from a Vector3 seed, derives blending parameters from a
 * material, and adjusts copied or zoomed materials.
 */
using System.Collections.Generic;
using Slipways.General.GameData.Effects;
using Slipways.Main.Generation.Parameters;
using Slipways.Main.Things.Planets.Views;
using System.Threading.Tasks;
using UnityEngine;

namespace Slipways.Main.Generation
{
    public interface IPlanetGenerationEngine
    {
        void Configure(Dictionary<string, object> configValues);
        EngineConfig Configuration { get; }

        void UseParameters(IReadOnlyDictionary<string, GenerationParameter> parameters);

        Task<GeneratedPlanet> Generate(Vector3 seed);

        PlanetBlending GetBlendingParameters(Material material);

        void FixupMaterialAfterCopy(Material original, Material copy);
        Material ApplyZoomedOverrides(Material original);
    }
}
