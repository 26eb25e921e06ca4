/*
 * Builds a planet's textures from a seed and applies them to this object's material. Height and
 * vegetation noise come from two noise materials with offset seeds. Temperature is generated from
 * height and vegetation, and terrain from all three, each generator also fed the parameter specs
 * converted to parameters. The height and terrain maps and the sea-level parameter are then set on
 * the material, and a glow blink marks the end. Terrain-type data configures the material on Awake
 * and again before each regeneration.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DG.Tweening;
using Slipways.Main.Generation;
using Slipways.Main.Generation.Parameters;
using Slipways.Rendering.PerlinNoises;
using Slipways.Rendering.Planets.TerrainTypes;
using UnityEngine;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

namespace Slipways.Debugging
{
    public class DebugPlanet : MonoBehaviour
    {
        public List<GenerationParameterSpec> parameters = new List<GenerationParameterSpec>();
        public Material heightNoise;
        public Material vegeNoise;
        public Material tempGen;
        [FormerlySerializedAs("terrainGenMaterial")]
        public Material terrainGen;
        public PlanetTerrainsData terrains;

        public MeshRenderer planetRenderer;

        public Vector3 seed;

        public Texture lastTerrainMap;
        public Texture lastTempMap;

        private void Awake()
        {
            AssignTerrainTypes();
        }

        [NaughtyAttributes.Button("Generate new terrain")]
        private async void ChangeSeedAndRegenerate()
        {
            // The new seed is a random point inside a sphere of radius 50.
            seed = Random.insideUnitSphere * 50;
            await Regenerate();
        }

        [NaughtyAttributes.Button("Regenerate with old seed")]
        private async Task Regenerate()
        {

            var paramList = parameters.Select(spec => spec.ToParameter()).ToList();

            AssignTerrainTypes();
            // The vegetation seed is shifted by (10,10,10), so it does not reuse the height
            // noise's sample points.
            var (height, vege) = (Generate(heightNoise, seed), Generate(vegeNoise, seed + 10*Vector3.one));
            // Temperature must finish first, because terrain generation reads it as one of its
            // maps.
            var temp = await GenerateTemperature(paramList, height, vege);
            var terrain = await GenerateTerrain(paramList, height, vege, temp);
            lastTempMap = temp;
            lastTerrainMap = terrain;

            

            // This local shadows the planetRenderer field, so the renderer on this GameObject is
            // the one updated.
            MeshRenderer planetRenderer = GetComponent<MeshRenderer>();

            // Requires a parameter whose last name segment is "seaLevel"; its value is written
            // onto the material so the shader shares the sea level used during generation.
            paramList
                .Find(p => p.LastNameSegment == "seaLevel")
                .SetOn(planetRenderer.material);

            planetRenderer.material.SetTexture("_HeightMap", height);
            planetRenderer.material.SetTexture("_TerrainMap", terrain);

            


            Blink();
        }

        private void Blink()
        {
            // The Vector3 becomes a Vector4 with w=0 in SetVector; the glow then fades to zero
            // over 0.3 s, dropping quickly at first because of OutCubic.
            Vector3 color = new Vector3(.6f, 1f, 1.5f);
            var mr = GetComponent<MeshRenderer>();
            var mat = mr.material;

            mat.SetVector("_Glow", color);

            DOTween.To(() => mat.GetVector("_Glow"), v => mat.SetVector("_Glow", v), Vector4.zero, .3f).SetEase(Ease.OutCubic);
        }

        [NaughtyAttributes.Button("Assign terrain types")]
        private void AssignTerrainTypes()
        {
            var mr = GetComponent<MeshRenderer>();

            // With no terrain data assigned, the material is left as it is.
            terrains?.ConfigurePlanetMaterial(mr.material);
        }

        private Texture Generate(Material generationMaterial, Vector3 genSeed)
        {
            // Noise maps are 1024×512 (2:1) single-channel R8 textures.
            PerlinGenerator perlinGenerator = new PerlinGenerator(generationMaterial, 1024, 512, TextureFormat.R8);
            return perlinGenerator.GenerateNoise(genSeed, 1f, true);
        }

        private Task<Texture> GenerateTemperature(IEnumerable<GenerationParameter> paramList, Texture heightMap, Texture fluctMap)
        {
            // Temperature is a 512-size R8 map sampled bilinearly; it reads the maps bound as
            // "height" and "fluct".
            var temperatureGenerator = new PlanetTextureGenerator(tempGen, 512, TextureFormat.R8);
            return temperatureGenerator
                .UseMap("height", heightMap)
                .UseMap("fluct", fluctMap)
                .UseParameters(paramList, "temp", true)
                .Generate(false, true, FilterMode.Bilinear);
        }
        

        private Task<Texture> GenerateTerrain(IEnumerable<GenerationParameter> paramList, Texture heightMap, Texture vegeMap, Texture tempMap)
        {
            // Terrain is a 1024-size ARGB32 map filtered trilinearly, built from the height,
            // vegetation and temperature maps.
            var terrainGenerator = new PlanetTextureGenerator(terrainGen, 1024, TextureFormat.ARGB32);
            return terrainGenerator
                .UseMap("height", heightMap)
                .UseMap("vege", vegeMap)
                .UseMap("temp", tempMap)
                .UseParameters(paramList, "terrain", true)
                .Generate(true, true, FilterMode.Trilinear);
        }
    }
}
