/*
 * Builds the blocks for a node's project panel. While the node has fewer projects than the
 * per-planet limit, a grid of buildable projects comes first. A single built project adds its
 * title and description, and two or more each add a small stub window. The blocks are produced
 * lazily by iterators chained with Concat.
 */
using System.Collections.Generic;
using System.Linq;
using Slipways.General;
using Slipways.General.Localizations;
using Slipways.General.UI;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;

namespace Slipways.Main.Things.Nodes.Projects.Views {
    public static class ProjectPanelProvider {
        public static IEnumerable<IUIBlock> ProjectsPanel(INode node) {
            IEnumerable<IUIBlock> blocks = Enumerable.Empty<IUIBlock>();
			var builtProjects = node.Projects.ToList();
			// The limit comes from the "project.per_planet" constant, defaulting to 1; with that
			// default, a node with no project shows only the grid and one with a project shows
			// only its panel.
			var maxProjects = G.Constants.IntOrDefault("project.per_planet", 1);
            
			if(builtProjects.Count < maxProjects) {
                blocks = blocks.Concat(AvailableProjectsPanel(node));
			}
			
			// Exactly one built project gets a full window with its description; two or more each
			// get only a compact stub.
			if(builtProjects.Count == 1) {
                blocks = blocks.Concat(BuiltProjectPanel(node, builtProjects[0]));
			} else if(builtProjects.Count >= 2) {
                foreach(var project in builtProjects) {
                    blocks = blocks.Concat(StubProjectPanel(project));
                }
			}
			return blocks;
        }

        public static IEnumerable<IUIBlock> BuiltProjectPanel(INode node, BuiltProject project) {
            yield return Block.Window(Localization.LS(("menus.panel.projects.built"), "Project: {1}", project.Kind.LName));
            string description = project.Kind.LDescriptionAt(node);
            yield return Block.Text(description, style: TextStyle.Light);
        }
        
        public static IEnumerable<IUIBlock> StubProjectPanel(BuiltProject project) {
            yield return Block.Window(Localization.LS(("menus.panel.projects.built"), "Project: {1}", project.Kind.LName), BWindow.SmallStub);
        }
        
        public static IEnumerable<IUIBlock> AvailableProjectsPanel(INode node) {
            ProjectKind[] available = AvailableProjects(node).ToArray();
            // With nothing available the section is left out entirely, heading included.
            if(available.Length == 0) { yield break; }
            yield return Block.Window(Localization.LS("menus.panel.projects.unbuilt", "Projects"));
            // One BBuildProjectButton per project is yielded between this grid block and
            // Block.End.
            yield return BButtonGrid.Make()
                .Alignment(UnityEngine.TextAnchor.UpperLeft)
                .ButtonSize(87)
                .Spacing(4);
            foreach(var project in available) {
                yield return new BBuildProjectButton(node, project);
            }
            yield return Block.End();
            yield return Block.Space(0);
        }
        
        private static IEnumerable<ProjectKind> AvailableProjects(INode node) {
            if(!node.SupportsProjects) { return Enumerable.Empty<ProjectKind>(); }
            // The first 8 characters, the "project." prefix, are stripped from each global unlock
            // ID before lookup, e.g. "project.mine" looks up "mine". The results keep kinds
            // offered on this node and not already built, sorted by localized name.
            return G.Unlocks.GlobalUnlocks("project").Select(id => 
                    ProjectKind.All[id.Substring(8)])
                .Where(project => project.IsAvailableOn(node))
                .Where(project => !node.HasProject(project))
                .OrderBy(project => project.LName);
        }
    }
}
