/*
 * Draws a straight planning ray as a line-quad mesh from Source to Destination, tinted when
 * invalid. Setup must run first: it builds the mesh object, starts the grow-in animation and
 * discards this view when the owner view is discarded. Reconfigure stores new endpoints and flags,
 * optionally swaps the material, and redraws. UpdateView also runs on every step of the grow-in
 * tween. On discard, the ray fades and collapses.
 */
using DG.Tweening;
using DG.Tweening.Core;
using Meve.Async;
using Meve.Utilities;
using Meve.Worlds.Elements;
using Meve.Worlds.Views;
using Slipways.General;
using Slipways.General.Animations;
using Slipways.General.Audio;
using Slipways.Rendering.Meshes;
using UnityEngine;

namespace Slipways.Main.Things.Connections.Views
{
    public class HVPlanningRay : HeadlessView
    {
        public Material rayMaterial;
        public Color invalidColor = new Color(0.5f, 0.1f, 0.1f);
        
        public Vector3 Source { get; private set; }
        public Vector3 Destination { get; private set; }
        public bool IsVisible { get; private set; }
        public bool IsValid { get; private set; }
        
        private Transform _rayTransform;
        private MeshRenderer _rayRenderer;

        private Material _referenceMaterial;
        private float _rayScale;

        public HVPlanningRay Setup(View owner, float rayWidth, Material material = null)
        {
            // A material passed in replaces the inspector's rayMaterial as the reference for the
            // ray's base color.
            _referenceMaterial = material ?? rayMaterial;
         
            var l = SetupRay(rayWidth, _referenceMaterial);
            (_rayTransform, _rayRenderer) = l;
            
            AnimateIn();
            
            owner.ListenTo(View.Events.AfterViewDiscarded, () => Discard(), this);
            
            return this;
        }

        private (Transform, MeshRenderer) SetupRay(float rayWidth, Material material)
        {
            var ray = MeshGeneration
                .CreateGameObjectForRendering(MeshGeneration.GenerateLineQuad(MeshGeneration
                        .BorrowMesh("Ray", this), rayWidth, 1f), material, transform)
                .transform;
            return (ray, ray.GetComponent<MeshRenderer>());
        }
        
        /// <summary>
        /// Fades _Fade to 1 over 0.05 s and shrinks X scale to 0 over 0.1 s. The returned pollable
        /// waits only for the scale tween.
        /// </summary>
        protected override Pollable OnDiscard()
        {
            var material = _rayRenderer.material;
            
            DOTween.To(() => material.GetFloat("_Fade"),
                v => material.SetFloat("_Fade", v),
                1f, 0.05f);
            
            return _rayTransform
                .DOScaleX(0, 0.1f)
                .WaitFor();
        }

        public void Reconfigure(Vector3 from, Vector3 to, bool visible = true, bool valid = true, Material material = null)
        {
            Source = from;
            Destination = to;
            IsVisible = visible;
            IsValid = valid;

            if (material != null)
            {
                // Renderer.material makes a per-renderer copy. This destroys that copy, but never
                // the reference material itself.
                if (_rayRenderer.sharedMaterial != _referenceMaterial)
                    UnityEngine.Object.Destroy(_rayRenderer.sharedMaterial);
                _rayRenderer.material = _referenceMaterial = material;
            }
            
            UpdateView();
        }
        
        private void UpdateView()
        {
            _rayRenderer.enabled = IsVisible;
            
            _rayTransform.position = Source;
            
            var dir = Destination - Source;
            // A zero-length ray falls back to Vector3.right, so the look direction is never zero.
            _rayTransform.rotation = Quaternions.SafeLook(dir != Vector3.zero ? dir : Vector3.right, Vector3.back);
            
            // Length runs along local Z: distance × _rayScale. _rayScale starts at 0 and AnimateIn
            // tweens it to 1, so the ray grows out from Source.
            _rayTransform.localScale = new Vector3(1, 1, dir.magnitude * _rayScale);

            _rayRenderer.material.SetColor("_Color", IsValid ? _referenceMaterial.GetColor("_Color") : invalidColor);
        }
        
        private void AnimateIn()
        {
            // The tween moves _rayScale from 0 to 1 over 0.4 s with OutCubic easing, redrawing at
            // every step.
            DOTween.To(() => _rayScale, v =>
                    {
                        _rayScale = v;
                        UpdateView();
                    }, 1f, 0.4f)
                .SetEase(Ease.OutCubic);
        }
    }
}
