/*
 * Adds one square button for building a project kind on a node to a block list. It shows the
 * project's icon, or its name when there is none, with the resource part of the current cost as
 * annotation. The button is enabled by the project's build permission and shows the
 * unbuilt-project tooltip on hover.
 */
using Meve.Utilities;
using Meve.Worlds.Services;
using Slipways.General;
using Slipways.General.Cursors;
using Slipways.General.Permissions;
using Slipways.General.UI;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.Tooltips;
using Slipways.Main.Costs;
using UnityEngine;

namespace Slipways.Main.Things.Nodes.Projects.Views {
    public class BBuildProjectButton : IUIBlock {
        
        private INode _node;
        private ProjectKind _project;

        public BBuildProjectButton(INode node, ProjectKind project) {
            _node = node;
            _project = project;
        }

        public void AddTo(HVBlockList list) {
            var button = list.ViewSystem.SpawnHeadless<BlkHVSquareButton>();
            var name = _project.LName.WithSize(.85f);
            // Only ResourceCost entries are shown here, space separated, while the tooltip lists
            // the full cost.
            var costs = _project.CurrentCost(_node)
                .LimitTo<ResourceCost>()
                .Description(CostDescriptionFlags.None, " ").WithSize(.85f);

            var permission = _project.CanBeBuiltNowOn(_node);
            if(!string.IsNullOrEmpty(_project.Icon)) {
                var image = G.IconResolver.Resolve(_project.Icon);
                button.SetImage("MainImage", image, Vector2.one * 70);
            } else {
                button.SetText("AltText", name);
            }
            button.SetSize(80, 80);
            button.SetText("RightAnnotation", costs);
            // The permission from CanBeBuiltNowOn, covering requirements, level and affordability,
            // decides whether the button is enabled.
            button.SetEnabled(permission);
            button.SetAction(list, _project);
            button.SetCursor(MouseCursor.PointyHand);
            // Passing a lambda lets the tooltip content be built when it is needed rather than
            // during AddTo.
            button.SetTooltip(() => Tooltip.With(
                ProjectTooltips.UnbuiltProject(_project, _node), 270));
            list.Add(this, button);
        }
    }
}
