using System.Collections.Generic;
using System.Linq;
using Meve.Extensions;
using Meve.Worlds.Persistence.Attributes;
using static Slipways.General.G;
using Slipways.General.Localizations;
using Slipways.Main.Commands;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Planets;

namespace Slipways.Main.Things.ModalOps.Specific
{
    using Meve.Worlds.Attributes;

    [Transient]
    [SpawnsView(typeof(VTransposerModalOp))]
    public class TransposerModalOp : ModalOperation
    {
        public Planet           InitialNode      { get; }
        public IReadOnlyCollection<Planet> EligiblePlanets { get; private set; }
        
        public TransposerModalOp(Command startingCommand, Planet initialNode) : base(startingCommand)
        {
            InitialNode = initialNode;
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            float maxRange = Constants.Distance("transposer.range");
            var pos        = InitialNode.Position;

            // Candidates must have negative Level, no connections, lie within transposer.range of
            // the initial planet and not be the initial planet; the range check is inclusive.
            EligiblePlanets = World.All<Planet>()
                .Where(p => p.Level < 0 && p.Connections.Count == 0 && UnityEngine.Vector2.Distance(pos, p.Position) <= maxRange && !ReferenceEquals(p, InitialNode))
                .Where(p => !p.CustomData.Has("action_taken:transpose"))
                .ToSet();
        }
            
        public void TransposeWith(Planet targetNode)
        {
            // Both positions are captured before either move, since after the first MoveTo the
            // initial planet's position is already the target's.
            var p1 = InitialNode.Position;
            var p2 = targetNode.Position;
            // Each planet's animation event carries the other planet as targetNode, and both fire
            // before the moves.
            General.Animations.AnimationEvents.TriggerAnimationWithData(InitialNode, "ActionFinalized:transpose", "targetNode", targetNode);
            General.Animations.AnimationEvents.TriggerAnimationWithData(targetNode, "ActionFinalized:transpose",  "targetNode", InitialNode);
            InitialNode.MoveTo(p2);
            targetNode .MoveTo(p1);
            Complete(new Completion
            {
                changedNodes = new Slipways.Main.Things.Planets.Planet[] { InitialNode, targetNode },
                revertFn     = MakeReverter(InitialNode, targetNode, p1, p2)
            });
        }

        /// <summary>
        /// Undo puts n1 back at p1 and n2 at p2, the positions captured before the swap, and
        /// reports both nodes as changed.
        /// </summary>
        private static OperationReverter MakeReverter(INode n1, INode n2, UnityEngine.Vector2 p1, UnityEngine.Vector2 p2) =>
            () =>
            {
                n1.MoveTo(p1);
                n2.MoveTo(p2);
                return new INode[] { n1, n2 };
            };
        
        protected override LocalizedString UIExplanationText =>
            Localization.LS("action.transpose.ui_explanation",
                "Left click on a planet that you'd like to trade places with *{1}*.", InitialNode.Name);
    }
}
