/*
 * Turns a PossibleRoute into a TradeRoute added to the world. It then notifies the route's
 * resource, the industry rules at both ends and the TradeRouteEstablished trigger. Revert discards
 * the route unless it was already discarded. FixUpRouteInstance swaps in a replacement object, so
 * a later Revert acts on the current instance.
 */
using System.Collections.Generic;
using System.Linq;
using Meve.Worlds;
using Slipways.Main.Empires.Flows;
using Slipways.Main.Empires.Triggers;
using Slipways.Main.Things.Industries;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Routes;

namespace Slipways.Main.Commands.Implicit
{
	public class EstablishRoute : Command
	{
		public PossibleRoute Possible { get; }
		public TradeRoute Established { get; private set; }
		private INode[] _affectedNodes;
		/// <summary>
		/// Extra nodes the caller wants reported as changed on Apply; null means none.
		/// </summary>
		private ICollection<INode> _additionalChangedNodes;

		public EstablishRoute(World world, PossibleRoute possible, ICollection<INode> additionalChangedNodes = null) : base(world)
		{
			Possible = possible;
			this._additionalChangedNodes = additionalChangedNodes;
		}

		public override bool IsReversible => true;
		public override bool IsImplicit => true;

		public override IEnumerable<INode> Apply()
		{
			_affectedNodes = [ Possible.Producer, Possible.consumer ];

			Established = World.Add<TradeRoute>(Possible.Realize());
			Established.Resource.WhenRouteConnected(Established);

			// The null-conditional operators skip an endpoint that has no industry, or whose kind
			// has no onRouteEstablished rule.
			Established.Producer.Industry?.Kind.Rules.onRouteEstablished?.Invoke(Established.Producer, Established);
			Established.Consumer.Industry?.Kind.Rules.onRouteEstablished?.Invoke(Established.Consumer, Established);

			World.Only<Triggering>().Activate(Trigger.TradeRouteEstablished, [
				"route", Established, "from", Established.Producer, "to", Established.Consumer, "resource", Established.Resource
			]);

			return _additionalChangedNodes != null ?
					_affectedNodes.Concat(_additionalChangedNodes)
					: _affectedNodes;
		}

		public override IEnumerable<INode> Revert()
		{
			if(Established != null && !Established.WasDiscarded) {
				Established.Discard();
			}
			// Revert reports only the producer and consumer, not the additional nodes passed to
			// the constructor.
			return _affectedNodes;
		}

        public void FixUpRouteInstance(TradeRoute old, TradeRoute replacement)
        {
            if(Established == old) {
				Established = replacement;
			}
        }
    }
}
