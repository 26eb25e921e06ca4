/*
 * A connection that spawns a VShiplane view and reports the Shiplane kind from the world's
 * ConnectionKinds. Beyond that it relies entirely on the base class; only the public constructor
 * sets the ends.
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
    ///     A shiplane connecting two nodes
    /// </summary>
    [SpawnsView(typeof(VShiplane))]
    public class Shiplane : Connection
    {
        public override IConnectionKind Kind => World.Only<ConnectionKinds>().Shiplane;

        protected Shiplane(){}

        public Shiplane(INode from, INode to) : base(from, to)
        {
        }
    }
}
