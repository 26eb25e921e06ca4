using Meve.Worlds.Services;
using Slipways.Rendering.PerlinNoises;
using TMPro;
using UnityEngine;

namespace Slipways.Rendering
{
    /// <summary>
    /// Holds assets that many parts of the game share, set on the service's prefab.
    /// </summary>
    public class CommonAssetsService : MonoBehaviourService
    {
        private const int CompositeSize = 256;

        /// <summary>The material that draws a sensor's discovery arc into the fog.</summary>
        public Material discoveryArc;

        /// <summary>Baked noise, one field per colour channel, sampled when shaping the map.</summary>
        public Texture2D perlinCompositeTexture;

        /// <summary>The sprite asset that text falls back to for inline icons.</summary>
        public TMP_SpriteAsset rootTMPSpriteAsset;

        /// <summary>
        /// A prefab without its baked noise (a blank texture of a pixel or none) gets the noise baked
        /// here, so the map is shaped by noise either way.
        /// </summary>
        public override void OnInitialize()
        {
            if (perlinCompositeTexture == null || perlinCompositeTexture.width <= 1)
            {
                perlinCompositeTexture = BakeComposite();
            }
        }

        private static Texture2D BakeComposite()
        {
            var generator = new PerlinGenerator(null, CompositeSize, CompositeSize, TextureFormat.RGBA32);
            var channels = new float[3][];
            for (int c = 0; c < 3; c++)
            {
                channels[c] = new float[CompositeSize * CompositeSize];
                generator.Fill(channels[c], new Vector3(17f * c, -11f * c, 5f * c), 1f);
            }

            var pixels = new Color[CompositeSize * CompositeSize];
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = new Color(channels[0][i], channels[1][i], channels[2][i], 1f);
            }

            var texture = new Texture2D(CompositeSize, CompositeSize, TextureFormat.RGBA32, false) { name = "PerlinComposite" };
            texture.SetPixels(pixels);
            texture.Apply();
            return texture;
        }
    }
}
