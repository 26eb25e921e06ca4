/*
 * Node effect that carries a delegate deciding the connectivity between a node and another node;
 * the delegate may return null. The effect has no label and a hash of 0.
 */
using Slipways.Main.Things.Nodes.Qualities;

namespace Slipways.Main.Things.Nodes.Effects
{
	public class ConnectivityRule: INodeEffect
	{
		public delegate NodeConnectivity? ConnectivityFn (INode node, INode other);
		public ConnectivityRule.ConnectivityFn Rule { get; }

		ConnectivityRule (ConnectivityRule.ConnectivityFn rule) { Rule = rule; }

		public static ConnectivityRule Calling (ConnectivityRule.ConnectivityFn rule)
			=> new ConnectivityRule (rule);

		public string ShortText => null;
		public int EffectHash => 0;
	}
}
