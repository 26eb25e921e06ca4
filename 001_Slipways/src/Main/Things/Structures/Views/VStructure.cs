/*
 * Shows a Structure model in the world and routes pointer and gamepad input on it. Initialization
 * either prepares the view at once or, when the kind's settings ask for a delay, only positions it
 * and prepares it later. Preparing instantiates the kind's visual, binds any View on that visual
 * to the same model, subscribes to changes, sets up gamepad and animation hooks, and sets
 * _prepared last. Until then UI events are ignored and the radius properties fall back to the
 * kind's obstruction radius.
 */
using Meve.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using Meve.Worlds.Events;
using Meve.Worlds.Views;
using UnityEngine;
using Slipways.General.Gamepads;
using System.Linq;
using DG.Tweening;
using Meve.Worlds.Attributes;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Slipways.General.Modding.API;
using Slipways.General.UI.Tooltips;
using Slipways.General.UI;
using Slipways.General.Cursors;
using Slipways.General.Modding;
using Slipways.General.Animations;
using Slipways.General.Audio;
using Slipways.General.Timing;
using Meve.Worlds.UI.Extensions.Drags;
using Slipways.Main.Commands;
using Slipways.Main.Empires.Flows;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Nodes.Views;
using Slipways.Main.Things.Structures.Views.Individual.Asteroids;
using Slipways.Main.Zooms.Structures;
using Meve.Worlds.Models;
using Slipways.General;

namespace Slipways.Main.Things.Structures.Views
{
    public class VStructure : View<Structure>, INodeView, ITooltipped, ICursorOnHover, ISupportsPad
    {
        public Collider uiCollider;

        private const string ResourcePathForModels = "Main/Structures/Structure{1}";

        private SWStructureVisual _modelInfo;
        private bool _prepared;

        public Structure Structure => Target;

        INode INodeView.Node => Target;

        protected override void OnInitialize()
        {
            if (Target.Settings.DelayViewAppearance <= 0f)
            {
                PrepareView();
            }
            else
            {
                UpdateView();
                Delayed.After(Target.Settings.DelayViewAppearance, PrepareView);
            }
        }

        private void PrepareView()
        {
            // The delayed callback can arrive after the view was destroyed or discarded, so
            // preparation stops here instead of building a visual for a dead view.
            if (WasDestroyed || WasDiscarded)
            {
                return;
            }

            _modelInfo = Services.Get<AssetService>().InstantiateStructureVisual(Structure.Kind, transform, Target);
            // A visual without a positive object radius gets no UI collider, so it cannot be
            // pointed at or clicked.
            if (_modelInfo.objectRadius <= 0f)
            {
                uiCollider.enabled = false;
            }
            
            G.Assets.HandleScriptedView(Target, _modelInfo.gameObject);
            var individualView = _modelInfo.GetComponent<View>();
            if (individualView)
            {
                ViewSystem.BindView(Target, individualView, false, true, true);
            }

            Target.ListenTo(Model.Events.AfterChanged, UpdateView, this);
            UpdateView();
            SetupGamepad();
            AnimateIn();
            AnimationEvents.Animate(this, "ActionTaken:lensify", () => AnimateLensing(true));
            AnimationEvents.Animate(this, "ActionTaken:lensify_infra", () => AnimateLensing(true));
            AnimationEvents.Animate(this, "ConsumedByRift", () => AnimateLensing(false));
            AnimationEvents.Animate(this, "ProjectBuilt", AnimateProjectBuilt);
            AnimationEvents.Animate(this, "Ping", AnimatePing);
            // Set last so Handle reacts only once the visual, gamepad logic and listeners exist.
            _prepared = true;
        }

        public Vector3 Center => Target.Position;
        /// <summary>
        /// These fallbacks cover the time before PrepareView runs, such as during a display delay.
        /// </summary>
        public float ObjectRadius => _modelInfo?.objectRadius ?? Target.Kind.ObstructionRadius;
        public float SlipwayRadius => _modelInfo?.slipwayRadius ?? Target.Kind.ObstructionRadius;
        public bool NeedsGates => _modelInfo?.needsGates ?? false;

        private void AnimateIn()
        {
            transform.localScale = Vector3.zero;
            transform.DOScale(Vector3.one, 0.25f).SetEase(Tweening.OutOvershoot(0.2f));
        }
        
        private void UpdateView()
        {
            // Position is flattened onto the z = 0 plane and Rotation is applied as degrees about
            // z.
            transform.localPosition = new Vector3(Target.Position.x, Target.Position.y, 0f);
            transform.localRotation = Quaternion.Euler(0f, 0f, Target.Rotation);
        }
        
        public UIResult Handle(UIEvent evt)
        {
            if (!_prepared)
            {
                return UIResult.Ignored;
            }
            
            switch (evt)
            {
                case UIEPointTo:
                    return UIResult.Handled;
                case UIEMouseUp {IsLeft: true, WithoutModifiers: true}:
                    return StartZoomIfPossible();
                // With MinimizeDrags on, a right click also opens the zoom; the break falls
                // through to the second switch, whose default returns Ignored for a mouse-up, so
                // the zoom starts but the event reports as not handled.
                case UIEMouseUp {IsRight: true, WithoutModifiers: true} when General.UserConfiguration.SettingKinds.MinimizeDrags.Grab(World):
                    StartZoomIfPossible();
                    break;
            }

            switch (evt)
            {
                // The first matching case wins: with MinimizeDrags on, right presses are consumed
                // here and never reach the pickup below.
                case UIEMouseDown {IsRight: true, WithoutModifiers: true} when General.UserConfiguration.SettingKinds.MinimizeDrags.Grab(World):
                    return UIResult.Handled;
                case UIEMouseDown {IsRight: true, WithoutModifiers: true} when !Target.IsEligibleForPickup:
                    return UIResult.Ignored;
                case UIEMouseDown {IsRight: true, WithoutModifiers: true}:
                {
                    // A drag already in progress blocks the pickup and stops the event from going
                    // further.
                    if (World.Only<Dragging>().Current != null)
                    {
                        return UIResult.NotHandledPreventFurther;
                    }
                    var structureKind = Target.Kind;
                    var position = Target.Position;
                    // Kind and position are read before the silent undo attempt, then a
                    // PlannedStructure with those values is added and synthetically dragged from
                    // the same point, turning the right press into a pick-up.
                    World.Only<CommandIssuer>().AttemptUndo(UndoType.Silent);
                    var replacement = new PlannedStructure(structureKind, position);
                    World.Add(replacement);
                    var replacementView = replacement.View<VPlannedStructure>();
                    World.Only<Dragging>().InitiateSyntheticDrag(replacementView, 0, point: position);
                    return UIResult.Handled;
                }
                case UIEPadButtonDown {Button: (int) PadBtn.Accept}:
                    return StartZoomIfPossible();
                default:
                    return UIResult.Ignored;
            }
        }

        UIResult StartZoomIfPossible()
        {
            // Only an industry whose kind is not hidden opens a StructureZoom; otherwise the event
            // is left unhandled.
            if (Target.HasIndustry && !Target.Industry.Kind.IsHidden)
            {
                World.Add(new StructureZoom(Target));
                return UIResult.Handled;
            }
            return UIResult.Ignored;
        }
        
        public MouseCursor Cursor => Target.Situation == null ? MouseCursor.DefaultArrow : MouseCursor.PointyHand;

        public Tooltip GenerateTooltip()
        {
            // No tooltip while this node's popup is open.
            if (World.Only<UIMNodePopups>().IsPopupOpen(Target))
            {
                return Tooltip.Empty;
            }
            // Shown flows are summed per resource and their short texts joined with spaces; the
            // kind's rule rewrites this first and the industry's rule second, so the industry rule
            // receives the kind rule's output.
            var resourcesText = ResourceFlow.AggregatePerResource(Target.GetCurrentFlows().Where(f => f.Type.IsShown)).Select(flow => flow.ShortText).JoinToString(" ");
            var ruleTooltip = Target.Kind.Rules.tooltip;
            var industryTooltip = Target.Industry?.Kind.Rules.infoTooltip;
            if (ruleTooltip != null)
            {
                resourcesText = MungeTooltip(ruleTooltip, resourcesText);
            }
            if (industryTooltip != null)
            {
                resourcesText = MungeTooltip(industryTooltip, resourcesText);
            }

            return NodeViews.NodeTooltip(this, Structure.Kind.LName, resourcesText);
        }

        string MungeTooltip(Func<INode, string, IList> tooltipRule, string original)
        {
            // Each returned element is turned into a string, nulls and empty strings are dropped
            // and the rest joined by newlines; for example ["A", null, "", "B"] becomes "A\nB".
            return tooltipRule(Target, original).Cast<object>().Select(s => s?.ToString()).Where(e => !string.IsNullOrEmpty(e)).JoinToString("\n");
        }

        private void AnimateLensing(bool withSound)
        {
            // Only the asteroid kind has a lensing animation; lensify actions play it with sound,
            // consumption by a rift plays it silently.
            if (Target.Kind.ID == "asteroid")
            {
                _modelInfo.GetComponent<VStructureAsteroid>().AnimateLensing(withSound: withSound);
            }
        }
        
        private void AnimateProjectBuilt()
        {
            SoundCue.ProjectBuilt.Play();
        }

        private void AnimatePing()
        {
            SoundCue.StructureBuilt.Play();
        }
        
        public PadAware PadLogic { get; private set; }
        
        private void SetupGamepad()
        {
            PadLogic = PadAware.Setup(this, pa =>
            {
                NodeViews.SetupNodeViewGamepadSupport(this, pa);
            });
        }
    }
}
