/*
 * A throwaway node that carries a slipway radius, a gate requirement and a channel, so connection
 * checks can run from any position as if a real node stood there. It accepts connections only on
 * its own channel, and its view has no prefab and mirrors the node's radius and gate values.
 */
using UnityEngine;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.Attributes;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Nodes.Views;

namespace Slipways.Main.Things.Connections
{
  [Transient]
  [SpawnsView(typeof(CheckingNodeMockView), true)]
  public class CheckingNode : Slipways.Main.Things.Nodes.Node {
    public float SlipwayRadius { get; }
    public bool NeedsGates { get; }
    public int Channel { get; }

    public override int Seed => 0;

    public CheckingNode(Vector2 position, float slipwayRadius, bool needsGates, int channel) : base(position) {
      SlipwayRadius = slipwayRadius;
      NeedsGates = needsGates;
      Channel = channel;
    }

    public override string LHeaderName => "(check node)";
    public override string LDisplayName => "(check node)";
    public override string NodeIdentifier => "check";
    public override string NodeType => "check";

    public override bool CanHostProbes => false;
    public override NodeConnectivity DefaultConnectivity => NodeConnectivity.Accepts(Channel);
  }

  [NoPrefab]
  public class CheckingNodeMockView : Meve.Worlds.Views.View<CheckingNode>, INodeView
  {
    public Vector3 Center => Node.Position;
    /// <summary>
    /// Half the slipway radius, e.g. a radius of 4 gives an object radius of 2.
    /// </summary>
    public float ObjectRadius => Target.SlipwayRadius * 0.5f;
    public INode Node => Target;

    public float SlipwayRadius => Target.SlipwayRadius;
    public bool NeedsGates => Target.NeedsGates;

    public UIResult Handle(UIEvent evt) => default;
  }
}
