/*
 * Lets the gamepad steer a drag in progress through a positioned model that carries its own
 * PadCursorControl. Each realtime tick it converts its world position to screen space and feeds it
 * to Dragging. It discards itself once Dragging's current drag is another one, and on discard it
 * passes its final position to the main map cursor if one exists.
 */
namespace Slipways.General.Gamepads.Emulation
{
    using System;
    using Meve.BuiltinServices;
    using Meve.Worlds.Attributes;
    using Meve.Worlds.Events;
    using Meve.Worlds.Models;
    using Meve.Worlds.Persistence.Attributes;
    using Meve.Worlds.UI.Extensions.Drags;
    using Meve.Worlds.UI.Events;
    using Slipways.General.Gamepads.Hints;
    using Slipways.General.InputMethods;
    using Slipways.General.Timing;
    using Slipways.General.UI;
    using Slipways.Main.Things.GameCameras;
    using Slipways.Main.Things.Nodes;
    using UnityEngine;

    /// <summary>Enough to be able to convert a dragger into a pad logic responsibility</summary>
    [Transient]
    public class PadDragHandler : Model, IPositionedModel, IRealtimeDependent
    {
        public Vector2 Position { get; private set; }

        private CameraService _camSrv;
        private Dragging _dragging;
        private DragInProgress _ourDrag;
        private Settings _settings;

        public PadDragHandler(DragInProgress ourDrag, Settings settings = null)
        {
            // A null settings object becomes defaults: no cancel buttons, no position limit and no
            // help label.
            _settings = settings ?? new Settings();
            _ourDrag = ourDrag;
        }

        protected override void OnFullyInitialized()
        {
            _camSrv = Services.Get<CameraService>();
            _dragging = World.Only<Dragging>();

            SetupGamepad();

            // Runs after _dragging is assigned, because MoveTo compares against it. The cursor
            // starts where the drag currently is, projected to z = 0.
            MoveTo(
                _camSrv.WorldPositionFromScreenAtZ(
                _ourDrag.CurrentPosition, 0.0f));
        }

        protected override void OnDiscard()
        {
            World.Any<MainMapCursor>()?.MoveTo(Position);
        }

        private void SetupGamepad()
        {
            PadCursorControl.Setup(this, pcc =>
            {
                pcc.StackMember(true);

                pcc.UseStick(0);
                // Stick 4 moves at 0.16 of the base speed.
                pcc.UseStick(4, 0.16f, "fine_tune");

                // Handles both a null and an empty cancelButtons array by binding no cancel
                // button.
                if((_settings.cancelButtons?.Length ?? 0) > 0)
                {
                    pcc.Button(_settings.cancelButtons)
                        .Hint("cancel", HintPriority.Cancel)
                        .Do(CancelDrag);
                }

                var confirm = pcc.ButtonUpDown(4)
                    .Handle(World.Only<CommonControls>().HandleGamepad);

                if(_settings.helpOverlayLabel != null)
                {
                    confirm.Hint(_settings.helpOverlayLabel, HintPriority.Help);
                }
                else
                {
                    confirm.EraseParentHint();
                }

                // Runs after the default bindings, letting callers add their own.
                _settings.additionalPadLogic?.Invoke(pcc);
            });
        }

        public void RealtimePassed(float dt)
        {
            // Ending or cancelling the drag elsewhere retires this handler on the next tick.
            if(_dragging.Current != _ourDrag)
            {
                Discard();
                return;
            }

            // Recomputed every tick, so the drag follows the cursor even as the camera pans.
            var screenPosition = _camSrv.Camera.WorldToScreenPoint(Position);
            _dragging.DragTo(screenPosition);
        }

        public void MoveTo(Vector2 newPosition)
        {
            if(_dragging.Current != _ourDrag)
            {
                return;
            }

            // When limitPosition is null, the position stays unchanged.
            newPosition = _settings.limitPosition?.Invoke(newPosition) ?? newPosition;

            Position = newPosition;
            Trigger(Positioned.Events.Moved, (IPositionedModel)this);
            TriggerChange();
        }

        public void CancelDrag()
        {
            if(_dragging.Current != _ourDrag)
            {
                return;
            }

            // Cancels through Dragging. The drag then ends, and the next RealtimePassed discards
            // this handler.
            World.Only<Dragging>().CancelDrag(_ourDrag.Handler);
        }

        public class Settings
        {
            public int[] cancelButtons = Array.Empty<int>();
            public Action<PadCursorControl> additionalPadLogic;
            public Func<Vector2, Vector2> limitPosition;
            public string helpOverlayLabel;
        }
    }
}
