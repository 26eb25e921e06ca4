/*
 * Animates a gate nexus glow. Each billboard renderer gets a BillboardData that spins, wobbles and
 * resizes it through its own material property block. The optional light's intensity follows the
 * red channel of a noise texture sampled along time. Setup runs lazily on the first Update if it
 * hasn't been called. Punch sets a pulse to 1 and tweens it back to 0 over 0.6 s; the pulse, plus
 * a quarter of the noise, raises billboard alpha and size.
 */
using System.Linq;
using DG.Tweening;
using Meve.Randomizing;
using UnityEngine;

namespace Slipways.Closeups.Gates
{
    public class DVGateNexus: MonoBehaviour
    {
        public Texture2D noiseSource;
        public MeshRenderer[] billboards;
        public Light nexusLight;
        public float billboardBrightness = 0.3f;
        public float oscillationStrength = 0.01f;
        public float sizeFactor = 1;
        public bool rotation = true;

        private bool _setup = false;
        private float _baseLightIntensity;
        private static readonly int PropAlpha = Shader.PropertyToID("_AlphaFactor");
        private static readonly int PropSize = Shader.PropertyToID("_SizeFactor");
        private static readonly int PropRotation = Shader.PropertyToID("_Rotation");

        public class BillboardData
        {
            private readonly MeshRenderer _billboard;
            private readonly float _angleSpeed;
            private float _angle;
            private readonly float _rotationSpeed;
            private float _rotation;
            private readonly float _oscillationPeriod;

            private readonly MaterialPropertyBlock _props;

            public BillboardData(MeshRenderer billboard, int order, bool rotate)
            {
                _billboard = billboard;
                _angle = Randomness.Float(0, 360);
                // Each deeper billboard is twice as fast: order 0 gets period 0.5 and 90°/s, order
                // 1 gets 0.25 and 180°/s, and order 2 gets 0.125 and 360°/s.
                _oscillationPeriod = 0.5f / Mathf.Pow(2, order);
                _angleSpeed = 90 * Mathf.Pow(2, order);
                if (rotate)
                {
                    // Even orders spin at +1 per second and odd orders at -1. The start value is
                    // the order with its lowest bit cleared, so orders 0 and 1 start at 0, and
                    // orders 2 and 3 start at 2.
                    _rotationSpeed = (order & 1) == 0 ? 1 : -1;
                    var r = order & ~0x1;
                    _rotation = r * 1f;
                }
                else {
                    _rotation = 0;
                    _rotationSpeed = 0;
                }

                _props = new MaterialPropertyBlock();
            }

            public void Update(float brightness, float oscillationStrength, float punch, float sizeFactor)
            {
                _angle += _angleSpeed * Time.deltaTime;
                _rotation += _rotationSpeed * Time.deltaTime;
                
                _props.SetFloat(PropRotation, _rotation);
                // At punch 1, alpha is tripled and size is doubled.
                _props.SetFloat(PropAlpha, brightness * (1 + punch * 2));
                _props.SetFloat(PropSize, sizeFactor * (1 + punch));
                _billboard.SetPropertyBlock(_props);
                _billboard.transform.localPosition = GetDisplacement(oscillationStrength);
            }

            private Vector3 GetDisplacement(float oscillationStrength)
            {
                // The displacement length swings as a sine of time divided by the period, scaled
                // by oscillationStrength. Its direction turns around z by the accumulated _angle.
                float magnitude = Mathf.Sin(Time.time / _oscillationPeriod) * oscillationStrength;
                return Quaternion.Euler(0, 0, _angle) * (magnitude * Vector3.right);
            }
        }

        private BillboardData[] _billboards;

        public void Setup()
        {
            _billboards = billboards
                .Select((bb, i) => new BillboardData(bb, i, rotation))
                .ToArray();

            if (nexusLight)
            {
                // The base intensity is stored once, so the per-frame noise scales from it instead
                // of compounding on last frame's value.
                _baseLightIntensity = nexusLight?.intensity ?? 0;
            }
            _setup = true;
        }

        private float _punch;

        void Update()
        {
            if (!_setup)
                Setup();
            // With red in 0..1, noise lies in -0.5..0.5, so the light ranges from 0 to 2 times its
            // base intensity.
            var noise = noiseSource.GetPixelBilinear(Time.time, 0.5f).r - 0.5f;

            if (nexusLight != null) {
                nexusLight.intensity = _baseLightIntensity * (1 + noise * 2);
            }

            foreach (var billboardData in _billboards) {
                billboardData.Update(billboardBrightness, oscillationStrength, _punch + noise * 0.25f, sizeFactor);
            }
        }

        public void Punch()
        {
            _punch = 1;
            // Killing by this id stops a running punch tween, so repeated punches restart cleanly
            // from 1.
            DOTween.Kill(this);
            DOTween.To(() => _punch, v => _punch = v, 0, 0.6f)
                .SetEase(DG.Tweening.Ease.OutCubic)
                .SetId(this);
        }
    }
    
    
}
