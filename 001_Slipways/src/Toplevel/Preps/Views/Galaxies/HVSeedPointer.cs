using DG.Tweening;
using Meve.Async;
using Meve.Worlds;
using Meve.Worlds.Attributes;
using Meve.Worlds.Models;
using Meve.Worlds.UI.Events;
using Meve.Worlds.Views;
using Slipways.General.Animations;
using Slipways.General.Audio;
using Slipways.General.Canvases;
using Slipways.General.GameData.Seeds;
using Slipways.General.Maths;
using Slipways.Rendering.Meshes;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.Toplevel.Preps.Views.Galaxies {
    /// <summary>
    /// Marker on the galaxy backdrop at the selected seed's position; it owns the sector preview,
    /// which follows it on screen.
    /// </summary>
    [UsesPrefab("Preparation/HVSeedPointer")]
    public class HVSeedPointer : HeadlessView {
        public Transform mainTransform;
        public Material ringMaterial;
        public Material ringInnerMaterial;
        
        private Settings _settings;

        public class Settings {
            public VSeedMap owner = null!;
            public HVGalaxyBackdrop galaxy = null!;
        }

        private HVSectorPreview _preview;
        public HVSectorPreview PreviewView => _preview;

        public static HVSeedPointer Spawn(ViewSystem views, Settings settings) {
            var inst = views.SpawnHeadless<HVSeedPointer>();
            inst.Setup(settings);
            return inst;
        }

        /// <summary>
        /// Two ring meshes are built from the shared full-ring mesh: the inner one at 0.06 scale,
        /// the outer one at 0.14.
        /// </summary>
        private void Setup(Settings settings) {
            _settings = settings;

            (Material material, float scale)[] materials = [
                (ringInnerMaterial, 0.06f),
                (ringMaterial, 0.14f),
            ];
            foreach (var (material, scale) in materials) {
                MeshGeneration
                    .CreateGameObjectForRendering(World.Only<CommonMeshes>().NormalizedFullRing, material, transform)
                    .transform.localScale = Vector3.one * scale;
            }

            transform.SetParent(_settings.owner.transform, false);
            _preview = HVSectorPreview.Spawn(ViewSystem);
            // The preview lives on the label canvas, not under this transform, so it is tied to
            // the pointer's position through the canvas service.
            Services.Get<CanvasService>().StickTogether(_preview.mainTransform, transform);
            
            // The preview is discarded together with the pointer, since it is not parented to it.
            ListenTo<View>(View.Events.BeforeViewDiscarded, delegate
            {
                _preview.Discard(false);
            }, this);

            World.Only<Preparations>().Configuration.ListenTo<Model>(Model.Events.AfterChanged,
                MoveToNewSeed, this);
            // The pointer has no lifetime of its own and goes away when the seed map view is
            // discarded.
            _settings.owner.ListenTo<View>(View.Events.BeforeViewDiscarded, delegate { Discard(false); }, this);
            MoveToNewSeed();
            AnimateIn();
        }

        protected override Pollable OnDiscard() => AnimateOut().WaitFor();
        
        /// <summary>
        /// With no sector, the pointer stays where it was and the preview is not marked dirty.
        /// </summary>
        private void MoveToNewSeed() {
            var sector = World.Only<Preparations>().GameConfig.Sector; 
            if (sector == null) return;
            var normalizedPosition = Seeding.SeedToNormalizedPosition(sector.GameSeed);
            // The seed's position is clamped to the selectable area before mapping it to world
            // space, so the pointer never sits outside it.
            normalizedPosition = World.Only<UIMSeedSelection>().ConstrainToArea(normalizedPosition);
            // Normalized coordinates are scaled by the galaxy size, then taken from the galaxy
            // plane's local space into world space.
            var position = normalizedPosition * _settings.galaxy.CurrentSettings.Size;
            transform.position = _settings.galaxy.GalaxyPlaneTransform.TransformPoint(position);
            _preview.MarkDirty();
        }

        private void AnimateIn() {
            mainTransform.localScale = Vector3.zero;
            mainTransform.DoScale(1, 0.2f).SetEase(Tweening.OutOvershoot(0.1f)).SetDelay(0.5f);
        }

        private Tween AnimateOut()
            => mainTransform.DoScale(0, 0.2f).SetEase(Ease.InSine);
    }
}
