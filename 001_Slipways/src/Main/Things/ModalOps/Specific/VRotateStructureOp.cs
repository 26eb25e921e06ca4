/*
 * Aims a structure's rotation by following the mouse or the gamepad map cursor, and finishes on a
 * left click or the confirm button. On mount the view sits at the structure's position and
 * registers an always-present UI handler so it receives pointer events. It then seeds the angle
 * from the current mouse position and builds a gamepad cursor. Both input paths feed Point, which
 * turns a direction relative to the structure into an angle and pushes it to the target.
 * Discarding removes the UI handler, and a discard listener removes the gamepad cursor.
 */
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
using UnityEngine;
using Slipways.General.Gamepads;
using Slipways.General.Gamepads.Emulation;
using Slipways.General.Localizations;
using Slipways.Main.Things.Planets;

namespace Slipways.Main.Things.ModalOps.Specific
{
    [NoPrefab]
    public class VRotateStructureOp : 
        View<RotateStructureOp>,
        IUIAware,
        IInteractionLayerMember,
        ICursorOnHover
    {
        private CameraService                _cameraSrv;
        private AlwaysPresentHandlers        _handler;
        private UniversalMapCursor           _mapCursor;
        /// <summary>
        /// Stored in radians as produced by Atan2, from -π to π; it is converted to degrees only
        /// when passed to the target.
        /// </summary>
        private float                       _angle;

        protected override void OnMount()
        {
            _cameraSrv = Services.Get<CameraService>();
            
            transform.position = Target.Structure.Position;

            _handler = new AlwaysPresentHandlers(UIContext.Game, this);
            World.Only<UISystem>().AddElement(_handler);
            
            // A synthetic pointer event makes the structure face the mouse right away instead of
            // waiting for the first mouse movement.
            Handle(new UIEPointTo { Position = Input.mousePosition });

            SetupGamepad();
        }

        protected override Pollable OnDiscard()
        {
            _handler.Discard();
            return base.OnDiscard();
        }
        
        private void UpdateAngle() => Target.UpdateRotation(_angle * Mathf.Rad2Deg);

        public InteractionLayer InteractionLayer => InteractionLayer.Dialogs;
        public MouseCursor      Cursor => MouseCursor.Crosshair;
        public UIResult Handle(UIEvent evt)
        {
            if (evt is UIEPointTo pt)
            {
                // When the input method is not mouse and keyboard, pointer events are swallowed
                // without rotating, leaving the gamepad cursor as the only thing that steers.
                if (GameState.Current.InputMethod != General.InputMethods.InputMethod.MouseKeyboard)
                    return UIResult.Handled;
                
                // The screen position is projected onto the z = 0 plane and made relative to the
                // structure, giving the direction to aim along.
                var pos  = (Vector2)_cameraSrv.WorldPositionFromScreenAtZ(pt.Position, 0) - Target.Structure.Position;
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
        
        private void WhenCursorMoves(IPositionedModel pos) => Point(pos.Position - Target.Structure.Position);

        private void Point(Vector2 direction)
        {
            // Directions of length 0.1 or less are ignored and the last angle is kept. For
            // example, (0.05, 0.05) has length about 0.07 and is skipped, which avoids erratic
            // angles when the pointer sits on the structure.
            if (direction.magnitude <= .1f)
                return;
            // Atan2 takes y first. A direction of (0, 1) gives π/2, which UpdateAngle turns into
            // 90 degrees.
            _angle = Mathf.Atan2(direction.y, direction.x);
            UpdateAngle();
        }

        private void Complete() => Target.Finish();
        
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

            // The cursor lives in the World rather than under this view, so it is discarded
            // explicitly just before the view goes away.
            this.ListenTo<View>(View.Events.BeforeViewDiscarded, () => _mapCursor.Discard(), this);
        }

        private void SetupInteractions(PadCursorControl pcc)
        {
            pcc.Button(0).Hint("confirm", General.Gamepads.Hints.HintPriority.Action).Do(Complete);
            // Cancel goes to the operation directly, whereas confirm goes through Complete, the
            // same path the left mouse click uses.
            pcc.Button(1).Hint("cancel",  General.Gamepads.Hints.HintPriority.Cancel).Do(() => Target.Cancel());
        }
    }
}
