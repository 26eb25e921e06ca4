/*
 * Turns pointer and gamepad input on node views into node actions, and runs before those views
 * handle the input. A plain left press on a node that accepts connections and has an industry
 * starts a drag whose target is a new PlannedConnection. On a node without an industry that
 * supports actions and has no situation, the press toggles that node's popup instead. A release on
 * a node with a situation issues StartSituation. HandleGamepadButton gives the pad the same
 * actions, plus a pad drag with node snapping. The static hint builders return callbacks that read
 * the node's state each time they run. Each path that would start a connection first checks
 * World.Any<IPlannedOperation>(), and it starts nothing while a planned operation exists.
 */
using System;
using System.Linq;
using Meve.BuiltinServices;
using Meve.Worlds.Elements;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.UI.Extensions;
using Meve.Worlds.UI.Extensions.Drags;
using Meve.Worlds.UI.Sources;
using Slipways.General;
using Slipways.General.Gamepads;
using Slipways.General.Gamepads.Emulation;
using Slipways.General.Gamepads.Hints;
using Slipways.General.Gamepads.Inputs;
using Slipways.Main.Commands;
using Slipways.Main.Commands.Explicit;
using Slipways.Main.Empires.Indexing;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Nodes.Views;
using Slipways.Main.Things.Situations;
using UnityEngine;

namespace Slipways.Main.Things.Connections
{
    [Transient]
    public class UINodeClicking : Element<UISystem>, IUIExtension
    {
        public UIResult BeforeHandlingBy(IUIAware handler, UIEvent evt)
        {
            // Node is null for any handler that is not an INodeView, and those events are ignored
            // below.
            var node = (handler as INodeView)?.Node;
            
            // This is the MinimizeDrags setting. It gates both the drag start and whether a right
            // release may start a situation.
            var requiresModifier
                = General.UserConfiguration.SettingKinds.MinimizeDrags.Grab(World);

            // The cast to object makes this a reference comparison, so any overloaded == on the
            // node's type is bypassed.
            if (node == (object) null) return UIResult.Ignored;

            if (evt is UIEMouseDown md && md.IsLeft && md.WithoutModifiers)
            {
                var connectivity = node.GetConnectivity();
                if (connectivity.status != ConnectivityStatus.IgnoresConnections && node.Industry != null)
                {
                    // A node with a situation always drags without a modifier or gesture. This
                    // only affects the drag below, because this branch always returns.
                    if (node.Situation != null) requiresModifier = false;
                    
                    if (World.Any<IPlannedOperation>() != null)
                    {
                        return UIResult.Handled;
                    }

                    // The factory repeats the planned-operation check, so it yields null rather
                    // than a second plan if one exists when it is called. Otherwise the new plan's
                    // main view becomes the drag target.
                    World.Only<Dragging>().InitiateDrag(
                        mdEvent: md,
                        onlyAfterModifier: requiresModifier,
                        onlyAfterDistance: null, requireGesture: requiresModifier,
                        factory:() =>
                        {
                            if (World.Any<IPlannedOperation>() != null)
                            {
                                return null;
                            }
                            return World.Add(new PlannedConnection(node)).MainView as IUIAware;
                        });
                }
                else if (node.Industry == null && node.SupportsActions && node.Situation == null)
                {
                    World.Only<UIMNodePopups>().TogglePopup(node);
                }
                return UIResult.Handled;
            }

            if (requiresModifier)
            {
                // With the setting on, a plain right press on a node is swallowed. The matching
                // right release then starts a situation below.
                if (evt is UIEMouseDown mr && mr.IsRight && mr.WithoutModifiers)
                {
                    return UIResult.Handled;
                }
            }

            // A left release always qualifies. A right release qualifies only when the setting is
            // on, because the reassignment at the earlier step happens only inside the mouse-down
            // branch.
            if (evt is UIEMouseUp up && (up.IsLeft || (requiresModifier && up.IsRight)) && up.WithoutModifiers && node.Situation != null)
            {
                node.World.Only<CommandIssuer>().Issue(new StartSituation(node.World, node));
                return UIResult.Handled;
            }

            return UIResult.Ignored;
        }
        
        /// <summary>
        /// The remaining hooks pass every event and delivery through unchanged.
        /// </summary>
        public UIResult BeforeDelivery(UIEvent evt)
        {
            return UIResult.Ignored;
        }
        
        public UIResult AfterHandlingBy(IUIAware handler, UIEvent evt)
        {
            return UIResult.Ignored;
        }


        public UIEventDelivery AfterDelivery(UIEventDelivery delivery)
        {
            return delivery;
        }
        
        
        /// <summary>
        /// Accept opens a popup or starts a situation, Secondary starts a connection drag, and
        /// Cancel unpins a pinned popup. Accept on any other node, and any other button, returns
        /// Ignored.
        /// </summary>
        public UIResult HandleGamepadButton(INode node, UIEPadButtonDown evt)
        {
            PlannedConnection planned;
            if (evt.Button == PadBtn.Accept)
            {
                if (node.Industry == null && node.SupportsActions && node.Situation == null)
                {
                    var existing = World.Only<UIMNodePopups>().PopupsFor(node).FirstOrDefault();
                    // A pinned popup is reactivated for the pad instead of being toggled.
                    if (existing != null && existing.IsPinned)
                    {
                        existing.ReactivateForGamepad();
                        return UIResult.Handled;
                    }
                    World.Only<UIMNodePopups>().TogglePopup(node);
                    return UIResult.Handled;
                }

                if (node.Situation != null)
                {
                    node.World.Only<CommandIssuer>().Issue(new StartSituation(node.World, node));
                    return UIResult.Handled;
                }
            }

            if (evt.Button == PadBtn.Secondary)
            {
                // Secondary is consumed even when no drag can start, so it is not passed on to
                // anything else.
                if (node.GetConnectivity().status == ConnectivityStatus.IgnoresConnections || node.Industry == null)
                {
                    return UIResult.Handled;
                }

                // The pad drag starts from the node's screen position.
                Vector2 screenPosition = Services.Get<CameraService>().Camera.WorldToScreenPoint(node.Position);
                
                planned = null;
                if (World.Any<IPlannedOperation>() != null)
                {
                    return UIResult.Handled;
                }

                // The plan exists before the drag. If InitiatePadDrag returns null, the plan is
                // discarded below so no plan is left behind.
                planned = World.Add<PlannedConnection>(new PlannedConnection(node));
                var drag = World.Only<Dragging>().InitiatePadDrag(planned.MainView as IUIAware, evt, screenPosition, true);
                if (drag != null)
                {
                    // Cancel, Accept or Tertiary end the drag. The extra logic snaps the cursor to
                    // nodes within 2.4 node radii, and binds RightShoulder to cycle the connection
                    // kind while more kinds exist.
                    World.Add<PadDragHandler>(new PadDragHandler(drag, new PadDragHandler.Settings
                    {
                        cancelButtons = new[]
                        {
                            PadBtn.Cancel, PadBtn.Accept, PadBtn.Tertiary
                        },
                        additionalPadLogic = pcc =>
                        {
                            pcc.SnapToObjectsWith(Snapping(2.4f, node));
                            if (planned.HasMoreKindsAvailable)
                            {
                                pcc.Button(PadBtn.RightShoulder).Hint("change_connection_type", HintPriority.Contextual1)
                                    .Do(planned.ChangeToNextKind);
                            }
                        }
                    }));
                }
                else
                {
                    planned.Discard();
                }
                return UIResult.Handled;
            }

            // Only a pinned popup is unpinned. RefreshNeeded then lets the pad stack rebuild its
            // hints.
            if (evt.Button == PadBtn.Cancel)
            {
                var popups = World.Only<UIMNodePopups>();
                var existing = popups.PopupsFor(node).FirstOrDefault();
                if (existing != null && existing.IsPinned)
                {
                    popups.TogglePopup(node);
                    Trigger(PadStack.Events.RefreshNeeded, this);
                    return UIResult.Handled;
                }
            }

            return UIResult.Ignored;
        }

        /// <summary>
        /// The checks run in priority order: situation, then a visible industry, then an empty node
        /// that supports actions. A node with a hidden industry, or with no options, gets no hint.
        /// </summary>
        public static Action<PadInput> AcceptButtonSmartHint(INode node)
        {
            return padInput =>
            {
                if (node.Situation != null)
                {
                    padInput.Hint("resolve_event", HintPriority.Action);
                    return;
                }
                if (node.Industry != null && !node.Industry.Kind.IsHidden)
                {
                    padInput.Hint("show_details", HintPriority.Action);
                    return;
                }

                if (node.Industry == null && node.SupportsActions)
                {
                    padInput.Hint("interact", HintPriority.Action);
                    return;
                }
            };
        }
        
        /// <summary>
        /// Shows an unpin hint only while the node's popup is pinned. Otherwise it erases the
        /// inherited back hint.
        /// </summary>
        public static Action<PadInput> BackButtonSmartHint(INode node)
        {
            return padInput =>
            {
                var popup = node.World.Only<UIMNodePopups>().PopupsFor(node).FirstOrDefault();
                
                if (popup != null && popup.IsPinned)
                {
                    padInput.Hint("unpin_option", HintPriority.Cancel);
                }
                
                else padInput.EraseParentHint();
            };
        }
        
        /// <summary>
        /// The hint appears only for AcceptsConnections.
        /// </summary>
        public static Action<PadInput> SecondaryButtonSmartHint(INode node)
        {
            return padInput =>
            {
                var connectivity = node.GetConnectivity().status;
                if (connectivity == ConnectivityStatus.AcceptsConnections)
                {
                    padInput.Hint("build_connection", HintPriority.Contextual1);
                }
            };
        }

        /// <summary>
        /// The returned function maps a cursor position to the node to snap to, or to null. It
        /// takes the nearest indexed node and rejects it if it is the start node or ignores
        /// connections to the start node. It also rejects it if the cursor lies beyond ObjectRadius
        /// × leeway. For example, radius 0.5 with leeway 2.4 snaps within 1.2 units.
        /// </summary>
        private PadCursorControl.SelectionFn Snapping(float leeway, INode startingNode)
        {
            NodeIndexer nodeIndex = World.Only<NodeIndexer>();
            return pos =>
            {
                INode closest = nodeIndex.Closest(pos, leeway);
                if (closest == null || closest == startingNode)
                {
                    return null;
                }
                else if (closest.GetConnectivity(startingNode).status == ConnectivityStatus.IgnoresConnections)
                {
                    return null;
                }
                float snappingRange = closest.NodeView.ObjectRadius * leeway;
                if ((pos - closest.Position).magnitude > snappingRange)
                {
                    return null;
                }
                return closest;
            };
        }
    }
}
