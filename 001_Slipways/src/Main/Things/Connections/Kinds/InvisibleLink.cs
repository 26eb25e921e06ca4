/*
 * A connection with no behaviour of its own beyond the base class; it reports the Invisible kind
 * from the world's ConnectionKinds. The public constructor hands both ends to the base, while the
 * protected one leaves them unset.
 */
using Meve.Worlds.Attributes;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.Relations;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Connections.Views;
using UnityEngine;

namespace Slipways.Main.Things.Connections.Kinds
{
    /// <summary>
    ///     Hidden link between two nodes.
    /// </summary>
    public class InvisibleLink : Connection
    {
        public override IConnectionKind Kind => World.Only<ConnectionKinds>().Invisible;

        protected InvisibleLink()
        {
        }

        public InvisibleLink(INode from, INode to) : base(from, to)
        {
        }
    }
}
