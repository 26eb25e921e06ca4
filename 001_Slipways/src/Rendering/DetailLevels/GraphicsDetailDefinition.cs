/*
 * Holds the graphics assets for each detail level as parallel arrays that GraphicsDetailService
 * indexes by level: postprocess profiles, MSAA quality, render scale and nebula settings. It also
 * holds the default pipeline asset the service clones.
 */
using Slipways.Rendering.Nebulas;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace Slipways.Rendering.DetailLevels {
    public class GraphicsDetailDefinition : MonoBehaviour {
        [Header("Render Pipeline")]
        public UniversalRenderPipelineAsset defaultPipelineAsset;
        [Header("Postprocessing")]
        public VolumeProfile[] mainPostprocessLevels;
        public VolumeProfile[] closeupPostprocessLevels;
        [Header("Antialiasing")]
        public MsaaQuality[] msaaQuality;
        public float[] renderScale;
        [Header("Background")]
        public NebulaDetailSettings[] nebulaSettings;
    }
}
