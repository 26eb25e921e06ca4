/*
 * Plain data record produced by the planet generation tasks that GenerationQueue hands out.
 */
using Slipways.Rendering.Meshes;
using Slipways.Main.Things.Planets;
using UnityEngine;

namespace Slipways.Main.Generation;

public class GeneratedPlanet
{
    public Vector3 seed;
    public PlanetKind kind;
    public IPlanetGenerationEngine engine;
    public IGeneratedData data;
    public Material mainMaterial;
    public float globeSize;
}
