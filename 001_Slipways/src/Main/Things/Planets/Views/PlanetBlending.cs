/*
 * Blends planet material properties according to camera zoom. PlanetBlending holds, in the
 * inspector, the color and float property names to blend and a material for each zoom level.
 * VCPlanetMaterialBlender builds a BlendSet for each attached renderer whose shared material has
 * blending settings from the planet's generation engine, and rebuilds them when the planet's
 * generation completes. Whenever the zoom changes, Update interpolates between the two levels
 * around the current zoom and writes the result into the shared materials. ApplyBlendingTo lets
 * other materials follow the first set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Meve.Extensions;
using Meve.Utilities;
using Meve.Worlds.Views;
using Slipways.Main.Things.GameCameras;
using UnityEngine;

namespace Slipways.Main.Things.Planets.Views
{
    [Serializable]
    public class MaterialBlendLevel
    {
        [Tooltip("The material containing the settings for this zoom level.")] 
        public Material sourceMaterial;

        /// <summary>
        /// Levels are read in array order by FindBlendPoint, so they must be listed with ascending
        /// zoom factors.
        /// </summary>
        [Tooltip("The zoom factor (see GameCamera) where these settings are valid.")]
        public float zoomFactor;
    }
    
    public class PlanetBlending : MonoBehaviour
    {
        [Tooltip("Color properties to blend.")] 
        public string[] colors;
        
        [Tooltip("Float properties to blend.")] 
        public string[] floats;
        
        [Tooltip("What material properties apply when.")] 
        public MaterialBlendLevel[] materialLevels = Array.Empty<MaterialBlendLevel>();
    }

    public class VCPlanetMaterialBlender : ViewComponent<Planet>
    {
        private GameCamera _gameCamera;

        private MeshRenderer[] _renderers;
        private BlendSet[] _blendSets;
        /// <summary>
        /// Update skips work when the latch reports the current zoom as already seen, so blending
        /// runs only on zoom changes.
        /// </summary>
        private Latch<float> _lastZoom = 0;

        protected override void OnAttach()
        {
            _gameCamera = World.Only<GameCamera>();
            Activate();

            // Generation is asynchronous and may still be pending at attach time, so Activate runs
            // again once the planet's generated info arrives.
            Target.ListenTo(Planet.Events.GeneratedPlanetAvailable, Activate, this);
        }

        public void AttachToRenderers(IEnumerable<MeshRenderer> renderers)
        {
            _renderers = renderers.ToArray();
        }

        private class BlendSet
        {
            public Material material;
            public PlanetBlending config;
            
            public int[] colorProps;
            public int[] floatProps;
        }
        
        /// <summary>
        /// Uses the renderers passed to AttachToRenderers, so those must be supplied before
        /// generation info exists.
        /// </summary>
        private void Activate()
        {
            if (Target.GenerationInfo == null)
            {
                // Clearing the sets makes Update and ApplyBlendingTo do nothing until generation
                // info exists.
                _blendSets = null;
                return;
            }
            
            _blendSets = _renderers.Select(r =>
            {
                // Works on sharedMaterial, so blended values affect every renderer that shares
                // that material.
                var config = Target.GenerationInfo.engine.GetBlendingParameters(r.sharedMaterial);

                if (config == null) // We need the configuration option to blend at all.
                {
                    return null;
                }

                // Property names are turned into shader IDs once here rather than looked up by
                // string every frame.
                var colorProps = config.colors.Select(Shader.PropertyToID).ToArray();
                var floatProps = config.floats.Select(Shader.PropertyToID).ToArray();

                return new BlendSet
                {
                    material = r.sharedMaterial,
                    config = config,
                    colorProps = colorProps,
                    floatProps = floatProps
                };
            }).NotNull().ToArray();
        }
        
        private void Update()
        {
            if (_blendSets == null)
            {
                return;
            }

            if (_lastZoom.WasAlready(_gameCamera.EffectiveZoom))
            {
                return;
            }

            ApplyBlending();
        }

        public void ApplyBlendingTo(Material outsideMaterial)
        {
            // Without any blend set the outside material is left untouched.
            if (_blendSets == null || _blendSets.Length == 0)
            {
                return;
            }
            
            // Outside materials always follow the first blend set's config.
            ApplyBlendingTo(outsideMaterial, _blendSets[0]);
        }
        
        private void ApplyBlending()
        {
            foreach (var blendSet in _blendSets)
            {
                ApplyBlendingTo(blendSet.material, blendSet);
            }
        }

        /// <summary>
        /// Reads from the two level materials and writes into the target, so the level materials
        /// themselves are never modified.
        /// </summary>
        private void ApplyBlendingTo(Material blendedMaterial, BlendSet blendSet)
        {
            var zoom = _gameCamera.EffectiveZoom;
            var (from, to, factor) = FindBlendPoint(blendSet, zoom);
            
            var fromMat = from.sourceMaterial;
            var toMat = to.sourceMaterial;

            foreach (var colorProp in blendSet.colorProps)
            {
                var fromColor = fromMat.GetColor(colorProp);
                var toColor = toMat.GetColor(colorProp); 

                var newColor = Color.Lerp(fromColor, toColor, factor);
                blendedMaterial.SetColor(colorProp, newColor);
            }
            
            foreach (var floatProp in blendSet.floatProps)
            {
                var fromValue = fromMat.GetFloat(floatProp);
                var toValue = toMat.GetFloat(floatProp);
                var newValue = Mathf.Lerp(fromValue, toValue, factor);
                
                blendedMaterial.SetFloat(floatProp, newValue);
            }
        }

        /// <summary>
        /// Needs at least one level. Zooms below the first level or at or above the last clamp to
        /// that level with factor 0. For levels at zoom 1, 2 and 4 and a zoom of 3, the loop stops
        /// at index 2, giving from 2, to 4 and factor (3-2)/(4-2) = 0.5.
        /// </summary>
        private (MaterialBlendLevel from, MaterialBlendLevel to, float factor) FindBlendPoint(BlendSet set, float zoomFactor)
        {
            var levels = set.config.materialLevels;
            
            var firstLevel = levels[0];
            if (zoomFactor < firstLevel.zoomFactor)
            {
                return (firstLevel, firstLevel, 0f);
            }
            
            var lastLevel = levels[levels.Length - 1];
            if (zoomFactor >= lastLevel.zoomFactor)
            {
                return (lastLevel, lastLevel, 0f);
            }
            
            // The loop always ends, because the zoom is known to be below the last level's zoom
            // factor.
            var index = 1;
            for (;;)
            {
                if (levels[index].zoomFactor > zoomFactor)
                {
                    break;
                }

                index++;
            }
            
            var from = levels[index - 1];
            var to = levels[index];
            
            // From is at or below the zoom and to is above it, so the divisor is positive and the
            // factor lies in [0, 1).
            var factor = (zoomFactor - from.zoomFactor) / (to.zoomFactor - from.zoomFactor);
            return (from, to, factor);
        }
    }
}
