using Meve.Worlds.Services;
using TMPro;
using UnityEngine;

namespace Slipways.Rendering
{
    /// <summary>
    /// Holds assets that many parts of the game share, set on the service's prefab.
    /// </summary>
    public class CommonAssetsService : MonoBehaviourService
    {
        /// <summary>The material that draws a sensor's discovery arc into the fog.</summary>
        public Material discoveryArc;

        /// <summary>Baked noise, one field per colour channel, sampled when shaping the map.</summary>
        public Texture2D perlinCompositeTexture;

        /// <summary>The sprite asset that text falls back to for inline icons.</summary>
        public TMP_SpriteAsset rootTMPSpriteAsset;
    }
}
