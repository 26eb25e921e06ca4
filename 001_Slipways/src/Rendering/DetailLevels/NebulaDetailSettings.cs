using System;
using UnityEngine;

namespace Slipways.Rendering.DetailLevels {
    /// <summary>
    /// How much work the nebula background gets at one detail level: the size of its noise maps, how
    /// many layers are stacked, how often the flow is applied, and how bright the sky shader draws it.
    /// </summary>
    [Serializable]
    public class NebulaDetailSettings {
        public int textureSize = 1024;
        public int layerCount = 5;
        public int flowIterations = 30;
        public float brightness = 1f;

        public void ApplyToMaterial(Material material) {
            material.SetFloat("_Brightness", brightness);
        }
    }
}
