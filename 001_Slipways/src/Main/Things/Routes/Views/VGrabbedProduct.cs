/*
 * Drives the product the player drags along a route: it places the GrabbedProduct model below the
 * cursor, picks the nearest drop target while dragging, and hands the outcome to the model on
 * drop, cancel or right-click. Drag events set _lerpToPosition and the current drop target. Update
 * then steps the model toward that target's gate, or toward the drag point when there is none, and
 * the AfterChanged listener copies the model position onto the transform. A resource label view is
 * spawned on mount and held at the opposite of DragOffset from the product, which puts it back at
 * the cursor.
 */
using System.Linq;
using Meve.BuiltinServices;
using Meve.Extensions;
using Meve.Worlds.Attributes;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Extensions.Drags;
using Meve.Worlds.UI.Events;
using Meve.Worlds.Views;
using Slipways.General.Canvases;
using Slipways.General.Maths;
using Slipways.Main.Things.Nodes.Views;
using Slipways.Main.Things.Nodes;
using UnityEngine;
using DG.Tweening;
using Slipways.General.Animations;
using TMPro;
using Meve.Utilities;
using Meve.Async;
using Slipways.General.Cursors;
using Slipways.General.Gamepads;
using Slipways.General.Gamepads.Inputs;
using Meve.Worlds;
using Slipways.General.Gamepads.Emulation;
using Slipways.Main.Things.Routes;

namespace Slipways.Main.Things.Routes.Views;

[UsesPrefab("UI/VGrabbedProduct")]
public class VGrabbedProduct : View<GrabbedProduct>, IUIAware {
    /// <summary>
    /// Canvas-space offset between the cursor and the dragged product, converted to screen space
    /// through CanvasService before it is added to pointer positions.
    /// </summary>
    public static readonly Vector2 DragOffset = new(0, -35f);

    private CameraService _cameraSrv;
    private CanvasService _canvasSrv;
    private Vector2 _lerpToPosition;

    protected override void OnMount() {
        _cameraSrv = Services.Get<CameraService>();
        _canvasSrv = Services.Get<CanvasService>();
        
        VGrabbedResourceLabel resourceLabel =
            ViewSystem.SpawnView<VGrabbedResourceLabel>(Target);
        Services.Get<CanvasService>().StickTogether(resourceLabel.GetComponent<RectTransform>(), transform, offsetCanvasSpace: -DragOffset);

        Vector2 screenOffset = _canvasSrv.CanvasDirToScreenSpace(DragOffset);
        Target
            .MoveTo(_cameraSrv.WorldPositionFromScreenAtZ((Vector2)Input.mousePosition + screenOffset,
                0));
        // Seeding the lerp target with the current position keeps Update from moving the product
        // before the first drag event arrives.
        _lerpToPosition = Target.Position;
        Target.ListenTo(Model.Events.AfterChanged, UpdateView, this);

        UpdateView();
    }

    private void UpdateView() {
        transform.position = Target.Position;
    }

    private void UpdateDropTargets(Vector2 basePosition, Vector2 resourcePosition) {
        GrabbedProductTarget closest =
            Target.Elements<GrabbedProductTarget>().MinByOrDefault(tgt =>
                Mathf.Min(
                    (tgt.Node.Position - basePosition).sqrMagnitude,
                    (tgt.Node.Position - resourcePosition).sqrMagnitude), out float sqDist);
        // A target is chosen when either point lies within the slipway radius plus 0.75. For
        // example, radius 2 and a closer point 2.5 away give 2.5 < 2.75, so that target becomes
        // current; otherwise the drop target is cleared.
        if (Mathf.Sqrt(sqDist) < (closest.Node.NodeView.SlipwayRadius + 0.75f)) {
            Target.UpdateDropTarget(closest);
        } else {
            Target.UpdateDropTarget(null);
        }
    }


    private void Update() {
        if (Target.CurrentDropTarget != null) {
            // While over a target, the product is pulled to that target's gate instead of
            // following the pointer. GatePosition is a Vector3, and only its x and y are kept.
            VGrabbedProductTarget view = (VGrabbedProductTarget)Target.CurrentDropTarget.MainView;
            _lerpToPosition = view.GatePosition;
        }

        Vector2 newPosition = Lerps.DtLerpAndSnap(Target.Position, _lerpToPosition, .66f, 0.0001f);
        Target.MoveTo(newPosition);
    }

    public UIResult Handle(UIEvent evt) {
        if (evt is UIEDrag uieDrag) {
            Vector2 screenOffset = _canvasSrv.CanvasDirToScreenSpace(DragOffset);

            // we need to determine the proximity both with respect to the product in hand and the tag that follows it
            Vector2 basePosition = _cameraSrv.WorldPositionFromScreenAtZ(
                uieDrag.Position,
                0);
            Vector2 resourcePosition = _cameraSrv.WorldPositionFromScreenAtZ(
                uieDrag.Position + screenOffset,
                0);

            // With a target active, _lerpToPosition is left alone because Update overrides it with
            // the gate, so the pointer is followed again only after the target is cleared.
            if (Target.CurrentDropTarget == null) {
                _lerpToPosition = resourcePosition;
            }
            
            UpdateDropTargets(basePosition, resourcePosition);

            // Drop and Cancel run after the drop target is updated, so they act on the target
            // chosen from the final pointer position.
            if (evt is UIEEndDrag) {
                Target.Drop();
            } else if (evt is UIECancelDrag) {
                Target.Cancel();
            }

            return UIResult.Handled;
        }

        if (evt is UIEMouseDown { IsRight: true }) {
            // Right-click ends the drag in the Dragging service before discarding the model.
            World.Only<Dragging>().CancelDrag(this);
            Target.Discard();
            return UIResult.Handled;
        }

        return UIResult.Ignored;
    }
}
