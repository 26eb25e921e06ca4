/*
 * Round-trips worlds through Persister. A world is saved to JSON text along with a configuration,
 * read back as a document and restored into a fresh World, and it must keep its [Saved] values,
 * elements, relation links, model references, dictionaries and custom data. Other tests cover
 * saving by subtree and by stash, [Transient] models, unsaved fields, polymorphic members through
 * PolymorphicConverter, and malformed input, which must surface as PersistenceException. Each test
 * builds its own Persister from NewPersister, so the tests share settings but no state.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Meve.Worlds;
using Meve.Worlds.Elements;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.Persistence.Helpers;
using Meve.Worlds.Relations;
using Meve.Worlds.Services;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Tests.Worlds
{
    public class PersistenceTests
    {
        private interface ICargo { }

        private class Ore : ICargo
        {
            public int Tons;
        }

        private class Crates : ICargo
        {
            public List<string> Labels = new List<string>();
        }

        private static class Relations
        {
            /// <summary>
            /// Both ships are linked to one port through LeftToRight, and the port sees them
            /// through RightToLeft.
            /// </summary>
            public static readonly RelationPair<Ship, Port> Docking =
                new RelationPair<Ship, Port>(typeof(Relations), Arity.One, "DocksAt", Arity.Many, "Docks");
        }

        private class Ship : Model
        {
            [Saved] public string Name { get; private set; }
            [Saved] public Vector2 Position { get; set; }
            [Saved] public Ship Escort;
            /// <summary>
            /// Declared as List&lt;ICargo&gt;. Restoring Ore and Crates with their own types
            /// therefore rests on the PolymorphicConverter&lt;ICargo&gt; in the persister settings.
            /// </summary>
            [Saved] public readonly List<ICargo> Cargo = new List<ICargo>();
            /// <summary>
            /// Not marked [Saved]. A restored ship is expected to keep this initializer's value
            /// even after the saved ship's value was changed.
            /// </summary>
            public string Note = "unsaved";
            public readonly List<string> Hooks = new List<string>();

            private Ship() { }
            public Ship(string name) => Name = name;

            protected override void OnCreate() => Hooks.Add("OnCreate");
            protected override void OnRestore() => Hooks.Add("OnRestore " + Name);
            /// <summary>
            /// In the round-trip test, the escort's OnWorldRestored reads its Escort's name, which
            /// must by then resolve to the restored flagship.
            /// </summary>
            protected override void OnWorldRestored() => Hooks.Add("OnWorldRestored " + Escort?.Name);
        }

        private class Engine : Element<Ship>
        {
            [Saved] public float Power;
        }

        private class Port : Model
        {
            [Saved] public Dictionary<string, object> Log = new Dictionary<string, object>();
        }

        [Transient]
        private class Beacon : Model { }

        private class Config
        {
            public int SaveVersion { get; set; }
        }

        /// <summary>
        /// The known-type assemblies cover the test types, the library, the core library that holds
        /// float, and the one that holds Vector2. The converter list adds polymorphic handling for
        /// ICargo members.
        /// </summary>
        private static Persister NewPersister() => new Persister(new Persister.Settings
        {
            knownTypeAssemblies = { typeof(PersistenceTests).Assembly, typeof(World).Assembly, typeof(float).Assembly, typeof(Vector2).Assembly },
            wellKnownTypes = { ["v2"] = typeof(Vector2) },
            additionalConverters = { new PolymorphicConverter<ICargo>() },
        });

        private static World NewWorld() => new World(new ServiceRegistry());

        [Fact]
        public void SavedWorldComesBackWithItsValuesElementsRelationsReferencesAndCustomData()
        {
            var world = NewWorld();
            var flagship = world.Add(new Ship("Flagship") { Position = new Vector2(1.5f, -2f) });
            flagship.AddElement(new Engine { Power = 7.5f });
            var escort = world.Add(new Ship("Escort") { Escort = flagship });
            var port = world.Add(new Port());
            port.Log["visits"] = 3;
            // Dictionary<string, object> values must come back with their runtime types. The test
            // expects the int 3 and a Vector2, not raw JSON values.
            port.Log["where"] = new Vector2(4f, 5f);
            // Both ships dock at the same port. After restore, the port's list must hold them in
            // the order they were linked, flagship first.
            flagship.RelatedValue(Relations.Docking.LeftToRight).ChangeTo(port);
            escort.RelatedValue(Relations.Docking.LeftToRight).ChangeTo(port);
            flagship.CustomData.Set("rank", 2);
            flagship.CustomData.Set("motto", "onward");
            var persister = NewPersister();
            var text = new StringWriter();

            persister.SaveWorld(world, new Config { SaveVersion = 3 }, text);
            var document = persister.ReadDocument(new StringReader(text.ToString()));
            var restored = NewWorld();
            var models = persister.RestoreWorld(restored, document);

            Assert.Equal(3, persister.ReadConfiguration<Config>(document).SaveVersion);
            // Model entries sit under models.data, keyed by a name that ends in the type name, a
            // colon and the model's ID.
            Assert.Contains(((JObject)document["models"]["data"]).Properties(), entry => entry.Name.EndsWith("Ship:" + flagship.ID));
            // Four: the two ships, the port and the flagship's Engine element.
            Assert.Equal(4, models.Count);
            var ship = restored.ByID<Ship>(flagship.ID);
            var other = restored.ByID<Ship>(escort.ID);
            var dock = restored.ByID<Port>(port.ID);
            Assert.Equal("Flagship", ship.Name);
            Assert.Equal(new Vector2(1.5f, -2f), ship.Position);
            Assert.Equal(7.5f, ship.Element<Engine>().Power);
            Assert.Same(ship, ship.Element<Engine>().ParentModel);
            Assert.Same(ship, other.Escort);
            Assert.Same(dock, ship.RelatedValue(Relations.Docking.LeftToRight).Get());
            Assert.Equal(new[] { ship, other }, dock.RelatedList(Relations.Docking.RightToLeft).ToArray());
            Assert.Equal(3, dock.Log["visits"]);
            Assert.Equal(new Vector2(4f, 5f), dock.Log["where"]);
            Assert.Equal(2, ship.CustomData.Get("rank"));
            Assert.Equal("onward", ship.CustomData.Get("motto"));
            // Hooks is not saved, so the restored escort starts with an empty list. It holds no
            // OnCreate, only OnRestore with its own name and OnWorldRestored with the restored
            // flagship's name.
            Assert.Equal(new[] { "OnRestore Escort", "OnWorldRestored Flagship" }, other.Hooks);
            Assert.Equal(ModelState.Existing, ship.Element<Engine>().ModelState);
        }

        [Fact]
        public void TransientModelsAndUnsavedFieldsAreNotCarried()
        {
            var world = NewWorld();
            var ship = world.Add(new Ship("Lone"));
            ship.Note = "changed";
            world.Add(new Beacon());
            var persister = NewPersister();
            var text = new StringWriter();

            // world.All() includes the Beacon, so leaving it out depends on its [Transient]
            // attribute, not on the selection passed in.
            persister.SaveSubtrees(world, world.All(), text);
            var restored = NewWorld();
            persister.RestoreSubtreesInto(restored, new StringReader(text.ToString()));

            Assert.Null(restored.Any<Beacon>());
            Assert.Equal("unsaved", restored.Only<Ship>().Note);
        }

        [Fact]
        public void PolymorphicMembersKeepTheirConcreteType()
        {
            var world = NewWorld();
            var ship = world.Add(new Ship("Hauler"));
            ship.Cargo.Add(new Ore { Tons = 12 });
            ship.Cargo.Add(new Crates { Labels = { "tea" } });
            var persister = NewPersister();

            // The stash carries the ship straight into the new world, with no text in between.
            var stash = persister.StashObjects(world, new[] { ship });
            var restored = NewWorld();
            persister.UnstashInto(restored, stash);

            var cargo = restored.Only<Ship>().Cargo;
            Assert.Equal(12, Assert.IsType<Ore>(cargo[0]).Tons);
            Assert.Equal(new[] { "tea" }, Assert.IsType<Crates>(cargo[1]).Labels);
        }

        /// <summary>
        /// The inputs are JSON cut off mid-object, text that is not JSON, a key naming no known
        /// type, and a dictionary member given an array. Assert.Throws matches the exact type, so
        /// each failure must arrive as PersistenceException.
        /// </summary>
        [Theory]
        [InlineData("{\"models\": {\"data\": {")]
        [InlineData("not json at all")]
        [InlineData("{\"models\": {\"data\": {\"NoSuchType:x#1\": {}}}}")]
        [InlineData("{\"models\": {\"data\": {\"Port:Port#1\": {\"Log\": [1, 2]}}}}")]
        public void UnreadableModelsRaisePersistenceException(string input)
        {
            Assert.Throws<PersistenceException>(() => NewPersister().RestoreSubtreesInto(NewWorld(), new StringReader(input)));
        }

        [Fact]
        public void UnreadableDataRaisesPersistenceException()
        {
            // A string where an int is declared must also come back as PersistenceException, not
            // as a conversion error.
            Assert.Throws<PersistenceException>(() => NewPersister().LoadCustomData<Config>(new StringReader("{\"SaveVersion\": \"three\"}")));
        }
    }
}
