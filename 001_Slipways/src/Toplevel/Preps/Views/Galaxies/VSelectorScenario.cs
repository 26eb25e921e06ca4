/*
 * Draws one scenario marker on a scenario selection map: a ring mesh and a billboarded icon placed
 * at the scenario's normalized position scaled by the target's size. Setup must run before
 * anything else, because it creates the ring, caches the icon's property block and registers the
 * hover, model-change and gamepad hooks. The ring's material and scale follow one of four state
 * keys, picked by CurrentState and looked up in ringStates. Each change of key is applied once,
 * and becoming "selected" also pops the icon and sends a pulse. A left click or gamepad button 0
 * selects the scenario through the target, and tweens are tagged with this view as their id.
 */
using Meve.Async;
using DG.Tweening;
using Meve.Worlds.Attributes;
using Meve.Worlds.Models;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.UI.Extensions.Hovers;
using Meve.Worlds.Views;
using Meve.Extensions;
using Slipways.General.Animations;
using Slipways.General.Audio;
using Slipways.General.Billboards;
using Slipways.General.Cursors;
using Slipways.General.Gamepads;
using Slipways.General.Gamepads.Emulation;
using Slipways.General.Gamepads.Hints;
using Slipways.General.Localizations;
using Slipways.Rendering.Meshes;
using Slipways.General.Timing;
using Slipways.General.UI;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.Tooltips;
using Slipways.Main.Things.Indicators;
using Slipways.Main.Things.Nodes.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using Meve.Worlds.Events;
using Meve.Utilities;

namespace Slipways.Toplevel.Preps.Views.Galaxies
{

    [UsesPrefab("Preparation/VSelectorScenario")]
    public class VSelectorScenario : View<UIMScenarioSelector>, IUIAware, IHoverableView, ITooltipped, ICursorOnHover, ISupportsPad
    {
        #region Fields
        public Material pulseMaterial;

        /// <summary>
        /// Must hold entries keyed "idle", "hovered", "selected" and "locked", since FindState uses
        /// First, which throws when a key is missing.
        /// </summary>
        public RingState[] ringStates;
        public float ringScale = 1f;

        public Transform mainContainer;
        public Transform iconBumper;
        public Transform iconRotator;
        public SpriteRenderer iconRenderer;
        #endregion

        #region Privates
        private MeshRenderer _ringRenderer;
        private Transform _ringT;
        private MaterialPropertyBlock _iconProps;
        private float _refIconScale;
        /// <summary>
        /// UpdateState relies on Value holding the new key once WasNot reports a difference; the
        /// initial value is "idle".
        /// </summary>
        private Latch<string> _state = "idle";

        private float _lastBumpTime = float.NegativeInfinity;
        /// <summary>
        /// Seconds to wait before the appear animation and the first icon bump.
        /// </summary>
        private float _inDelay;
        private HVPadAreaSticker _padSticker;
        #endregion

        #region Props
        public SelectorScenario Scenario { get; private set; }
        #endregion

        /// <summary>
        /// A hidden scenario still gets its ring, icon, listeners and gamepad logic; only
        /// mainContainer is deactivated.
        /// </summary>
        public void Setup(SelectorScenario scenario, float inDelay)
        {
            if (scenario.Hidden)
                mainContainer.gameObject.SetActive(false);

            Scenario = scenario;
            _inDelay = inDelay;

            transform.localPosition = scenario.NormalizedPosition * Target.Size;

            // The ring starts with the idle material at plain ringScale, before any state
            // multiplier is applied.
            var ringGO = MeshGeneration.CreateGameObjectForRendering(World.Only<CommonMeshes>().NormalizedFullRing, FindState("idle").material, mainContainer);
            ringGO.transform.localScale = Vector3.one * ringScale;
            _ringT = ringGO.transform;
            _ringRenderer = ringGO.GetComponent<MeshRenderer>();

            var spr = Services.Get<IconResolver>().Resolve(Scenario.Icon);
            iconRenderer.sprite = spr;
            Services.Get<BillboardingService>().Register(iconRotator, this);
            _iconProps = new MaterialPropertyBlock();
            // Reading the renderer's current block first means later SetPropertyBlock calls keep
            // its existing values.
            iconRenderer.GetPropertyBlock(_iconProps);
            // Base icon scale that SelectIcon shrinks back to after its pop.
            _refIconScale = iconRotator.localScale.x;

            _padSticker = HVPadAreaSticker.Spawn(ViewSystem, new HVPadAreaSticker.Settings
            {
                Owner = this,
                Size = new Vector2(64f, 32f)
            });

            // The first state is applied without tweening; later updates come from hover changes
            // and target changes.
            UpdateState(instant: true);
            ListenTo<bool>(Hovering.Events.HoverChanged, UpdateHover, this);
            Target.ListenTo(Model.Events.AfterChanged, () => UpdateState(), this);

            AnimateIn();
            SetupGamepad();
        }

        private void CreateTag()
        {
            if (!string.IsNullOrEmpty(Scenario.Tag))
            {
                HVSimpleTag.Spawn(ViewSystem, new HVSimpleTag.Settings
                {
                    Target = this,
                    Offset = Vector2.down * 0.15f,
                    Text = Scenario.Tag,
                    Size = 0.9f,
                    Background = Color.black.WithAlpha(0.5f)
                });
            }
        }
        protected override Pollable OnDiscard()
            => AnimateOut().WaitFor();

        void UpdateHover(bool hovered)
        {
            // Only available scenarios bump and play a sound on hover-in; the state is updated
            // either way.
            if (hovered && Scenario.Available)
            {
                BumpIcon(0.13f);
                SoundCue.ScenarioHover.Play();
            }
            UpdateState();
        }

        private void UpdateState(bool instant = false)
        {
            // The ring is updated only on a change of key, so repeated calls in the same state do
            // nothing.
            if (_state.WasNot(CurrentState()))
            {
                var state = FindState(_state.Value);
                _ringRenderer.sharedMaterial = state.material;
                if (instant)
                {
                    _ringT.localScale = Vector3.one * state.sizeMultiplier * ringScale;
                } else
                {
                    _ringT.DoScale(state.sizeMultiplier * ringScale, 0.12f).SetEase(Ease.OutCirc).SetId(this);
                }

                // The icon pop and pulse fire each time the marker enters "selected", not while it
                // stays there.
                if (_state.Value == "selected")
                {
                    SelectIcon();
                    SendPulse();
                }
                
            }
        }

        /// <summary>
        /// The order sets priority: locked beats selected, which beats hovered. A hovered but
        /// unavailable scenario reports "locked".
        /// </summary>
        String CurrentState()
        {
            if (!Scenario.Available) return "locked";
            if (Target.Selected == Scenario) return "selected";
            if (World.Only<Hovering>().IsHovered(this)) return "hovered";
            return "idle";
        }

        public UIResult Handle(UIEvent evt)
        {
            // Once the view is discarded, events are ignored so a dying marker can't be selected.
            if (ViewState >= ViewState.Discarded)
                return UIResult.Ignored;
            if (evt is UIEMouseDown mouseDown && mouseDown.IsLeft && mouseDown.WithoutModifiers)
            {
                // A click on an unavailable scenario is consumed without selecting it.
                if (!Scenario.Available)
                    return UIResult.Handled;
                SelectThis();
                return UIResult.Handled;
            }
            return UIResult.Ignored;
        }

        private void SelectThis()
        {
            SoundCue.ScenarioSelect.Play();
            Target.Select(Scenario);
        }
        #region Tooltips

        public Tooltip GenerateTooltip()
        {
            // Hidden scenarios show no tooltip.
            if (Scenario.Hidden)
                return Tooltip.Empty;
            return Tooltip.With(TooltipBlocks(), 270f, Tooltip.Direction.Up, Vector2.up * 0.48f);
        }

        private IEnumerable<IUIBlock> TooltipBlocks()
        {
            yield return Block.Text(Scenario.Label, style: TextStyle.TooltipImportantHeader);
            yield return Block.Text(Scenario.Description, style: TextStyle.TooltipLight);

            // The negative spaces pull the best-score caption and value closer to the text above
            // them. A score of 1200 renders as "1200:mission:".
            if (Scenario.BestScore != null)
            {
                yield return Block.Space(-4f);
                yield return Block.Text((string)Localization.LS("menus.ranked.best_score", null), style: TextStyle.TooltipSmallCentered);
                yield return Block.Space(-16f);
                yield return Block.Text(string.Format("{0}:mission:", Scenario.BestScore), style: TextStyle.TooltipImportantHeader);
            }
        }
        #endregion

        #region Cursors
        public MouseCursor Cursor
            => Scenario.Available ? MouseCursor.PointyHand : MouseCursor.DefaultArrow;
        #endregion

        #region Pad Logic
        public PadAware PadLogic { get; private set; }
        private void SetupGamepad()
        {
            PadLogic = PadAware.Setup(this, pa =>
            {
                _padSticker.Register(pa);
                pa.SupportsHover();
                pa.Button(0).Hint("select", HintPriority.Action).Do(() => SelectThis());
            });
        }
        #endregion

        #region Effects

        /// <summary>
        /// Shader property ids are resolved once and shared by every instance.
        /// </summary>
        private static readonly int IntensityP = Shader.PropertyToID("_Intensity");
        private static readonly int BiasP = Shader.PropertyToID("_Bias");
        private static readonly int ColorP = Shader.PropertyToID("_Color");

        private void BumpIcon(float amount)
        {
            if (Time.time - _lastBumpTime < 0)
                return;
            _lastBumpTime = Time.time;
            var completed = 0f;
            // The icon is driven from 0 to 1 over 0.4s with offset |sin(2πv²)|·(1−v)·amount.
            // Squaring v speeds up the wobble while (1−v) damps it to zero at the end; at v=0.5
            // the offset is 0.5·amount.
            DOTween.To(() => completed, v =>
            {
                completed = v;
                var sin = Mathf.Abs(Mathf.Sin(v * v * Mathf.PI * 2) * (1f - v));

                iconBumper.localPosition = Vector3.back * sin * amount;
            }, 1f, 0.4f).SetId(this);
            // The icon flashes to intensity 3 with a white bias of 0.3, then eases back to
            // intensity 1 and black bias over 0.25s.
            _iconProps.SetFloat(IntensityP, 3f);
            _iconProps.SetColor(BiasP, Color.white * 0.3f);
            iconRenderer.SetPropertyBlock(_iconProps);
            iconRenderer.DoPropertyBlock(_iconProps, BiasP, Color.black, 0.25f).SetEase(Ease.InSine).SetId(this);
            iconRenderer.DoPropertyBlock(_iconProps, IntensityP, 1f, 0.25f).SetEase(Ease.InSine).SetId(this);
        }

        private void SelectIcon()
        {
            // The icon jumps to 1.6 times its base scale and eases back over 0.25s, with a
            // stronger and longer flash than the hover bump.
            iconRotator.localScale = _refIconScale * 1.6f * Vector3.one;
            iconRotator.DoScale(_refIconScale, 0.25f).SetEase(Ease.OutCirc).SetId(this);
            _iconProps.SetFloat(IntensityP, 4f);
            _iconProps.SetColor(BiasP, Color.white * 0.3f);
            iconRenderer.SetPropertyBlock(_iconProps);
            iconRenderer.DoPropertyBlock(_iconProps, BiasP, Color.black, 0.5f).SetEase(Ease.InSine).SetId(this);
            iconRenderer.DoPropertyBlock(_iconProps, IntensityP, 1f, 0.5f).SetEase(Ease.InSine).SetId(this);
        }

        private void SendPulse()
        {
            HVCircularPulse.Spawn(ViewSystem, new HVCircularPulse.Settings
            {
                Material = pulseMaterial,
                Parent = mainContainer,
                Duration = 0.4f,
                MaxRadius = 0.7f,
                Lerp = 0.4f
            });
        }

        private void AnimateIn()
        {
            // The marker starts one unit back at zero scale. After the delay it scales to 1 in
            // 0.1s and moves to its map position in 0.2s.
            transform.localPosition = (Vector3)(Scenario.NormalizedPosition * Target.Size) + Vector3.back * 1f;
            transform.localScale = Vector3.zero;
            transform.DoScale(1f, 0.1f).SetDelay(_inDelay);
            transform.DOLocalMove(Scenario.NormalizedPosition * Target.Size, 0.2f).SetDelay(_inDelay);
            Delayed.After(_inDelay, () =>
            {
                // The delayed callback may fire after discard, so it checks first before bumping
                // or spawning the tag.
                if (ViewState >= ViewState.Discarded)
                    return;

                BumpIcon(0.1f);
                CreateTag();
            });
        }

        private Tween AnimateOut()
        {
            // The icon color fades to clear; OnDiscard waits for this tween.
            return iconRenderer.DoPropertyBlock(_iconProps, ColorP, Color.clear, 0.2f).SetEase(Ease.InSine);
        }

        private RingState FindState(string key)
            => ringStates.First(s => s.key == key);
        #endregion

        #region Structs
        [Serializable]
        public struct RingState
        {
            public string key;
            public Material material;
            public float sizeMultiplier;
        }
        #endregion
    }
}
