/*
 * Drives a ship's stretch shader and exhaust particles from public values that other code writes
 * each physics step. Setup caches the child mesh renderers, one shared property block, the base
 * exhaust size and a preset lookup by key. Update writes the stretch amount and a per-renderer
 * pivot at the ship's center, then blends exhaust color and lifetime from the "normal" preset
 * toward ActivePreset by PresetStrength. ScaleVisuals has to run before Setup, so that the base
 * exhaust size includes the scaling.
 */
using System.Linq;
using Meve.Utilities;
using Meve.Worlds.Attributes;
using Meve.Worlds.Events;
using UnityEngine;

namespace Slipways.Closeups.Scenes.ShipAndGate.Views
{
    public class DVStretchingShip : MonoBehaviour
    {
        public float shownThrust = 1f;

        private static readonly int PropStretch = Shader.PropertyToID("_StretchAmount");
        private static readonly int PropPivot = Shader.PropertyToID("_StretchPivot");

        public Transform partsContainer;

        public ParticleSystem[] exhausts;

        public float stretch;

        [System.Serializable]
        public struct ExhaustPreset
        {
            public string key;
            public Color exhaustColor;
            public float lifetime;

            /// <summary>
            /// Both fields are clamped lerps, so alpha outside 0..1 gives one end preset. The key
            /// is left unset in the result.
            /// </summary>
            public static ExhaustPreset Lerp(ExhaustPreset p1, ExhaustPreset p2, float alpha)
            {
                return new ExhaustPreset
                {
                    exhaustColor = Color.Lerp(p1.exhaustColor, p2.exhaustColor, alpha),
                    lifetime = Mathf.Lerp(p1.lifetime, p2.lifetime, alpha),
                };
            }
        }
        /// <summary>
        /// A "normal" entry must exist, because both Setup and Update look it up directly.
        /// </summary>
        public ExhaustPreset[] exhaustPresets = new[]
        {
            new ExhaustPreset
            {
                key = "normal",
                exhaustColor = new Color(0.83f, 0.68f, 0.31f, 0.46f),
                lifetime = 0.05f,
            }
        };
        public string ActivePreset { get; set; }
        public float PresetStrength { get; set; }

        private void Start()
        {
            Setup();
        }

        public void Setup()
        {
            _renderers = partsContainer.GetComponentsInChildren<MeshRenderer>();
            _props = new MaterialPropertyBlock();
            // Every exhaust uses the first exhaust's constant start size, multiplied by the
            // scaling stored by ScaleVisuals.
            _baseExhaustSize = exhausts[0].main.startSize.constant * _scaling;

            // ToDictionary throws on a duplicate key, so each preset key must be unique.
            _presets = exhaustPresets.ToDictionary(e => e.key);
            // With no "hyperdrive" preset it maps to "normal", so a hyperdrive blend shows no
            // change.
            if (!_presets.ContainsKey("hyperdrive")) _presets["hyperdrive"] = _presets["normal"];
        }

        public void ScaleVisuals(float scaling)
        {
            transform.localScale *= scaling;
            _scaling = scaling;
        }

        private MaterialPropertyBlock _props;
        private MeshRenderer[] _renderers;
        private float _baseExhaustSize;

        private void Update()
        {
            var worldCenter = transform.position;

            _props.SetFloat(PropStretch, stretch);
            foreach (var rend in _renderers)
            {
                // The pivot is converted into each renderer's local space, so every part stretches
                // about the same world point: the ship's center.
                var localPivot = rend.transform.InverseTransformPoint(worldCenter);
                _props.SetVector(PropPivot, localPivot);
                rend.SetPropertyBlock(_props);
            }

            // With no active preset, "normal" is used as is. Otherwise strength 0 gives "normal",
            // 1 gives the active preset, and 0.5 averages their colors and lifetimes.
            var resultPreset =
                ActivePreset == null ? 
                    _presets["normal"] 
                    : ExhaustPreset.Lerp(_presets["normal"], _presets[ActivePreset], PresetStrength);
            foreach (var exhaust in exhausts)
            {
                var main = exhaust.main;
                // Start size grows linearly with shownThrust, so a thrust of 0 emits zero-size
                // particles.
                main.startSize = _baseExhaustSize * shownThrust;
                main.startColor = resultPreset.exhaustColor;
                main.startLifetime = resultPreset.lifetime;
            }
        }

        private float _scaling;
        private System.Collections.Generic.Dictionary<string, ExhaustPreset> _presets;
    }
}
