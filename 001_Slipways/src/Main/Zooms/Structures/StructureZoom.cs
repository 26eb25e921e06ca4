/*
 * Holds the zoomed-in state for one structure. It spawns the zoom view and a detail-info view and
 * turns a chosen project kind into a build command. While the zoom is open it asks for saving
 * blocked, map and HUD input disabled, and tooltips limited to the detail view.
 */
using Slipways.Main.Commands;
using Slipways.Main.Commands.Explicit;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Nodes.Projects;
using Slipways.Main.Things.Structures;
using Meve.Worlds.Attributes;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Slipways.General.Animations;
using Slipways.General.Audio;
using Slipways.General.Audio.Highlights;
using Slipways.Main.Empires.HUDs;
using Slipways.Main.States;
using Slipways.Main.States.Interactions;
using Slipways.Main.Things.Nodes.Lenses;

namespace Slipways.Main.Zooms.Structures
{
    [Transient]
    [SpawnsView(typeof(VStructureZoom))]
    [SpawnsView(typeof(VStructureDetailInfo), isMainView: false)]
    public class StructureZoom : Model, INodeZoom, IStateSource
    {
        public Structure Structure { get; }
        INode INodeZoom.Node => Structure;

        public StructureZoom(Structure structure)
        {
            Structure = structure;
        }

        /// <summary>
        /// Only ProjectKind actions have an effect. The build is issued through the CommandIssuer
        /// before the animation and change notification fire.
        /// </summary>
        public void RespondToActions(object action)
        {
            if (action is ProjectKind projectKind)
            {
                var project = new BuildProject(World, projectKind, Structure);
                World.Only<CommandIssuer>().Issue(project);
                AnimationEvents.TriggerAnimation(Structure, "ProjectBuilt");
                TriggerChange();
            }
        }

        public void Quit()
        {
            Discard();
        }

        /// <summary>
        /// Expects the VStructureDetailInfo view to be spawned already, because tooltips are
        /// limited to its game object.
        /// </summary>
        public GameStateOverrides DesiredGameState()
        {
            return GameStateOverrides.Make(GameStatePriority.ZoomedWithToplevelView)
                .BlockSaving()
                .Disable(InteractionLayer.MapObjects)
                .Disable(InteractionLayer.HUD)
                .Tuck(HUDPart.Tabs, HUDPart.Messages)
                .LimitTooltips(View<VStructureDetailInfo>()!.gameObject);
        }
    }
}
