/*
 * Checks ServiceRegistry. A registered service is found by its class and by each interface it
 * implements, gets OnInitialize when it is registered, and can be replaced. Looking up a missing
 * type returns null from GetIfAvailable and throws InvalidOperationException from Get. A World
 * registers both itself and its EventSystem.
 */
using System;
using Meve.Worlds;
using Meve.Worlds.Events;
using Meve.Worlds.Services;
using Xunit;

namespace Tests.Worlds
{
    public class ServiceTests
    {
        private interface IStore { }

        private class Store : Service, IStore
        {
            public bool SawServices;
            /// <summary>
            /// Records, from inside OnInitialize, that Services is already set while IsInitialized
            /// is still false.
            /// </summary>
            public override void OnInitialize() => SawServices = Services != null && !IsInitialized;
        }

        private class OtherStore : Service, IStore { }

        [Fact]
        public void ServiceIsFoundByItsTypeAndItsInterfacesAndInitializedOnRegistering()
        {
            var services = new ServiceRegistry();
            var store = services.Register(new Store());

            Assert.Same(store, services.Get<Store>());
            Assert.Same(store, services.Get<IStore>());
            Assert.True(store.SawServices);
            Assert.True(store.IsInitialized);
            Assert.Null(services.GetIfAvailable<OtherStore>());
            Assert.Throws<InvalidOperationException>(() => services.Get<OtherStore>());
        }

        [Fact]
        public void ReplacedServiceIsNoLongerFound()
        {
            var services = new ServiceRegistry();
            services.Register(new Store());
            var replacement = services.Replace(new Store());

            Assert.Same(replacement, services.Get<Store>());
            Assert.Same(replacement, services.Get<IStore>());
        }

        [Fact]
        public void MainServiceAnswersBeforeEarlierOnesAndOthersAfter()
        {
            var services = new ServiceRegistry();
            var first = services.Register(new Store());
            // Registered with isMain false, the OtherStore does not take IStore from the earlier
            // Store.
            var extra = services.Register(new OtherStore(), isMain: false);
            Assert.Same(first, services.Get<IStore>());

            var main = services.Register(new OtherStore());
            Assert.Same(main, services.Get<IStore>());
            // Once a main OtherStore is registered, it answers for IStore, and Get<OtherStore> no
            // longer returns the non-main one.
            Assert.NotSame(extra, services.Get<OtherStore>());
        }

        [Fact]
        public void WorldAndItsEventSystemAreServices()
        {
            var services = new ServiceRegistry();
            var world = new World(services);

            Assert.Same(world, services.Get<World>());
            Assert.Same(world.EventSystem, services.Get<EventSystem>());
        }
    }
}
