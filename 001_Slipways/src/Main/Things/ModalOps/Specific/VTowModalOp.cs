using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Meve.Async;
using Meve.BuiltinServices;
using Meve.Worlds.Attributes;
using Meve.Worlds.Relations;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.UI.Extensions.Hovers;
using Meve.Worlds.UI.Sources;
using Meve.Worlds.Views;
using Slipways.General.Cursors;
using Slipways.General.Gamepads;
using Slipways.General.Gamepads.Emulation;
using Slipways.General.Gamepads.Hints;
using Slipways.General.Gamepads.Inputs;
using Slipways.General.Localizations;
using Slipways.General.Maths;
using Slipways.General.UI.Views;
using Slipways.Main.Things.Fogs;
using Slipways.Main.Things.ModalOps.Views;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Nodes.Views;
using Slipways.Main.Things.Obstructions;
using Slipways.Main.Things.Planets;
using Slipways.Main.States;
using Slipways.Main.States.Interactions;
using Slipways.General.Animations ;
using Slipways.General.Modding.API;
using Slipways.General.Modding;
using UnityEngine;

using Slipways.General;

namespace Slipways.Main.Things.ModalOps.Specific
{
    [UsesPrefab("Ops/VTowModalOp")]
    public class VTowModalOp : View<TowModalOp>, IUIAware, IInteractionLayerMember, ICursorOnHover
    {
        public Material lineMaterial;

        [Header("Gamepad")] public float gamepadStrength = 0.3f;
        
        private AlwaysPresentHandlers _handler;
        private CameraService _cameraSrv;
        private DVTugVisual _tug;
        private HVGlowingInfo _info;
        private HVDashedLine _line;
        private Func<IObstruction, bool> _obstructionFilter;

        private float _maxDistance;
        private float _distanceTravelled;
        
        private bool _holding;
        private float _power;

        /// <summary>
        /// Goes negative once more distance has been covered than allowed, because the last frame's
        /// step is added in full; FuelLeft clamps that to 0.
        /// </summary>
        private float DistanceLeft => _maxDistance - _distanceTravelled;
        /// <summary>
        /// Fraction of fuel in [0,1]. With no max distance set, the division by zero makes this NaN
        /// or clamps it to an edge, so MaxDistance is expected to be positive.
        /// </summary>
        private float FuelLeft => Mathf.Clamp01(DistanceLeft / _maxDistance);

        private bool IsHovered => World.Only<Hovering>().IsHovered(this);

        protected override void OnInitialize()
        {
            _cameraSrv = Services.Get<CameraService>();
            // A per-operation MaxDistance takes precedence over the global "tow.distance"
            // constant.
            _maxDistance = Target.CurrentSettings.MaxDistance ?? Slipways.General.G.Constants.Distance("tow.distance");
            _obstructionFilter = MakeObstructionFilter();
            
            _handler = new AlwaysPresentHandlers(UIContext.EligibilityDetection, this);
            World.Only<UISystem>().AddElement(_handler);

            VNodeSelector.Spawn(ViewSystem, Target.Node, new VNodeSelector.Settings
            {
                interactionLayer = InteractionLayer.Dialogs,
                owner = this,
                respondsToHover = true,
                relativeRadius = 1.6f,
                whenClicked = (_, __) =>
                {
                    // Clicking the planet's own selector ends the tow normally rather than
                    // cancelling it.
                    Target.Finish();
                }
            });

            _info = ViewSystem.SpawnHeadless<HVGlowingInfo>();
            var targetView = Target.Node.NodeView;
            _info.Stick(Target.Node.MainView.transform, targetView.ObjectRadius + 0.6f);
            UpdateInfoText();

            if (Target.CurrentSettings.ShowTugModel)
            {
                var assets = Services.Get<AssetService>();
                _tug = assets.InstantiateStructureVisual(null, "tug", transform).GetComponent<DVTugVisual>();
                _tug.Setup(Target.Node.NodeView);
            }

            _line = HVDashedLine.Spawn(ViewSystem, new HVDashedLine.Settings
            {
                owner = this,
                width = 0.025f,
                material = lineMaterial,
                flow = 0.2f
            });
            // Kept hidden until UpdateLine decides it should show, which happens only while the
            // mouse hovers.
            _line.SetVisible(false);
            
            SetupGamepad();
        }
        
        private void SetupGamepad()
        {
            PadAware.Setup(this, pa => {
                pa.StackMember();

                pa.Stick(Stick.Left)
                    .Hint("move")
                    .Do(
                        evt => {
                            // Stored for one frame only: UpdateGamepadMode resets it after use, so
                            // releasing the stick stops the tow even if no zero event arrives.
                            _gamepadInput = evt.StickPosition;
                        }
                    );

                pa.Button(PadBtn.Accept)
                    .Hint("complete", HintPriority.Action)
                    .Do(Target.Finish);
                pa.Button(PadBtn.Cancel)
                    .Hint("cancel", HintPriority.Cancel)
                    .Do(() => Target.Cancel());
            });
        }

        protected override Pollable OnDiscard()
        {
            _handler.Discard();
            _info.Discard(false);
            _tug?.Remove();
            return null;
        }

        private Vector2 _gamepadInput = Vector2.zero;

        private void Update()
        {
            if (GameState.Current.InputMethod == InputMethods.InputMethod.Gamepad)
            {
                UpdateGamepadMode();
            }
            else
            {
                UpdateMouseMode();
            }
        }
        
        private void UpdateGamepadMode()
        {
            var node = Target.Node;
            var position = node.Position;
            if( _gamepadInput!= Vector2.zero)
            {
                Vector2 targetPos = position + _gamepadInput * gamepadStrength;
                _tug?.PointInDirection(targetPos - node.Position);
                UpdateLine(targetPos);

                // The square root makes small stick tilts count for more: a half tilt (0.5) gives
                // a target power of about 0.71.
                float power = DistanceLeft >= 0f ? Mathf.Pow(_gamepadInput.magnitude, 0.5f) : 0f;
                PerformMove(targetPos, power);
            }
            else
            {
                // With no stick input, power is still eased down toward zero rather than cut off.
                PerformMove(position, 0f);
            }

            _gamepadInput = Vector2.zero;
        }
        
        private void UpdateMouseMode()
        {
            var node = Target.Node;
            Vector2 mouse = _cameraSrv.WorldPositionFromScreenAtZ(Input.mousePosition);
            _tug?.PointInDirection(mouse - node.Position);
            UpdateLine(mouse);

            // Towing needs the button held and the pointer on this op's hover layer. Handle passes
            // hover on near the planet, so the tug stops before it reaches the cursor.
            float power = _holding && IsHovered && DistanceLeft >= 0f ? 1f : 0f;
            PerformMove(mouse, power);
        }

        private void PerformMove(Vector2 targetPosition, float targetPower)
        {
            var node = Target.Node;
            var initialPosition = node.Position;

            // Power rises quicker (0.98) than it falls (0.9), giving a fast pick-up and a gentle
            // coast to a stop.
            _power = Lerps.DtLerpAndSnap(_power, targetPower, _power < targetPower ? 0.98f : 0.9f);
            
            var moveVector = Vector2.zero;
            
            if (_power > 0f)
            {
                const float BaseMoveSpeed = 0.24f;
                // Full power covers 24% of the total tow range per second. With a range of 10 the
                // tug moves at up to 2.4 units per second, and the step is capped by the distance
                // to the target so it never overshoots.
                var maxDistanceToCover = _maxDistance * BaseMoveSpeed;
                var moveDistance = Mathf.Min(Vector2.Distance(targetPosition, node.Position), _power * maxDistanceToCover * Time.deltaTime);
                var newPosition = (targetPosition - node.Position).normalized * moveDistance;

                node.MoveTo(initialPosition + newPosition);
                
                // Obstacles are resolved before fog. Either step can snap the planet back to
                // initialPosition, so the fuel charge below uses the final position rather than
                // the requested step.
                AvoidObstacles(initialPosition);
                AvoidFog(initialPosition);

                moveVector = node.Position - initialPosition;
                _distanceTravelled += moveVector.magnitude;

                // Ratio of the requested step to the full-power step, so it drops when the tug is
                // close to the target. It shows the requested step even when avoidance cancelled
                // the move.
                _tug?.SetPower(newPosition.magnitude / (maxDistanceToCover * Time.deltaTime));

                UpdateInfoText();

                if (FuelLeft <= 0f)
                {
                    if (_tug != null)
                    {
                        // Finishing waits for the tug's removal animation. The tug has been
                        // removed here, so OnDiscard's Remove call meets an already removed tug.
                        _tug?.Remove()?.OnComplete(Target.Finish);
                    } 
                    else 
                    {
                        Target.Finish();   
                    }
                }
            }
            else
            {
                _tug?.SetPower(0f);
            }

            // Runs every frame, including frames with no movement; moveVector is zero when nothing
            // moved.
            if (Target.CurrentSettings.AfterMove is { } afterMove)
            {
                var result = afterMove(Target, moveVector, Time.deltaTime).GetValueOrDefault();
                if (result == TowModalOp.Result.Complete)
                {
                    Target.Finish();
                }
                else if (result == TowModalOp.Result.Cancel)
                {
                    Target.Cancel();
                }
            }
        }

        private Func<IObstruction, bool> MakeObstructionFilter()
        {
            var selfNode = Target.Node;

            if (Target.CurrentSettings.ObstructionFilter is { } customFilter)
            {
                // The towed node must never obstruct itself, whatever the custom filter says.
                return o => o.Owner != selfNode && customFilter.Invoke(o.Owner);
            }
            
            return o => o.Owner != selfNode;
        }

        /// <summary>
        /// Pushes the planet out along the strongest overlap up to two times. If it is still
        /// blocked after that, the whole frame's move is undone.
        /// </summary>
        private void AvoidObstacles(Vector2 originalPosition)
        {
            var self = Target.Node;
            var shape = self.Element<CircularObstruction>();
            var obstructions = self.RelatedList(Obstruction.Relations.IsObstructedBy);

            Obstruction.UpdateObstructions(self, shape.Shape, _obstructionFilter);

            int retry = 2;

            while (obstructions.Count > 0 && retry > 0)
            {
                retry--;
                
                var bestSeparation = Vector2.zero;

                foreach (var o in obstructions)
                {
                    // Only the largest separation is applied each pass, because adding all of them
                    // could overshoot when obstacles overlap.
                    var separation = o.SeparationVector(self.Position, shape.ObstructionRadius);
                    if (separation.sqrMagnitude > bestSeparation.sqrMagnitude)
                    {
                        bestSeparation = separation;
                    }
                }
                
                self.MoveTo(self.Position + bestSeparation);
                Obstruction.UpdateObstructions(self, shape.Shape, _obstructionFilter);
            }

            if (Obstruction.IsObstructedByAnything(self))
            {
                self.MoveTo(originalPosition);
                Obstruction.ClearObstructions(self);
            }
        }

        /// <summary>
        /// The planet may not move deeper into unexplored space. A move is undone only when the new
        /// spot has fog level at least 0.6 and no less fog than the starting spot, so moving toward
        /// clearer space is always allowed.
        /// </summary>
        private void AvoidFog(Vector2 originalPosition)
        {
            var self = Target.Node;
            var fow = World.Only<FogOfWar>();

            const float MinimumExposureLevel = 0.6f;

            var exposureLevel = fow.LevelAt(self.Position);
            if (exposureLevel < MinimumExposureLevel) return;

            var originalLevel = fow.LevelAt(originalPosition);
            if (exposureLevel < originalLevel) return;
            
            self.MoveTo(originalPosition);
        }

        private void UpdateLine(Vector2 position)
        {
            _line.Move(Target.Node.Position, position);
            _line.SetVisible(IsHovered && GameState.Current.InputMethod == InputMethods.InputMethod.MouseKeyboard);
        }

        private void UpdateInfoText()
        {
            // The percentage is rounded up, so a sliver of fuel still shows as 1% and not 0%.
            var text = Localization.L("action.tow.fuel_left", "Fuel: {1}%", Mathf.CeilToInt(FuelLeft * 100f));
            // With the fuel gone, the label is blanked instead of showing 0%.
            if (FuelLeft <= 0f) text = "";
            _info.SetText(text);
        }

        public InteractionLayer InteractionLayer => InteractionLayer.Dialogs;
        public MouseCursor Cursor => MouseCursor.Crosshair;
        
        public UIResult Handle(UIEvent evt)
        {
            switch (evt)
            {
                case UIEPointTo pointTo:
                {
                    // Events near the planet (its radius times 1.6, matching the selector, plus
                    // 0.5), and all events once fuel is gone, are passed on so the planet's
                    // selector can take the click. This also turns off hover and stops the towing.
                    bool abort =
                        Vector2.Distance(_cameraSrv.WorldPositionFromScreenAtZ(pointTo.Position), Target.Node.Position) <=
                        Target.Node.NodeView.ObjectRadius * 1.6f + 0.5f ||
                        FuelLeft <= 0f;
                    return abort ? UIResult.Ignored : UIResult.Handled;
                }
                // Towing starts only on a plain left press. A release always stops it, even if
                // modifiers were held.
                case UIEMouseDown mouseDown when mouseDown.IsLeft && mouseDown.WithoutModifiers:
                    _holding = true;
                    return UIResult.Handled;
                case UIEMouseUp mouseUp when mouseUp.IsLeft:
                    _holding = false;
                    return UIResult.Handled;
                default:
                    return UIResult.Ignored;
            }
        }
    }
}
