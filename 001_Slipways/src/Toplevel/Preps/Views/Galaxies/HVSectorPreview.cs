/*
 * Shows a small preview of the nebula for the sector currently in the game configuration, drawn
 * with this instance's own copy of the preview material, with a padlock when that sector's type is
 * not allowed. Refreshes are debounced: MarkDirty hides the preview and starts a 0.05 s countdown.
 * While dirty, Update keeps the scale and padlock current every frame but regenerates the nebula
 * only when the countdown ends, after which the `_Hide` value eases back toward 0. A gamepad stick
 * moves the seed position, throttled by both frames and time. Spawn runs Setup, which Update
 * depends on for the material.
 */
using DG.Tweening;
using Meve.Async;
using Meve.Worlds;
using Meve.Worlds.Attributes;
using Meve.Worlds.UI.Events;
using Meve.Worlds.Views;
using Slipways.General.Animations;
using Slipways.General.Audio;
using Slipways.General.Canvases;
using Slipways.General.GameData.Seeds;
using Slipways.General.Gamepads;
using Slipways.General.Gamepads.Hints;
using Slipways.General.Gamepads.Inputs;
using Slipways.General.Maths;
using Slipways.Rendering.Nebulas;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.Toplevel.Preps.Views.Galaxies {
    [UsesPrefab("Preparation/HVSectorPreview")]
    public class HVSectorPreview : HeadlessView, ISupportsPad {
        public RectTransform mainTransform;
        public RawImage seedPreview;
        public Image padlockImage;
        public RectTransform container;
        /// <summary>
        /// Scales the stick position into a seed move, so a full right tilt of (1, 0) moves the
        /// seed by (0.05, 0).
        /// </summary>
        public float gamepadMoveDistance = 0.05f;
        [Header("Gamepad")]
        public RectTransform gamepadArea;
        public RectTransform gamepadNavigationArea;
        /// <summary>
        /// Both this many seconds and gamepadRepeatFrames frames must pass between accepted stick
        /// events.
        /// </summary>
        public float gamepadRepeatRate = 0.16f;
        public int gamepadRepeatFrames = 2;

        /// <summary>
        /// Cached once because the value is written on every frame.
        /// </summary>
        private static readonly int HideP = Shader.PropertyToID("_Hide");
        private Material _seedPreviewMaterial;
        private float _referenceBrightness;

        /// <summary>
        /// Starts at 1. MarkDirty sets it back to 1, and Update eases it toward 0 only after a
        /// refresh.
        /// </summary>
        private float _hide = 1;

        public static HVSectorPreview Spawn(ViewSystem views) {
            var inst = views.SpawnHeadless<HVSectorPreview>();
            inst.Setup();
            return inst;
        }

        public override Transform DetermineHost() => Services.Get<CanvasService>().Layer(CanvasLayer.Labels);

        private void Setup() {
            // Copying the material lets the generated nebula, `_Brightness` and `_Hide` change on
            // this preview alone, not on other users of the shared material.
            _seedPreviewMaterial = new Material(seedPreview.material);
            seedPreview.material = _seedPreviewMaterial;
            // Captured before any generation so RefreshPreview can set brightness back to this
            // value after each GenerateAndAssign.
            _referenceBrightness = _seedPreviewMaterial.GetFloat("_Brightness");
            // Queues the first refresh, which happens 0.05 s later in Update.
            MarkDirty();
            AnimateIn();
            SetupGamepad();
        }

        protected override Pollable OnDiscard() => AnimateOut().WaitFor();

        private bool _dirty;
        private float _delay = 0;
        private void Update() {
            if (_dirty) {
                // The countdown runs while UpdateSimpleElements runs on every dirty frame, so
                // scale and padlock follow changes at once while the costly nebula generation
                // waits.
                _delay -= Time.deltaTime;
                UpdateSimpleElements();
                if (_delay <= 0) {
                    RefreshPreview();
                    _dirty = false;
                    _delay = 0;
                }
            }

            // No fade happens while dirty, so the preview stays hidden until the new nebula is in
            // place.
            if (!_dirty) {
                _hide = _hide.DtLerp(0, 0.9f);
            }
            _seedPreviewMaterial.SetFloat(HideP, _hide);
        }
        
        public void MarkDirty() {
            _dirty = true;
            // A countdown is restarted only when none is pending. Repeated calls within the 0.05 s
            // window do not extend it, so a burst of changes produces one refresh.
            if (_delay <= 0) {
                _delay = 0.05f;
                _hide = 1;
            }
        }

        private void UpdateSimpleElements() {
            var sector = World.Only<Preparations>().GameConfig.Sector;
            var readOnly = World.Only<UIMSeedMap>().ReadOnly;
            // Scale is 0 with no sector, which hides the preview. It is 0.6 in read-only mode and
            // 1 otherwise.
            var scale = sector == null ? 0 : readOnly ? 0.6f : 1f;
            container.localScale = Vector3.one * scale;
            if (sector == null) return;

            var type = World.Only<Seeding>().GetSectorType(sector.SectorTypeIndex);
            // An unknown sector type counts as available, so it shows no padlock.
            var available = type?.Permission.Allowed ?? true;
            // The padlock never shows in read-only mode.
            padlockImage.enabled = !readOnly && !available;
        }

        private void RefreshPreview() {
            var sector = World.Only<Preparations>().GameConfig.Sector;
            if (sector == null) {
                container.localScale = Vector3.zero;
                return;
            }

            var value = NebulaGenerator.NumericToVectorSeed(sector.GameSeed);

            // The numeric game seed is turned into the vector seed that the nebula generator
            // takes, and the result is written into this preview's material.
            Services.Get<NebulaGenerator>().GenerateAndAssign(value, _seedPreviewMaterial, 256);
            // Restores the brightness captured in Setup after generation has run.
            _seedPreviewMaterial.SetFloat("_Brightness", _referenceBrightness);
        }
        
        public PadAware PadLogic { get; private set; } = null!;

        /// <summary>
        /// Binds stick 1 as a shortcut with the `move_sector` hint. The two areas are handed to the
        /// pad logic through Transform.
        /// </summary>
        private void SetupGamepad() => PadLogic = PadAware.Setup(this, pa => {
            pa.Transform(gamepadArea, gamepadNavigationArea);
            pa.Stick(1).Shortcut().Hint("move_sector").Do(MoveWithStick);
        });

        private float _lastGamepadTime = -1;
        private int _lastGamepadFrame = -1;
        private void MoveWithStick(UIEPadStick evt) {
            // An event is accepted only when at least gamepadRepeatFrames frames and
            // gamepadRepeatRate seconds have passed. With the defaults at 60 fps, the 0.16 s check
            // dominates, at about 10 frames. The timestamps update before the dead-zone check, so
            // small deflections also use up the slot.
            if (Time.frameCount - _lastGamepadFrame < gamepadRepeatFrames) return;
            if (Time.time - _lastGamepadTime < gamepadRepeatRate) return;
            _lastGamepadTime = Time.time;
            _lastGamepadFrame = Time.frameCount;
            var movement = evt.StickPosition;
            // Dead zone: deflections below 0.2 move nothing and play no sound.
            if (movement.magnitude < 0.2f) return;
            // For example, a stick at (0.5, 0) requests a move of (0.025, 0).
            World.Only<UIMSeedSelection>().MoveByAndAdjustSectorType(movement * gamepadMoveDistance);
            SoundCue.ButtonHover.Trigger();
        }

        private void AnimateIn() {
            mainTransform.localScale = Vector3.zero;
            // Grows from zero to full size over 0.2 s with a slight overshoot, after a 0.5 s
            // delay.
            mainTransform.DoScale(1, 0.2f).SetEase(Tweening.OutOvershoot(0.1f)).SetDelay(0.5f);
        }

        /// <summary>
        /// OnDiscard waits on this tween, so discarding completes only after the shrink has
        /// finished.
        /// </summary>
        private Tween AnimateOut()
            => mainTransform.DoScale(0, 0.2f).SetEase(Ease.InSine);
    }
}
