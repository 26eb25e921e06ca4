/*
 * Acts as the drag target of a PlannedConnection. Drag positions are converted from screen to
 * world and sent to the plan; an end drag then finishes it and a cancel drag cancels it. A right
 * press or Space cycles the connection kind. On mount it spawns a VPlannedInfo and keeps it stuck
 * to the end node, or to this view when there is none.
 */
using Meve.BuiltinServices;
using Meve.Utilities;
using Meve.Worlds.Attributes;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.UI.Extensions.Drags;
using Meve.Worlds.UI.Sources;
using Meve.Worlds.Views;
using Slipways.Main.Commands.Views;
using UnityEngine;

namespace Slipways.Main.Things.Connections.Views
{
    [NoPrefab]
    public class VPlannedConnection : View<PlannedConnection>, IUIAware, IGlobalKeyHandler
    {
        public PlannedConnection Plan => Target;
        
        private CameraService _cameraSrv;
        
        /// <summary>
        /// Null matches neither state, so the first UpdateView always sticks the info view.
        /// </summary>
        private Latch<bool?> _stuckToNode = new Latch<bool?>(null);
        
        private VPlannedInfo _infoView;
        
        protected override void OnInitialize()
        {
            _cameraSrv = Services.Get<CameraService>();
        }

        protected override void OnMount()
        {
            _infoView = ViewSystem.SpawnView<VPlannedInfo>(Target, false);
            
            Target.ListenTo(Meve.Worlds.Models.Model.Events.AfterChanged, UpdateView, this);
            UpdateView();
        }

        private void UpdateView()
        {
            transform.position = Plan.EndPoint;
            
            var endsAtNode = Plan.EndNode != null;
            // The info view is re-stuck only when the ends-at-node state changes, not on every
            // plan change.
            if(_stuckToNode.WasNot(endsAtNode)) 
            {
                if (endsAtNode)
                {
                    // The label is offset past the node's radius, or 0.75 from the free end.
                    _infoView.Stick(Target.EndNode.MainView.transform, Target.EndNode.NodeView.ObjectRadius + 0.6f);    
                }
                else
                {
                    _infoView.Stick(transform, 0.75f);
                }
            }
        }

        public UIResult Handle(UIEvent evt)
        {
            if (evt is UIEDrag drag)
            {
                var position = _cameraSrv.WorldPositionFromScreenAtZ(drag.Position);
                // End and cancel events update the endpoint first, so Finish or Cancel acts on the
                // final pointer position.
                Plan.DragEndTo(position);

                if (evt is UIEEndDrag)
                {
                    Plan.Finish();
                }
                else if (evt is UIECancelDrag)
                {
                    Plan.Cancel();
                }
                return UIResult.Handled;
            }

            if (evt is UIEMouseDown mdr && mdr.IsRight)
            {
                Plan.ChangeToNextKind();
                return UIResult.Handled;
            }
            if (evt is UIEKeyDown kd && kd.Key == KeyCode.Space)
            {
                Plan.ChangeToNextKind();
                return UIResult.Handled;
            }
            return UIResult.Ignored;
        }
    }
}
