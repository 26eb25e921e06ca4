/*
 * Shows the closeup planet and swaps its look on request. Each GenerateNewLook call picks the next
 * planet type in a fixed cycle, steps the seed and awaits generation. It then applies the zoomed
 * version of the resulting material to the globe and flashes a glow. Meanwhile Update keeps the
 * globe spinning slowly.
 */
using System;
using DG.Tweening;
using Slipways.General;
using Meve.Async;
using Meve.Worlds.Views;
using Slipways.General.GameData;
using Slipways.Main.Generation;
using Slipways.Main.Things;
using Slipways.Main.Things.Planets;
using UnityEngine;

namespace Slipways.Closeups.Scenes.PlanetCloseup.Models
{
    public class VCloseupPlanet
        : View<CloseupPlanet>
    {
        public MeshRenderer globe;
        /// <summary>
        /// Types repeat in the list, so earthlike and mining each come up twice per nine calls.
        /// </summary>
        public static readonly string[] GeneratedTypes = new[]
            {"earthlike", "mining", "jungle", "remnant", "arctic", "earthlike", "barren", "mining", "ocean",};
        private int _nextIndex = 0;

        protected override void OnInitialize()
        {
            Target.SetupView(this);
        }

        public async void GenerateNewLook()
        {
            var service = Services.Get<PlanetGenerationService>();

            // The index advances before the await, so overlapping calls still get different types.
            var next = GeneratedTypes[_nextIndex];
            _nextIndex++;
            _nextIndex %= GeneratedTypes.Length;
            _seed += new Vector3(2f, 4f, 7f);
            GeneratedPlanet p = await service.Generate(StackedDataDriven<PlanetKind>.All[next], _seed);
            Material next1 = p.mainMaterial;
            var next2 = p.engine.ApplyZoomedOverrides(next1);
            globe.sharedMaterial = next2;

            AnimateBlink();
        }

        void Update()
        {
            Vector3 dir = (Vector3.up + Vector3.back * 0.2f).normalized;
            dir = transform.TransformDirection(dir);
            // Spins the globe 2 degrees per second around the view's up axis tilted slightly
            // toward its back.
            globe.transform.Rotate(dir, 2f * Time.deltaTime, Space.World);
        }

        /// <summary>
        /// Starts at (57, 109, 190); the first call moves it to (59, 113, 197).
        /// </summary>
        private Vector3 _seed = new Vector3(3f, 1f, 1f) + new Vector3(2f, 4f, 7f) * 27f;

        private void AnimateBlink()
        {
            // Kills any running glow tween first, so a new blink restarts from full glow.
            DOTween.Kill(this);
            var mat = globe.sharedMaterial;
            mat.SetVector("_Glow", new Vector3(0.5f, 0.7f, 1.3f));
            DOTween.To(() => (Vector3) mat.GetVector("_Glow"), (v) => mat.SetVector("_Glow", v), Vector3.zero, 0.2f)
                .SetEase(Ease.OutSine)
                .SetId(this);
        }
    }
}
