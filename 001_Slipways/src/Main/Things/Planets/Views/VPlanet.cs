/*
 * Unity view for a Planet. Each frame it spins the globe. It spawns mesh renderers from the
 * planet's generated data, follows the planet's position, and shows a VProjectSatellite subview
 * while the planet has a BuiltProject element. Named animation hooks play sound cues, a glow blink
 * driven through a shared MaterialPropertyBlock, and headless HVAnimatedPlanet effects for
 * harvesting, collapse, lensing, transposition, rift consumption and change of kind. It also turns
 * clicks and pad presses into a PlanetZoom, picks the hover cursor, and builds tooltips. Those
 * tooltips come from resource flows for planets with an industry, or from the list of available
 * industries otherwise.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Meve.Extensions;
using Meve.Utilities;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Slipways.General;
using Slipways.General.Animations;
using Slipways.General.Audio;
using Slipways.General.Cursors;
using Slipways.General.Gamepads;
using Slipways.General.UI;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.Tooltips;
using Slipways.General.UI.Tooltips.CtrlHighlights;
using Slipways.Main.Generation;
using Slipways.Main.Empires.Flows;
using Slipways.Main.Indexing;
using Slipways.Main.Things.Industries;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Nodes.Projects;
using Slipways.Main.Things.Nodes.Views;
using Slipways.Main.States;
using Slipways.Main.Things.VFX;
using Slipways.General.UserConfiguration;
using Slipways.Main.Zooms.Planets;
using static Slipways.Rendering.Meshes.ShardedSphereGeneration;
using TMPro;
using UnityEngine;

namespace Slipways.Main.Things.Planets.Views
{
    public class VPlanet : Meve.Worlds.Views.View<Things.Planets.Planet>, INodeView, IViewWithRadius, Meve.Worlds.UI.IUIAware, ITooltipped, ICursorOnHover, ISupportsPad
    {
        /// <summary>
        /// The shader property ID is looked up once and shared by every instance.
        /// </summary>
        private static readonly int GlowP = Shader.PropertyToID("_Glow");
        
        public Transform globeTransform;
        public DVGenerationSupport generationSupport;
        public ParticleSystem colonizationParticles;

        /// <summary>
        /// Degrees added to SpinAngle per second in Update.
        /// </summary>
        public float spinSpeed = 15f;
        public Vector3 glowColor = new Vector3(0.2f, 0.5f, 1.3f);

        /// <summary>
        /// Starts as an empty array, so the blink and transposition loops run harmlessly before any
        /// generated data arrives.
        /// </summary>
        private MeshRenderer[] _planetRenderers = new MeshRenderer[0];

        public Things.Planets.Planet Planet => Target;
        INode INodeView.Node => Target;
        public float SpinAngle { get; set; }
        
        public PadAware PadLogic { get; private set; }
        
        public IReadOnlyList<MeshRenderer> PlanetRenderers => _planetRenderers;

        private MaterialPropertyBlock _props;
        
        protected override void OnInitialize()
        {
            // A random starting angle keeps planets from showing the same rotation.
            SpinAngle = Meve.Randomizing.Randomness.Float(0, 360f);

            // The planet is handled whether its generated data arrives later (through the event)
            // or already exists (through the immediate call below).
            Target.ListenTo<GeneratedPlanet>(Things.Planets.Planet.Events.GeneratedPlanetAvailable, ApplyGenerated, this);
            if (Target.GenerationInfo != null)
            {
                ApplyGenerated();
            }
            
            UpdateView();
            // Re-running UpdateView after every change keeps the position and the satellite
            // subview in step with the model.
            Target.ListenTo<Model>(Model.Events.AfterChanged, UpdateView, this);
            
            SetupGamepad();
            AnimateIn();
            
            // Harvest and demolish share one effect, as do both lensify actions. The transpose and
            // rift handlers take the event's data dictionary.
            this.Animate("EstablishedIndustry", AnimateColonization);
            this.Animate("RouteConnected", AnimateBlink);
            this.Animate("ActionTaken:harvest", AnimateHarvest);
            this.Animate("ActionTaken:demolish", AnimateHarvest);
            this.Animate("ActionTaken:collapse", AnimateCollapse);
            this.Animate("ActionTaken:lensify", AnimateLensing);
            this.Animate("ActionTaken:lensify_infra", AnimateLensing);
            this.Animate("ActionFinalized:transpose", AnimateTransposition);
            this.Animate("ConsumedByRift", AnimateRiftConsume);
            this.Animate("ChangeKind", AnimateTerraformAway);
        }

        void Update()
        {
            SpinAngle += Time.deltaTime * spinSpeed;
            globeTransform.transform.localRotation = PlanetViews.RotationFromAngle(SpinAngle);
        }

        public Vector3 Center => Target.Position;

        /// <summary>
        /// Half of globeSize, or 0.5 when there is no generation info. Example: globeSize 2 gives
        /// ObjectRadius 1 and SlipwayRadius 1.15.
        /// </summary>
        public float ObjectRadius => (Target.GenerationInfo?.globeSize ?? 1f) / 2;
        public float SlipwayRadius => ObjectRadius + 0.15f;
        public bool NeedsGates => true;

        /// <summary>
        /// Destroys the previous renderers' game objects first, so applying new data replaces the
        /// meshes instead of stacking them. The material blender is then re-attached to the new
        /// set.
        /// </summary>
        private void ApplyGenerated()
        {
            if (_planetRenderers != null)
            {
                foreach (var renderer in _planetRenderers)
                {
                    GameObject.Destroy(renderer.gameObject);
                }
                
                _planetRenderers = new MeshRenderer[0];
            }
            
            var added = Target.GenerationInfo.data.SpawnMapVisuals(generationSupport, globeTransform);
            _planetRenderers = added.ToArray();

            GetComponent<VCPlanetMaterialBlender>().AttachToRenderers(_planetRenderers);
        }
        
        private void UpdateView()
        {
            transform.localPosition = new Vector3(Target.Position.x, Target.Position.y, 0);
            SpawnOrDismissSubview<VProjectSatellite>(Target.HasElement<BuiltProject>());
        }

        /// <summary>
        /// Dismisses an existing subview when the condition is false and spawns one under this
        /// transform when it is true and none exists. Any other case does nothing, so repeated
        /// calls never duplicate the subview.
        /// </summary>
        private void SpawnOrDismissSubview<T>(bool condition) where T: Meve.Worlds.Views.View
        {
            var subview = Target.View<T>();
            if (subview != null && !condition)
            {
                subview.Discard(false);
            }

            if (subview == null && condition)
            {
                ViewSystem.SpawnView<T>(Target, false, true, transform, null);
            }
        }
        
        private void AnimateIn()
        {
            // The planet grows from zero to full scale over 0.9 seconds.
            transform.localScale = Vector3.zero;
            transform.DOScale(Vector3.one, 0.9f).SetEase(Ease.OutCubic);
        }

        private void AnimateColonization()
        {
            G.Audio.Play(SoundCue.PlanetColonized);
            AnimateBlink();
        }

        private void AnimateBlink()
        {
            // Created lazily and reused, so every blink shares one property block.
            _props = _props ?? new MaterialPropertyBlock();

            foreach (var renderer in _planetRenderers)
            {
                // Each renderer is set to the full glow and then tweened back to zero over 0.5
                // seconds.
                _props.SetVector(GlowP, glowColor);
                renderer.SetPropertyBlock(_props);
                Tweening.DoPropertyBlock(renderer, _props, GlowP, Vector4.zero, 0.5f)
                    .SetEase(Ease.OutSine);
            }
            
            colonizationParticles.Play();
        }
        
        private void AnimateHarvest()
        {
            SoundCue.ActionHarvest.Play();
            ViewSystem.SpawnHeadless<HVAnimatedPlanet>(null).Setup(this, null).AnimateExplosion();
        }

        private void AnimateLensing()
        {
            ViewSystem.SpawnHeadless<HVAnimatedPlanet>(null).Setup(this, null).AnimateLensing();
        }

        private void AnimateRiftConsume(Dictionary<string, object> data)
        {
            // The data must hold a "rift" entry of type IPositionedModel. The effect animates
            // toward that rift's position, and the sound comes from the effect object.
            var rift = (IPositionedModel) data["rift"];
            var planetVFX = ViewSystem.SpawnHeadless<HVAnimatedPlanet>(null);
            planetVFX.Setup(this, null).AnimateRiftConsume(rift.Position);
            SoundCue.RiftSwallow.Trigger().EmitFrom(planetVFX.transform)
                .Exclude("rift_consume")
                .Play();
        }

        private void AnimateTerraformAway()
        {
            // Only this effect passes its own GenerationSettings; the others pass null.
            ViewSystem.SpawnHeadless<HVAnimatedPlanet>(null).Setup(this, new GenerationSettings
            {
                fragmentCount = 100,
                extrudeDepth = 0.01f,
                extrudeUVDepth = 0.1f
            }).AnimateTerraformAway();
        }
        
        private void AnimateCollapse()
        {
            ViewSystem.SpawnHeadless<HVAnimatedPlanet>(null).Setup(this, null).AnimateCollapse();
        }

        private void AnimateTransposition(Dictionary<string, object> data)
        {
            // The globe is hidden while the headless effect plays the move. On completion the spin
            // angle is copied back from the effect so the globe resumes where the animation left
            // it, and the renderers are shown again.
            foreach (var renderer in _planetRenderers)
            {
                renderer.enabled = false;
            }

            SoundCue.ActionTranspose.Trigger()
                .Exclude("transition")
                .Play();
            
            var target = (INode) data["targetNode"];
            var planetVFX = ViewSystem.SpawnHeadless<HVAnimatedPlanet>(null);
            planetVFX.Setup(this, null).AnimateTransposition(target.Position).OnComplete(() =>
            {
                SpinAngle = planetVFX.SpinAngle;
                
                foreach (var renderer in _planetRenderers)
                {
                    renderer.enabled = true;
                }
            });
        }

        public UIResult Handle(UIEvent evt)
        {
            // Pointing events are always claimed, whatever follows.
            if (evt is UIEPointTo)
            {
                return UIResult.Handled;
            }
            
            if (evt is UIEMouseUp mouseUp && mouseUp.WithoutModifiers)
            {
                // With MinimizeDrags on, a plain right-click zooms; otherwise a plain left-click
                // does. Clicks with modifiers never zoom.
                var zoomButtonKind = General.UserConfiguration.SettingKinds.MinimizeDrags.Grab(World) ? mouseUp.IsRight : mouseUp.IsLeft;
                if (zoomButtonKind)
                {
                    StartZoomIfPossible();
                    return UIResult.Handled;
                }
            }
            else if (evt is UIEPadButtonDown padBtnEvent && padBtnEvent.Button == 0)
            {
                // Pad button 0 also starts the zoom, but falls through to return Ignored.
                StartZoomIfPossible();
            }

            return UIResult.Ignored;
        }

        /// <summary>
        /// Shows the pointing hand only while the planet has a Situation.
        /// </summary>
        public MouseCursor Cursor => Target.Situation != null ? MouseCursor.PointyHand : MouseCursor.DefaultArrow;

        /// <summary>
        /// The tooltip is empty while the node's popup is open, while a ctrl tooltip covers this
        /// planet, or while the planet has a Situation. A missing CtrlTooltipWatcher counts as
        /// false.
        /// </summary>
        public Tooltip GenerateTooltip()
        {
            if (World.Only<UIMNodePopups>().IsPopupOpen(Planet))
            {
                return Tooltip.Empty;
            }
            
            if (World.Any<CtrlTooltipWatcher>()?.HasCtrlTooltip(Planet) ?? false)
            {
                return Tooltip.Empty;
            }
            
            if (Planet.Situation != null)
            {
                return Tooltip.Empty;
            }
        
            if (Planet.HasIndustry)
            {
                // Flows of shown types are aggregated per resource, and their short texts are
                // joined with spaces.
                var flowText = string.Join(" ", ResourceFlow.AggregatePerResource(Planet.GetCurrentFlows()
                    .Where(f => f.Type.IsShown))
                    .Select(flow => flow.ShortText));
                var info = Target.Industry?.Kind.Rules.infoTooltip;
                if (info != null)
                {
                    // An industry's infoTooltip rule, when present, rewrites the flow text.
                    flowText = MungeTooltip(info, flowText);
                }

                return NodeViews.NodeTooltip(this, Planet.Name, flowText);
            }
            else
            {
                return NodeViews.NodeTooltip(this, Planet.Name, GenerateUncolonizedBlocks());
            }
        }

        /// <summary>
        /// Calls the rule with this node and the original text, turns each returned item into a
        /// string, drops null and empty entries, and joins the rest with newlines.
        /// </summary>
        private string MungeTooltip(Func<INode, string, IList> tooltipRule, string original)
        {
            return tooltipRule(Target, original).Cast<object>()
                .Select(s => s?.ToString())
                .Where(e => !string.IsNullOrEmpty(e))
                .JoinToString("\n");
        }

        /// <summary>
        /// Yields a flat block stream in which each container or BHorizontal opens a group that a
        /// later Block.End closes. A planet with no available industries gets only its kind name.
        /// </summary>
        private IEnumerable<IUIBlock> GenerateUncolonizedBlocks()
        {
            yield return Block.Text(Planet.Kind.LName, null, null, TextStyle.TooltipAside, TextAlignmentOptions.Center);

            var industries = Planet.AvailableIndustries().ToArray();
            if (industries.Length == 0)
            {
                yield break;
            }
            
            yield return Block.Space(4);

            yield return new BGenericContainer("padding", Vector4.zero, "spacing", 2f,
                "alignment", TextAnchor.MiddleCenter);
            
            
            // Up to three industries are stacked one per line with 20 extra padding on both sides.
            if (industries.Length <= 3)
            {
                foreach (var si in industries)
                {
                    yield return IndustryBlock(si, 20f, -1f);
                }
            }
            else
            {
                for (var j = 0; j < industries.Length; j++)
                {
                    // Pairs go into rows. With 5 industries, indices 0 and 2 open a row, 1 and 3
                    // close it, and index 4 is both left and last, so it opens and closes a row of
                    // its own.
                    bool left = (j & 1) == 0;
                    bool right = (j & 1) == 1 || j == industries.Length - 1;
                        
                    if (left)
                    {
                        yield return new BHorizontal("padding", Vector4.zero, "spacing", 5f,
                            "alignment", TextAnchor.MiddleCenter);
                    }

                    yield return IndustryBlock(industries[j], left ? 5 : 2, right ? 5 : 2);

                    if (right)
                    {
                        yield return Block.End();
                    }
                }
            }

            yield return Block.End();
        }

        private IUIBlock IndustryBlock(IndustryKind kind, float extraLeft = 0f, float extraRight = -1f)
        {
            // A negative extraRight means use extraLeft for both sides.
            if (extraRight < 0f)
            {
                extraRight = extraLeft;
            }

            return new BText(kind.DisplayTextForNode(Target).WithSize(1.15f), null, null,
                new Vector4(2, 5+extraRight, 2, 5+extraLeft), null, null, null,
                TextAlignmentOptions.Center);
        }

        /// <summary>
        /// Zooming needs generated data and an industry whose kind is not hidden. It is skipped
        /// while screen transitions are locked.
        /// </summary>
        private void StartZoomIfPossible()
        {
            if (Planet.GenerationInfo != null)
            {
                if (Planet.HasIndustry && !Planet.Industry.Kind.IsHidden)
                {
                    if (GameState.Current.ScreenTransitionsLocked())
                    {
                        return;
                    }
                    World.Add(new PlanetZoom(Planet));
                }
            }
        }

        private void SetupGamepad()
        {
            PadLogic = PadAware.Setup(this, pa => { NodeViews.SetupNodeViewGamepadSupport(this, pa); });
        }
    }
}
