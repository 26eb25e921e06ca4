/*
 * Checks the life cycle World and Model run for models and their elements. It covers the order of
 * the creation hooks, the restore hooks, an element added after its model is already in a world,
 * and the order of discard. Part and Machine write every hook call into Machine.Log, and each test
 * compares that log with an expected sequence. Part reaches the log through ParentModel, so an
 * element can log only once it is attached to a machine.
 */
using System.Collections.Generic;
using System.Linq;
using Meve.Worlds;
using Meve.Worlds.Elements;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.Services;
using Xunit;

namespace Tests.Worlds
{
    public class ModelTests
    {
        /// <summary>
        /// Tags each hook with the name it was given, so the expected log can tell the two elements
        /// apart and order them against the machine's own hooks.
        /// </summary>
        private class Part : Element<Machine>
        {
            private readonly string _name;
            public Part(string name) => _name = name;

            protected override void OnCreate() => ParentModel.Log.Add(_name + ".OnCreate");
            protected override void OnInitialize() => ParentModel.Log.Add(_name + ".OnInitialize");
            protected override void OnFullyInitialized() => ParentModel.Log.Add(_name + ".OnFullyInitialized");
            protected override void OnDiscard() => ParentModel.Log.Add(_name + ".OnDiscard");
        }

        private class Machine : Model, IListenerOwner
        {
            public readonly List<string> Log = new List<string>();

            /// <summary>
            /// The element is attached in the constructor, before the machine joins a world. The
            /// expected log shows its hooks run only when the machine is added, and only after the
            /// machine's own OnInitialize and OnCreate.
            /// </summary>
            public Machine() => AddElement(new Part("early"));

            protected override void OnCreate() => Log.Add("OnCreate");
            protected override void OnInitialize()
            {
                // IsInitialized is still false inside OnInitialize, as the logged "OnInitialize
                // False" shows. The element added here is the second one, and its hooks run after
                // the early one's.
                Log.Add("OnInitialize " + IsInitialized);
                AddElement(new Part("late"));
            }
            protected override void OnFullyInitialized() => Log.Add("OnFullyInitialized");
            protected override void OnDiscard() => Log.Add("OnDiscard");
        }

        [Fact]
        public void NewModelRunsItsHooksThenItsElementsThenFullyInitialized()
        {
            var world = new World(new ServiceRegistry());
            var machine = new Machine();
            // The listener selects all things, so it also hears each element. The expected log has
            // one AfterFullyInitialized entry per part, each right after that part's
            // OnFullyInitialized, and the machine's own entry comes last.
            world.EventSystem.ListenTo(EventSelector.AllThings(), Model.Events.AfterFullyInitialized, machine,
                m => machine.Log.Add("AfterFullyInitialized " + m.ID));

            world.Add(machine);

            Assert.Equal(new[]
            {
                "OnInitialize False", "OnCreate",
                "early.OnInitialize", "early.OnCreate", "early.OnFullyInitialized",
                "AfterFullyInitialized " + machine.Element<Part>().ID,
                "late.OnInitialize", "late.OnCreate", "late.OnFullyInitialized",
                "AfterFullyInitialized " + machine.Elements<Part>().Last().ID,
                "OnFullyInitialized", "AfterFullyInitialized " + machine.ID,
            }, machine.Log);
            Assert.Equal(ModelState.Existing, machine.ModelState);
            Assert.True(machine.IsFullyInitialized);
        }

        private class Saved : Model
        {
            public readonly List<string> Log = new List<string>();

            protected override void OnCreate() => Log.Add("OnCreate");
            protected override void OnRestore() => Log.Add("OnRestore " + World.IsRestoring);
            protected override void OnInitialize() => Log.Add("OnInitialize");
            protected override void OnWorldRestored() => Log.Add("OnWorldRestored " + World.Count<Saved>());
        }

        [Fact]
        public void RestoredModelsRunOnRestoreThenOnWorldRestoredOnceAllAreIn()
        {
            var world = new World(new ServiceRegistry());
            var first = new Saved();
            var second = new Saved();

            world.Restore(new IModel[] { first, second });

            // OnCreate never runs for restored models. OnRestore sees World.IsRestoring as true,
            // and OnWorldRestored counts 2 Saved models, so it runs only after both are in the
            // world.
            Assert.Equal(new[] { "OnInitialize", "OnRestore True", "OnWorldRestored 2" }, first.Log);
            Assert.Equal(first.Log, second.Log);
            Assert.False(world.IsRestoring);
        }

        [Fact]
        public void ElementAddedLaterJoinsAtOnce()
        {
            var world = new World(new ServiceRegistry());
            var machine = world.Add(new Machine());
            // Clearing the log leaves only what the later AddElement triggers.
            machine.Log.Clear();

            var part = machine.AddElement(new Part("spare"));

            // An element added to a model that is already in the world runs all three hooks at
            // once, and the world can then find it by its ID.
            Assert.Equal(new[] { "spare.OnInitialize", "spare.OnCreate", "spare.OnFullyInitialized" }, machine.Log);
            Assert.Same(machine, part.ParentModel);
            Assert.Same(part, world.ByID<Part>(part.ID));
        }

        [Fact]
        public void DiscardWarnsThenDiscardsElementsThenTheModel()
        {
            var world = new World(new ServiceRegistry());
            var machine = world.Add(new Machine());
            var parts = machine.Elements<Part>().ToArray();
            machine.Log.Clear();
            var watcher = world.Add(new Machine());
            // Both listeners are owned by watcher. BeforeDiscarded still sees the state
            // Discarding, and AfterDiscarded sees Discarded.
            machine.ListenTo(Model.Events.BeforeDiscarded, () => machine.Log.Add("BeforeDiscarded " + machine.ModelState), watcher);
            machine.ListenTo(Model.Events.AfterDiscarded, () => machine.Log.Add("AfterDiscarded " + machine.ModelState), watcher);

            machine.Discard();

            // Elements are discarded in reverse order of adding, late before early, and the
            // model's own OnDiscard comes after both.
            Assert.Equal(new[]
            {
                "BeforeDiscarded Discarding", "late.OnDiscard", "early.OnDiscard", "OnDiscard", "AfterDiscarded Discarded",
            }, machine.Log);
            Assert.True(machine.WasDiscarded);
            Assert.All(parts, p => Assert.True(p.WasDiscarded));
            Assert.False(machine.HasElement<Part>());
            Assert.DoesNotContain(machine, world.All<Machine>());
        }
    }
}
