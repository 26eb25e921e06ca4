using System.Collections.Generic;
using System.Linq;
using Meve.Worlds.Attributes;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.UI;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.Main.Commands;
using Slipways.Main.Commands.Explicit;
using Slipways.Main.GameActions;
using Slipways.Main.States;
using Slipways.Main.Things.Industries;

namespace Slipways.Main.Things.Nodes.Views
{
    /// <summary>
    /// Keeps the node popups on the map: at most one unpinned popup offering a node's colonisation
    /// options and scripted actions, and any number of pinned popups, each holding the one industry
    /// pinned on its node. Choosing an option issues it as an ExecuteAction command; the secondary
    /// click on a colonisation option pins it, or unpins it in a pinned popup. While an unpinned
    /// popup is open, a click on the empty map or escape closes it.
    /// </summary>
    [Transient, SpawnsView(typeof(VNodePopupMinder))]
    public class UIMNodePopups : Model, IStateSource
    {
        private readonly List<UIMNodePopup> _popups = new();

        /// <summary>
        /// The secondary action of a colonisation button: pin (or unpin) this industry on the node.
        /// </summary>
        private sealed class PinToggle
        {
            public readonly IndustryKind industry;

            public PinToggle(IndustryKind industry) => this.industry = industry;
        }

        protected override void OnInitialize()
        {
            // Whatever a command changed may change the options, so open popups rebuild after each
            // command and each undo (a popup on a node that got an industry closes itself then).
            World.EventSystem.ListenTo(EventSelector.ThingsOfType<CommandIssuer>(), CommandIssuer.Events.CommandCompleted, this, RefreshAll);
            World.EventSystem.ListenTo(EventSelector.ThingsOfType<CommandIssuer>(), CommandIssuer.Events.UndoPerformed, this, RefreshAll);
        }

        public GameStateOverrides DesiredGameState()
        {
            if (!AnyUnpinnedPopups) return null;
            // The lowest priority: any other state's handlers for these keys are tried first.
            return GameStateOverrides.Make(1)
                .HandleUIEvents("map_click", _ => CloseUnpinnedFromUI())
                .HandleUIEvents("escape", _ => CloseUnpinnedFromUI());
        }

        private UIResult CloseUnpinnedFromUI()
        {
            CloseUnpinnedPopups();
            return UIResult.Handled;
        }

        public IEnumerable<UIMNodePopup> OpenPopups() => _popups.Where(p => !p.WasDiscarded).ToList();

        public IEnumerable<UIMNodePopup> PinnedPopups() => OpenPopups().Where(p => p.IsPinned).ToList();

        public IEnumerable<UIMNodePopup> PopupsFor(INode node) => OpenPopups().Where(p => p.Node == node).ToList();

        public bool IsPopupOpen(INode node) => PopupsFor(node).Any();

        public bool AnyUnpinnedPopups => OpenPopups().Any(p => !p.IsPinned);

        /// <summary>
        /// Closes the node's popups if it has any (a pinned one included), otherwise opens its
        /// option popup, closing any other unpinned popup first.
        /// </summary>
        public void TogglePopup(INode node)
        {
            var existing = PopupsFor(node).ToList();
            if (existing.Count > 0)
            {
                foreach (var popup in existing) popup.Dismiss();
                return;
            }

            CloseUnpinnedPopups();
            Open(new UIMNodePopup.Settings
            {
                node = node,
                refreshFn = () => OptionBlocks(node),
            });
        }

        /// <summary>
        /// Replaces the node's popups with a pinned popup holding just the given industry.
        /// </summary>
        public void PinPopup(INode node, IndustryKind industry)
        {
            foreach (var popup in PopupsFor(node)) popup.Dismiss(true);

            Open(new UIMNodePopup.Settings
            {
                node = node,
                pinned = industry,
                adaptToZoom = true,
                refreshFn = () => PinnedBlocks(node, industry),
            });
        }

        public void CloseUnpinnedPopups()
        {
            foreach (var popup in OpenPopups().Where(p => !p.IsPinned)) popup.Dismiss();
        }

        public void CloseAllPopups()
        {
            foreach (var popup in OpenPopups()) popup.Dismiss();
        }

        private void Open(UIMNodePopup.Settings settings)
        {
            var popup = new UIMNodePopup(settings);
            popup.OnAction(action => Perform(popup, action));
            popup.ListenTo(Events.AfterDiscarded, () => Forget(popup), this);
            _popups.Add(popup);
            World.Add(popup);
            Changed();
        }

        private void Forget(UIMNodePopup popup)
        {
            if (_popups.Remove(popup) && !WasDiscarded) Changed();
        }

        private void Changed()
        {
            TriggerChange();
            Trigger<IStateSource>(GameState.Events.StateSourceChanged, this);
        }

        /// <summary>
        /// Called with the option a popup's button gave, or with null when the popup is dismissed.
        /// </summary>
        private void Perform(UIMNodePopup popup, object action)
        {
            switch (action)
            {
                case NodeAction nodeAction:
                    // The popup goes first, so the refresh after the command does not see it.
                    popup.Dismiss();
                    World.Only<CommandIssuer>().Issue(new ExecuteAction(nodeAction));
                    break;
                case PinToggle when popup.IsPinned:
                    popup.Dismiss();
                    break;
                case PinToggle toggle:
                    PinPopup(popup.Node, toggle.industry);
                    break;
            }
        }

        private void RefreshAll()
        {
            foreach (var popup in OpenPopups()) popup.Refresh();
        }

        private static IReadOnlyList<IUIBlock> OptionBlocks(INode node)
        {
            var blocks = new List<IUIBlock>
            {
                new BWindow(node.LDisplayName, "variant", BWindow.Small, "reference", "mainWindow"),
            };
            foreach (var industry in node.AvailableIndustries())
            {
                var colonize = new NodeAction(node, new ColonizeActionSpec(industry));
                blocks.Add(new BNodeActionButton(colonize, BNodeActionButton.ButtonType.Colonize, new PinToggle(industry)));
            }
            foreach (var scripted in node.ScriptedActions().OrderBy(a => a.Order))
            {
                blocks.Add(new BNodeActionButton(scripted, BNodeActionButton.ButtonType.Action));
            }
            blocks.Add(UnderShelf());
            return blocks;
        }

        private static IReadOnlyList<IUIBlock> PinnedBlocks(INode node, IndustryKind industry)
        {
            var colonize = new NodeAction(node, new ColonizeActionSpec(industry));
            return new IUIBlock[]
            {
                new BNodeActionButton(colonize, BNodeActionButton.ButtonType.MiniColonize, new PinToggle(industry)),
                UnderShelf(),
            };
        }

        /// <summary>
        /// The group the popup frames itself by (VNodeColonizationPopup.FramingTransform), so it
        /// lines up with the shelf.
        /// </summary>
        private static IUIBlock UnderShelf() => new BDumb("BlkUnderShelf", "reference", "underShelf");
    }
}
