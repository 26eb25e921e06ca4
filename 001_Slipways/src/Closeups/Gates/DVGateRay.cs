/*
 * Builds a single quad mesh for a gate ray during Setup. Each frame, it pushes brightness and
 * lighting-ramp values, derived from the material's own defaults, into a property block. Punch
 * ramps a pulse to 1 in 0.03 s and back to 0 over 1.1 s. At full pulse, brightness is 1.5 times
 * base and the ramp is 0.3 times base. Setup must run before Update, which uses the renderer and
 * block that Setup creates.
 */
using Slipways.Rendering.Meshes;
using DG.Tweening;
using UnityEngine;

namespace Slipways.Closeups.Gates
{
    public class DVGateRay: MonoBehaviour
    {
        public Material rayMaterial;
        public float baseLength = 3f;
        public float flatPartRatio = 1;
        public float width = 0.33f;
        
        private static readonly int PropBrightness = Shader.PropertyToID("_TotalBrightness");
        private static readonly int PropLightRamp = Shader.PropertyToID("_EndLightingRamp");

        private MeshRenderer _renderer;
        private float _baseBrightness, _baseLightRamp;

        private MaterialPropertyBlock _props;

        public void Setup()
        {
            var mesh = MeshGeneration.GenerateLineQuad(new(), width, 1, true)
                .TransformUV(w =>
                {
                    var f = flatPartRatio;
                    // Remaps UV x from 0..1 to -2..2 and UV y from 0..1 to -1..flatPartRatio; with
                    // the default ratio 1, y spans -1..1.
                    var x = w.x * 4 - 2;
                    var y = w.y * (1 + f) - 1;
                    return new(x, y);
                });
            mesh.name = "SlipgateRay";
            
            var ray = MeshGeneration.CreateGameObjectForRendering(mesh, rayMaterial, transform, gameObject.layer);
            
            // Local z scale is baseLength/2*(1+flatPartRatio), giving 3 for the defaults (3, 1)
            // and 1.5 if the ratio is 0.
            var l = baseLength / 2 * (1 + flatPartRatio);
            ray.transform.localScale = new Vector3(1, 1, l);
            
            _renderer = ray.GetComponent<MeshRenderer>();

            _props = new();
            // Holds 0.4/baseLength, about 0.133 for the default length of 3.
            _props.SetFloat("_InverseLength", 0.4f / baseLength);
            
            _baseBrightness = rayMaterial.GetFloat(PropBrightness);
            _baseLightRamp = rayMaterial.GetFloat(PropLightRamp);
        }

        private float _punch = 0;

        public void Punch()
        {
            DOTween.Kill(this);
            DOTween.Sequence()
                .Append(DOTween.To(() => _punch, v => _punch = v, 1, 0.03f).SetEase(Ease.OutCirc))
                .Append(DOTween.To(() => _punch, v => _punch = v, 0, 1.1f).SetEase(Ease.InOutSine));
        }

        void Update()
        {
            _props.SetFloat(PropBrightness, _baseBrightness * (1 + _punch * 0.5f));
            _props.SetFloat(PropLightRamp, _baseLightRamp * (1 - _punch * 0.7f));
            _renderer.SetPropertyBlock(_props);
        }
    }
}
