using Meve.Async;
using System;
using Meve.BuiltinServices;
using Meve.Worlds.Attributes;
using Meve.Worlds.Services;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.UI.Sources;
using Meve.Worlds.Views;
using Slipways.Main.States;
using Slipways.Main.States.Interactions;
using Slipways.Main.Things.Nodes;
using Slipways.General.Cursors;
using static Slipways.General.G;
using Slipways.Main.Things.ModalOps.Views;
using Slipways.Main.Commands;
using UnityEngine;
using Slipways.Rendering.Meshes;
using View = Meve.Worlds.Views.View;
using Slipways.General.Gamepads;
using Slipways.General.Gamepads.Emulation;
using Slipways.General.Localizations;

namespace Slipways.Main.Things.ModalOps.Specific
{
    [UsesPrefab("Ops/VSensorModalOp")]
    public class VSensorModalOp : 
        View<SensorModalOp>,
        IUIAware,
        IInteractionLayerMember,
        ICursorOnHover
    {
        public Material             arcMaterial;
        
        private CameraService                _cameraSrv;
        private AlwaysPresentHandlers        _handler;
        private Transform                    _arcT;
        private MeshRenderer                 _arcRenderer;
        private UniversalMapCursor           _mapCursor;
        private float                       _angle;

        protected override void OnMount()
        {
            _cameraSrv = Services.Get<CameraService>();
            
            // The view sits on the sensing node, so the arc child rotates around it and pointer
            // directions are measured from it.
            transform.position = Target.Node.Position;
            (_arcRenderer, _arcT) = CreateMesh();
            
            _handler = new AlwaysPresentHandlers(UIContext.Game, this);
            World.Only<UISystem>().AddElement(_handler);
            
            // Points once at the current mouse position so the arc is aimed straight away rather
            // than at angle zero.
            Handle(new UIEPointTo { Position = Input.mousePosition });

            SetupGamepad();
        }

        private (MeshRenderer arcRenderer, Transform arcT) CreateMesh()
        {
            // The arc spans from +SensingAngle to -SensingAngle degrees around the local x axis,
            // so the full sweep is twice SensingAngle; for example 30 gives a 60 degree arc.
            var startAngle  = Mathf.Deg2Rad * Target.SensingAngle;
            var endAngle    = -startAngle;
            // The outer radius is given in probe radii; for example 3 probe radii with
            // probe.radius 2 gives an arc radius of 6.
            var arcBigR     = Target.RangeInProbeRadii * Constants.Distance("probe.radius");
            var ringMesh    = MeshGeneration.GenerateSubdividedRing(MeshGeneration.BorrowMesh("Arc", this), 0, arcBigR, 2, .1f, 1f, true, endAngle, startAngle);
            var go          = MeshGeneration.CreateGameObjectForRendering(ringMesh, arcMaterial, transform);
            return (go.GetComponent<MeshRenderer>(), go.transform);
        }
        

        protected override Pollable OnDiscard()
        {
            _handler.Discard();
            return base.OnDiscard();
        }
        
        /// <summary>
        /// Only the arc child is rotated; the arc was built centred on the x axis, so the rotation
        /// sets where the sweep points.
        /// </summary>
        private void UpdateAngle() => _arcT.localRotation = Quaternion.Euler(0, 0, _angle * Mathf.Rad2Deg);
       

        public InteractionLayer InteractionLayer => InteractionLayer.Dialogs;
        public MouseCursor      Cursor => MouseCursor.Crosshair;
        public UIResult Handle(UIEvent evt)
        {
            if (evt is UIEPointTo pt)
            {
                // Pointer events are swallowed but ignored when not using mouse and keyboard, so
                // the gamepad cursor alone aims the sweep.
                if (GameState.Current.InputMethod != General.InputMethods.InputMethod.MouseKeyboard)
                    return UIResult.Handled;
                
                var pos  = (Vector2)_cameraSrv.WorldPositionFromScreenAtZ(pt.Position, 0) - Target.Node.Position;
                Point(pos);
                return UIResult.Handled;
            }

            if (evt is UIEMouseDown md && md.IsLeft && md.WithoutModifiers)
            {
                Complete();
                return UIResult.Handled;
            }
           

            return UIResult.Ignored;
        }
        
        private void WhenCursorMoves(IPositionedModel pos) => Point(pos.Position - Target.Node.Position);

        private void Point(Vector2 direction)
        {
            // Directions of length 0.1 or less are ignored because their angle is unstable; the
            // previous aim is kept.
            if (direction.magnitude <= .1f)
                return;
            _angle = Mathf.Atan2(direction.y, direction.x);
            UpdateAngle();
        }

        /// <summary>
        /// Fire gets the angle in radians, the same value used to rotate the arc.
        /// </summary>
        private void Complete() => Target.Fire(_angle);
        
        private void SetupGamepad()
        {
            _mapCursor = new UniversalMapCursor(new UniversalMapCursor.Settings
            {
                topLevelStackMember = true,
                filterSelectables   = m => false,
                additionalPCCSetup  = SetupInteractions
            });
            World.Add(_mapCursor);
            _mapCursor.ListenTo<IPositionedModel>(Positioned.Events.Moved, WhenCursorMoves, this);

            // The gamepad cursor is a separate world object, so it is discarded together with this
            // view.
            this.ListenTo<View>(View.Events.BeforeViewDiscarded, () => _mapCursor.Discard(), this);
        }

        private void SetupInteractions(PadCursorControl pcc)
        {
            pcc.Button(0).Hint("perform_scan", General.Gamepads.Hints.HintPriority.Action).Do(Complete);
            pcc.Button(1).Hint("cancel",       General.Gamepads.Hints.HintPriority.Cancel).Do(() => Target.Cancel());
        }
    }
}
