/*
 * Checks World's queries over added models. All<T> lists matches by class or interface in the
 * order they were added, with an element right after the model it belongs to. Only<T> returns the
 * single match and throws InvalidOperationException on zero or several matches. Any<T> returns the
 * first match or null. A discarded model leaves every query and ByID, and the elements attached to
 * it are discarded with it.
 */
using System;
using System.Linq;
using Meve.Worlds;
using Meve.Worlds.Elements;
using Meve.Worlds.Models;
using Meve.Worlds.Services;
using Xunit;

namespace Tests.Worlds
{
    public class WorldTests
    {
        /// <summary>
        /// IArmed is a marker shared by two model classes and an element, so All&lt;IArmed&gt;
        /// mixes all three kinds.
        /// </summary>
        private interface IArmed { }
        private class Ship : Model, IArmed { }
        private class Station : Model, IArmed { }
        /// <summary>
        /// Turret is never passed to world.Add, yet All and Only find it through the station it is
        /// attached to.
        /// </summary>
        private class Turret : Element<Station>, IArmed { }

        [Fact]
        public void FindsModelsByClassAndInterfaceIncludingElements()
        {
            var world = new World(new ServiceRegistry());
            var first = world.Add(new Ship());
            var second = world.Add(new Ship());
            var station = new Station();
            // The element is attached before its station is added, and it is still found once the
            // station joins the world.
            var turret = station.AddElement(new Turret());
            world.Add(station);

            Assert.Equal(new[] { first, second }, world.All<Ship>());
            // Both ships come first because they were added first, and the turret follows its
            // station.
            Assert.Equal(new IArmed[] { first, second, station, turret }, world.All<IArmed>());
            Assert.Same(station, world.Only<Station>());
            Assert.Same(turret, world.Only<Turret>());
            Assert.Same(first, world.Any<Ship>());
            // With no match, Any returns null, while Only throws InvalidOperationException.
            Assert.Null(world.Any<WorldTests>());
            // Two ships are as much an error for Only as none.
            Assert.Throws<InvalidOperationException>(() => world.Only<Ship>());
            Assert.Throws<InvalidOperationException>(() => world.Only<WorldTests>());
        }

        [Fact]
        public void DiscardedModelsLeaveTheWorld()
        {
            var world = new World(new ServiceRegistry());
            var first = world.Add(new Ship());
            var second = world.Add(new Ship());
            var station = world.Add(new Station());
            var turret = station.AddElement(new Turret());
            // Four IArmed entries: two ships, the station and its element.
            Assert.Equal(4, world.All<IArmed>().Count());

            first.Discard();
            // Discarding the station also removes its turret from the queries and marks it
            // discarded.
            station.Discard();

            Assert.Same(second, world.Only<Ship>());
            Assert.Equal(new IArmed[] { second }, world.All<IArmed>());
            Assert.True(turret.WasDiscarded);
            // ByID gives null for a discarded model's ID, while the remaining ship is still found.
            Assert.Null(world.ByID<IModel>(first.ID));
            Assert.Same(second, world.ByID<IModel>(second.ID));
        }
    }
}
