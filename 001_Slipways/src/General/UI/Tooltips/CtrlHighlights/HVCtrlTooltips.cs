/*
 * Keeps one floating tooltip per planet near the camera view, listing the industries available on
 * that planet. OnMount does a first sync and then subscribes to camera movement, popup changes,
 * in-game menu creation and discard, and node discovery, each of which re-runs SyncViews. Actions
 * taken or reverted instead schedule a deferred RefreshViews, which syncs and also rebuilds the
 * contents of existing tooltips. SyncViews only spawns and discards views; it never updates a live
 * tooltip's contents. All state is held in one dictionary from node to view.
 */
using System.Collections.Generic;
using System.Linq;
using Meve.BuiltinServices;
using Meve.Extensions;
using Meve.Utilities;
using Meve.Worlds.Attributes;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.Views;
using Slipways.General.Canvases;
using Slipways.General.Timing;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.Main.Empires.Triggers;
using Slipways.Main.Things.GameCameras;
using Slipways.Main.Things.Industries;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Nodes.Views;
using Slipways.Main.Things.Planets;
using Slipways.Menus.InteractivePages;
using TMPro;
using UnityEngine;

namespace Slipways.General.UI.Tooltips.CtrlHighlights {
    /// <summary>
    /// Shows tooltips with available industries over planets in view.
    /// </summary>
    [NoPrefab]
    public class HVCtrlTooltips : HeadlessView {
        /// <summary>
        /// Keyed by node. A value can be null after RefreshViews discards an empty tooltip;
        /// SyncViews treats a null entry as missing and spawns a fresh view for it.
        /// </summary>
        private Dictionary<INode, HVTooltip> _tooltipViews = new Dictionary<INode, HVTooltip>();

        protected override void OnMount() {
            SyncViews();

            GameCamera gameCamera = World.Only<GameCamera>();
            gameCamera.ListenTo(GameCamera.Events.ZoomChanged, SyncViews, this);
            gameCamera.ListenTo(GameCamera.Events.PositionChanged, SyncViews, this);

            World.EventSystem.ListenTo(
                EventSelector.ThingsOfType<UIMNodePopups>(),
                Model.Events.AfterChanged,
                this,
                SyncViews
            );
            World.EventSystem.ListenTo(
                EventSelector.ThingsOfType<PageIngameMenu>(),
                Model.Events.AfterFullyInitialized,
                this,
                SyncViews
            );
            World.EventSystem.ListenTo(
                EventSelector.ThingsOfType<PageIngameMenu>(),
                Model.Events.AfterDiscarded,
                this,
                SyncViews
            );

            // Discovery only changes which views exist, so it syncs right away, while actions and
            // reverts can change a planet's industries and go through the deferred refresh.
            World.Only<Triggering>().RespondTo(Main.Empires.Triggers.Trigger.AfterNodeDiscovered, _ => SyncViews(), this, 999);
            World.Only<Triggering>().RespondTo(Main.Empires.Triggers.Trigger.ActionTaken, _ => ScheduleRefresh(), this, 999);
            World.Only<Triggering>().RespondTo(Main.Empires.Triggers.Trigger.ActionReverted, _ => ScheduleRefresh(), this, 999);
        }

        /// <summary>
        /// Only discards the views; the dictionary itself is left as is. Returning null means there
        /// is nothing to wait on.
        /// </summary>
        protected override Meve.Async.Pollable OnDiscard() {
            foreach (HVTooltip tooltipView in _tooltipViews.Values) {
                tooltipView?.Discard();
            }
            return null;
        }

        /// <summary>
        /// True only when a view exists and holds a non-null, non-empty tooltip.
        /// </summary>
        public bool HasTooltip(INode node) {
            return GetTooltip(node)?.CurrentSettings.Tooltip is { IsEmpty: false };
        }

        public HVTooltip GetTooltip(INode node) {
            return _tooltipViews.GetOr(node);
        }

        private void SyncViews() {
            // Starts by marking every tracked node for removal; nodes that stay eligible are
            // struck off this set below.
            HashSet<INode> remove = new HashSet<INode>(_tooltipViews.Keys);
            UIMNodePopups popups = World.Only<UIMNodePopups>();
            bool displayMenu = World.Any<PageIngameMenu>() != null;

            foreach (INode node in GetEligiblePlanets()) {
                // The short-circuit order matters: when the menu or the node's popup is open,
                // Remove is never reached, so the node stays in the removal set and its view is
                // discarded. Otherwise the node is kept and a view is spawned unless it was
                // already tracked with a live view.
                if (!displayMenu && !popups.IsPopupOpen(node) && (!(remove.Remove(node) && _tooltipViews[node] != null))) {
                    ITooltipped source = (ITooltipped) node.NodeView;
                    Tooltip tooltip = GenerateTooltip(node);
                    _tooltipViews[node] = HVTooltip.Spawn(ViewSystem, new HVTooltip.Settings {
                        Prefab = "UI/HVScalingTooltip",
                        Source = source,
                        Tooltip = tooltip,
                        IgnoreSuppression = true,
                        Layer = CanvasLayer.Dialogs
                    });
                }
            }

            // Whatever is left is out of view, covered by a popup, or hidden because the menu is
            // open.
            foreach (INode node in remove) {
                _tooltipViews[node]?.Discard();
                _tooltipViews.Remove(node);
            }
        }

        private void ScheduleRefresh() {
            Services.Get<EofService>().Schedule(RefreshViews, 1, this);
        }

        private void RefreshViews() {
            SyncViews();

            // refresh tooltips
            foreach (KeyValuePair<INode, HVTooltip> kv in _tooltipViews.ToArray()) {
                INode node = kv.Key;
                HVTooltip tooltipView = kv.Value;
                if (tooltipView == null)
                    continue;

                ITooltipped source = (ITooltipped) node.NodeView;
                Tooltip tooltip = GenerateTooltip(node);
                if (tooltip.IsEmpty) {
                    tooltipView.Discard();
                    // The key stays with a null view; the next SyncViews will respawn it.
                    _tooltipViews[node] = null;
                } else {
                    _tooltipViews[node].Setup(
                        new HVTooltip.Settings {
                            Prefab = "UI/HVScalingTooltip",
                            Source = source,
                            Tooltip = tooltip,
                            IgnoreSuppression = true,
                            Layer = CanvasLayer.Dialogs
                        },
                        tooltip,
                        true
                    );
                }
            }
        }

        private IEnumerable<INode> GetEligiblePlanets() {
            Camera cam = Services.Get<CameraService>().Camera;
            foreach (Planet planet in World.All<Planet>()) {
                // Only planets with a negative Level get a tooltip.
                if (planet.Level >= 0)
                    continue;
                Vector2 viewportPoint = cam.WorldToViewportPoint(planet.Position);
                // The margin lets tooltips appear just before a planet scrolls in: viewport x from
                // -0.2 up to 1.2, y from -0.2 but below 1, so a planet at (1.1, 0.5) qualifies
                // while one at (0.5, 1.05) does not.
                if (viewportPoint.x >= -0.2f && viewportPoint.x < 1.2f && viewportPoint.y >= -0.2f && viewportPoint.y < 1f) {
                    yield return planet;
                }
            }
        }

        /// <summary>
        /// Planets with no available industries get Tooltip.Empty. The offset puts the tooltip
        /// above the node: an object radius of 10 gives an upward offset of 11.
        /// </summary>
        private Tooltip GenerateTooltip(INode node) {
            IndustryKind[] industries = node.AvailableIndustries().ToArray();
            if (industries.Length == 0)
                return Tooltip.Empty;

            INodeView nodeView = node.NodeView;

            Tooltip tooltip = Tooltip.With(
                GenerateTooltipBlocks(node, industries),
                delay: -1,
                dir: Tooltip.Direction.Up,
                offset: Vector2.up * (((IViewWithRadius) nodeView).ObjectRadius * 1.1f)
            );
            tooltip.padding = new Vector4(9, 8, 4, 8);
            // Overrides the -1 passed to Tooltip.With, so the tooltip shows with no delay.
            tooltip.delay = 0;

            return tooltip;
        }

        private IEnumerable<IUIBlock> GenerateTooltipBlocks(INode node, IndustryKind[] industries) {
            yield return new BGenericContainer(
                "padding", Vector4.zero,
                "spacing", 2f,
                "alignment", TextAnchor.MiddleCenter
            );
            // Up to three industries stack in one column. With more, they pair into rows. For five
            // industries, i=0 opens a row and i=1 closes it, and i=2 and i=3 do the same. i=4 is
            // both left and last, so it opens and closes its own row with margins 5/5.
            if (industries.Length <= 3) {
                // single column, 1-3 rows
                foreach (IndustryKind kind in industries) {
                    yield return IndustryBlock(node, kind, 5, 5);
                }
            } else {
                // two columns, 2+ rows
                for (int i = 0; i < industries.Length; i++) {
                    bool left = (i & 1) == 0;
                    bool right = (i & 1) == 1 || i == industries.Length - 1;

                    if (left) {
                        yield return new BHorizontal(
                            "padding", Vector4.zero,
                            "spacing", 0f,
                            "alignment", TextAnchor.MiddleCenter
                        );
                    }
                    // Inner edges of a pair get 9 instead of 5, spacing the two columns apart.
                    yield return IndustryBlock(node, industries[i], left ? 5 : 9, right ? 5 : 9);
                    if (right) {
                        yield return Block.End();
                    }
                }
            }
            // Closes the outer container opened by the first block.
            yield return Block.End();
        }

        /// <summary>
        /// The right margin goes into the second component of the vector and the left margin into
        /// the fourth.
        /// </summary>
        private static IUIBlock IndustryBlock(INode node, IndustryKind kind, float leftMargin, float rightMargin) {
            return new BText(
                kind.DisplayTextForNode(node).WithSize(1.15f),
                null,
                null,
                new Vector4(1, rightMargin, 1, leftMargin),
                null,
                null,
                null,
                TextAlignmentOptions.Center,
                null
            );
        }
    }
}
