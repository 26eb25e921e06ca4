/*
 * Checks the two-sided relations built by RelationPair. A link made or removed from either side
 * shows on both, each side raises its own Changed event, discarding a model unlinks it from the
 * other side, and a RelatedValue holds at most one model. xUnit makes a new instance per test, so
 * each test gets a fresh World and change log.
 */
using System.Collections.Generic;
using Meve.Worlds;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.Relations;
using Meve.Worlds.Services;
using Xunit;

namespace Tests.Worlds
{
    public class RelationTests
    {
        private class Dock : Model { }
        private class Ship : Model, IListenerOwner { }

        private static class Relations
        {
            public static readonly RelationPair<Dock, Ship> Docking =
                new RelationPair<Dock, Ship>(typeof(Relations), Arity.One, "Holds", Arity.Many, "HeldBy");
            public static readonly Relation<Dock, Ship> Holds = Docking.LeftToRight;
            public static readonly Relation<Ship, Dock> HeldBy = Docking.RightToLeft;
        }

        private readonly World _world = new World(new ServiceRegistry());
        private readonly List<string> _changes = new List<string>();

        [Fact]
        public void BothSidesSeeAnAddAndARemoveWithAChangedEventOnEach()
        {
            var dock = _world.Add(new Dock());
            var ship = _world.Add(new Ship());
            var observer = _world.Add(new Ship());
            // In each event, from is the model the relation starts at and to is the one it points
            // to. Holds therefore reports the ship as to, and HeldBy reports the ship as from.
            dock.ListenTo(Relations.Holds.Events.Changed, e => _changes.Add("dock " + e.to.ID), observer);
            ship.ListenTo(Relations.HeldBy.Events.Changed, e => _changes.Add("ship " + e.from.ID), observer);

            dock.RelatedList(Relations.Holds).Add(ship);

            Assert.Equal(new[] { ship }, dock.RelatedList(Relations.Holds));
            Assert.Equal(new[] { dock }, ship.RelatedList(Relations.HeldBy));
            // An add made through the dock's list fires the dock's event before the ship's.
            Assert.Equal(new[] { "dock " + ship.ID, "ship " + ship.ID }, _changes);

            ship.RelatedList(Relations.HeldBy).Remove(dock);

            Assert.Empty(dock.RelatedList(Relations.Holds));
            Assert.Empty(ship.RelatedList(Relations.HeldBy));
            // Removing from the ship's side fires the two events again, for four in all.
            Assert.Equal(4, _changes.Count);
        }

        [Fact]
        public void DiscardingAModelUnlinksItFromTheOtherSide()
        {
            var dock = _world.Add(new Dock());
            var ship = _world.Add(new Ship());
            var observer = _world.Add(new Ship());
            // The link is set from the ship's side through RelatedValue, yet it appears in the
            // dock's list as well.
            ship.RelatedValue(Relations.HeldBy).ChangeTo(dock);
            dock.ListenTo(Relations.Holds.Events.Changed, e => _changes.Add("lost " + e.to.ID), observer);

            ship.Discard();

            Assert.Empty(dock.RelatedList(Relations.Holds));
            // Discarding the ship fires the dock's Changed event exactly once.
            Assert.Equal(new[] { "lost " + ship.ID }, _changes);
        }

        [Fact]
        public void RelatedValueHoldsOneModelAtMost()
        {
            var first = _world.Add(new Dock());
            var second = _world.Add(new Dock());
            var ship = _world.Add(new Ship());
            var held = ship.RelatedValue(Relations.HeldBy);

            held.ChangeTo(first);
            // The second ChangeTo replaces the first link, so the first dock's list is empty
            // afterwards. ChangeTo(null) then clears the link on both sides.
            held.ChangeTo(second);

            Assert.Same(second, held.Get());
            Assert.Empty(first.RelatedList(Relations.Holds));
            held.ChangeTo(null);
            Assert.Null(held.Get());
            Assert.Empty(second.RelatedList(Relations.Holds));
        }
    }
}
