/*
 * A modal operation that asks the player to choose one node from a fixed list. On the pick it
 * hands the node to a finalizer callback. It then completes with no changed nodes and a revert
 * that reports none.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Meve.Utilities;
using Meve.Worlds.Attributes;
using Meve.Worlds.Persistence.Attributes;
using Slipways.General.Localizations;
using Slipways.General.Maths;
using Slipways.Main.Commands;
using Slipways.Main.Scripts;
using Slipways.Main.Things.Fogs;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.ModalOps.Views;
using Slipways.Main.Things.Industries;
using Slipways.General.GameData;

namespace Slipways.Main.Things.ModalOps.Specific {
  [Transient]
  [SpawnsView(typeof(VSelectNodeModalOp), true)]
  public class SelectNodeModalOp : ModalOperation {
    public IReadOnlyList<INode> EligibleNodes { get; }
    protected override LocalizedString UIExplanationText { get; }

    Action<INode> _finalizer;

    public SelectNodeModalOp(Command startingCommand, IList nodes, Action<INode> finalizer, LocalizedString explanation) : base(startingCommand) {
      // The untyped list is filtered to INode items. Any other entries are dropped silently, and
      // the result is copied into an array.
      EligibleNodes = nodes.OfType<INode>().ToArray();
      UIExplanationText = explanation;
      _finalizer = finalizer;
    }

    public void Pick(INode targetNode) {
      // The finalizer runs before completion. Anything it changes is not listed in the completion,
      // which reports no nodes.
      _finalizer(targetNode);
      Complete(new Completion {
        changedNodes = new INode[0],
        revertFn = () => {
          return new INode[0];
        }
      });
    }
  }
}
