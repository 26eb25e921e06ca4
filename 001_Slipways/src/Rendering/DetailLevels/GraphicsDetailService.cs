/*
 * Applies graphics detail levels at runtime by indexing the arrays of its
 * GraphicsDetailDefinition. OnInitialize installs a clone of the default pipeline asset, so later
 * antialiasing changes edit that copy rather than the asset itself. OnInitialize must therefore
 * run before SetAntialiasingLevel.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using Slipways.General;
using Slipways.Main.Things.Nebulas;
using Slipways.Rendering.Nebulas;
using Meve.Worlds.Services;

namespace Slipways.Rendering.DetailLevels {
    public class GraphicsDetailService : MonoBehaviourService {
        /// <summary>
        /// Starts at 1 and selects the entry CurrentNebulaDetailSettings returns.
        /// </summary>
        private int _bgLevel = 1;
        public GraphicsDetailDefinition definitions;
        [Header("Postprocessing")]
        public Volume mainPostprocessVolume;
        public Volume closeupPostprocessVolume;

        public int BackgroundQualityLevel => _bgLevel;

        private UniversalRenderPipelineAsset _pipeline;

        public override void OnInitialize() {
            _pipeline = Instantiate(definitions.defaultPipelineAsset);
            GraphicsSettings.renderPipelineAsset = _pipeline;
        }

        /// <summary>
        /// level must be a valid index into the main profiles, and into the closeup profiles when a
        /// closeup volume is set.
        /// </summary>
        public void SetPostprocessingLevel(int level) {
            mainPostprocessVolume.sharedProfile = definitions.mainPostprocessLevels[level];
            if(closeupPostprocessVolume != null)
                closeupPostprocessVolume.sharedProfile = definitions.closeupPostprocessLevels[level];
        }

        public void SetAntialiasingLevel(int level) {
            _pipeline.msaaSampleCount = (int) definitions.msaaQuality[level];
            _pipeline.renderScale = definitions.renderScale[level];
            GraphicsSettings.renderPipelineAsset = _pipeline;
        }

        public void SetBackgroundLevel(int level) {
            _bgLevel = level;
            // Snapshots are deleted only when a NebulaGenerator service is available. Any
            // NebulaBackground in the world is then refreshed so the new level takes effect.
            Services.GetIfAvailable<NebulaGenerator>()?.DeleteSnapshots(level);
            Services.Get<Meve.Worlds.World>().Any<NebulaBackground>()?.Refresh(false);
        }

        public NebulaDetailSettings CurrentNebulaDetailSettings => definitions.nebulaSettings[_bgLevel];
    }
}
