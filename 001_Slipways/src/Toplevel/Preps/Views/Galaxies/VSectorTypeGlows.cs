/*
 * Emits glow particles over the area of the current sector type on the seed map. After
 * initialDelay, each frame it copies the VSeedMap transform and looks up the sector type for the
 * model's sector. It then emits particles at random points inside that area, at a rate
 * proportional to the area radius squared. Closing stops emission, runs the particles forward
 * quickly for ten frames and then completes the same Pollable that OnDiscard returns.
 */
using System.Collections;
using Meve.Async;
using Meve.Worlds.Attributes;
using Meve.Worlds.Events;
using Meve.Worlds.Views;
using Slipways.General.GameData.Seeds;
using Slipways.General.UI.Paged;
using UnityEngine;

namespace Slipways.Toplevel.Preps.Views.Galaxies
{
    [UsesPrefab("Preparation/VSectorTypeGlows")]
    public class VSectorTypeGlows
        : View<UIMSeedMap>, IPageView
    {
        public ParticleSystem particles;
        public float emissionPerFrame = 4;
        public float initialDelay = 1f;
        
        private float _delay;
        private float _toEmit;
        
        private Pollable _discard;

        protected override void OnMount() {
            particles.Play();
            _delay = initialDelay;
        }

        protected override Pollable OnDiscard()
        {
            // Shared with FizzleOut, which marks it done; whichever runs first creates it.
            _discard = _discard ?? new Pollable();
            return _discard;
        }

        private void Update()
        {
            if (_delay > 0) {
                _delay -= Time.deltaTime;
                return;
            }
            
            
            var radar = Target.View<VSeedMap>();
            if (radar == null || radar.WasDestroyed)
                    return;

            var transform = radar.transform;
            // Copies the seed map's transform each frame so the particles stay aligned with it.
            base.transform.position = transform.position;
            base.transform.rotation = transform.rotation;
            base.transform.localScale = transform.localScale;
            
            
            var sectorType = Target.Sector != null ? World.Only<Seeding>().GetSectorType(Target.Sector.SectorTypeIndex) : null;
            if (sectorType == null)
                return;
            
            
            var emitParams = new ParticleSystem.EmitParams();
            // Rate scales with area: radius 0.1 gives 0.01/0.005=2, so with emissionPerFrame 4
            // that is eight particles per frame; radius 0.05 gives two.
            var areaFactor = sectorType.AreaRadius * sectorType.AreaRadius / 0.005f;
            _toEmit += emissionPerFrame * areaFactor;
            // Only whole particles are emitted and the remainder carries to the next frame: 2.5
            // emits two and keeps 0.5.
            while (_toEmit > 1) {
                emitParams.position = NormalizedPosToParticlePos(sectorType.RandomPointInside());
                particles.Emit(emitParams, 1);
                _toEmit--;
            }
        }

        private Vector3 NormalizedPosToParticlePos(Vector2 normalized) {
            // Normalized XY maps onto the XZ plane scaled by Size*2.4, the backdrop size VSeedMap
            // uses: (0.5, -0.25) with Size 1 becomes (1.2, 0, -0.6).
            return new Vector3(normalized.x, 0f, normalized.y) * Target.Size * 2.4f;
        }

        public float AnimateClosing(PagingDirection direction)
        {
            // Zeroing the rate stops new particles while the existing ones are sped to their end;
            // the method returns 0.
            emissionPerFrame = 0f;
            StartCoroutine(FizzleOut());
            return 0;
        }

        private IEnumerator FizzleOut()
        {
            _discard = _discard ?? new Pollable();
            for (int _ = 0; _ < 10; ++_)
            {
                // Advances the simulation by five times the frame time in each of the ten frames.
                particles.Simulate(Time.deltaTime * 5f);
                yield return null;
            }
            _discard.MarkDone();
        }
    }
}
