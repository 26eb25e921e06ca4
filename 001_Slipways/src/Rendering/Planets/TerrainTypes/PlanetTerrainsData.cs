using System;
using UnityEngine;

namespace Slipways.Rendering.Planets.TerrainTypes
{
    /// <summary>
    /// An asset listing the terrain types that a planet material blends between, with the colour and
    /// texture of each; written into the material's indexed terrain slots.
    /// </summary>
    public class PlanetTerrainsData : ScriptableObject
    {
        [Serializable]
        public class TerrainType
        {
            public string name;
            public Color color = Color.white;
            public Texture2D texture;
        }

        public TerrainType[] terrainTypes = Array.Empty<TerrainType>();

        public void ConfigurePlanetMaterial(Material material)
        {
            material.SetInt("_TerrainCount", terrainTypes.Length);
            for (int i = 0; i < terrainTypes.Length; i++)
            {
                material.SetColor($"_TerrainColor{i}", terrainTypes[i].color);
                if (terrainTypes[i].texture != null)
                {
                    material.SetTexture($"_TerrainTexture{i}", terrainTypes[i].texture);
                }
            }
        }
    }
}
