// The engine-object fields below are set as a prefab would set them.
#pragma warning disable CS0649
using System.Linq;
using Meve.Async;
using Meve.Worlds;
using Meve.Worlds.Attributes;
using Meve.Worlds.Models;
using Meve.Worlds.Services;
using Meve.Worlds.Views;
using UnityEngine;
using Xunit;

namespace Tests.Worlds
{
    public class ViewTests
    {
        /// <summary>
        /// Each Gadget added to a world gets VGadget as its main view and VGadgetLabel as a second
        /// one; the tests below rely on both being spawned.
        /// </summary>
        [SpawnsView(typeof(VGadget))]
        [SpawnsView(typeof(VGadgetLabel), isMainView: false)]
        private class Gadget : Model
        {
            public Transform Host;
            /// <summary>
            /// VGadget hands this out from OnDiscard, so an animated discard stays in Discarding
            /// until the test calls MarkDone on it.
            /// </summary>
            public readonly Pollable FadeOut = new Pollable();
        }

        /// <summary>
        /// SubGadget names VGadget again on top of the attributes it inherits from Gadget; the last
        /// test checks that this still yields a single VGadget.
        /// </summary>
        [SpawnsView(typeof(VGadget))]
        private class SubGadget : Gadget
        {
        }

        [NoPrefab]
        private class VGadget : View<Gadget>
        {
            public bool Mounted;

            /// <summary>
            /// The view is parented under whatever Transform the model carries; the first test
            /// checks that the host has no children once the view is destroyed.
            /// </summary>
            public override Transform DetermineHost() => Target.Host;
            protected override void OnMount() => Mounted = true;
            protected override Pollable OnDiscard() => Target.FadeOut;
        }

        [NoPrefab]
        private class VGadgetLabel : View<Gadget>
        {
        }

        [NoPrefab]
        private class HVPlain : HeadlessView
        {
            public RectTransform panel;
        }

        /// <summary>
        /// The tests expect no asset at this path; the matching test checks that the view still
        /// comes up Active, with its panel parented to it and a non-null material.
        /// </summary>
        [UsesPrefab("Tests/HVMissingAsset")]
        private class HVFromPrefab : HeadlessView
        {
            public RectTransform panel;
            [SerializeField] private Material _material;
            public Material Material => _material;
        }

        /// <summary>
        /// Each test builds its own registry, world and ViewSystem, with the ViewSystem registered
        /// on the registry the world was created with; the tests rely on world.Add spawning views
        /// through it.
        /// </summary>
        private static (World world, ViewSystem views) NewScene()
        {
            var services = new ServiceRegistry();
            var world = new World(services);
            var views = services.Register(new GameObject("Views").AddComponent<ViewSystem>());
            return (world, views);
        }

        [Fact]
        public void ASpawnedViewLivesUnderItsHostUntilItsDiscardIsDone()
        {
            var (world, _) = NewScene();
            var host = new GameObject("Host").transform;
            var gadget = world.Add(new Gadget { Host = host });

            var view = Assert.IsType<VGadget>(gadget.MainView);
            Assert.Same(host, view.transform.parent);
            Assert.True(view.Mounted);
            Assert.Equal(ViewState.Active, view.ViewState);

            // After Discard the model drops the view from AllViews within two frames, while the
            // view itself waits in Discarding for FadeOut.
            gadget.Discard();
            EngineHost.RunFrames(2);
            Assert.Equal(ViewState.Discarding, view.ViewState);
            Assert.Empty(gadget.AllViews);

            // Marking FadeOut done lets the pending discard finish, and the frames run after it
            // let the view be destroyed and leave the host.
            gadget.FadeOut.MarkDone();
            EngineHost.RunFrames(2);
            Assert.True(view.WasDestroyed);
            Assert.Equal(0, host.childCount);
        }

        [Fact]
        public void ADiscardWithoutAnimationFinishesAtOnce()
        {
            var (world, _) = NewScene();
            var gadget = world.Add(new Gadget());
            var view = (VGadget)gadget.MainView;

            // Without animation the view is Discarded at once, skipping the wait on OnDiscard's
            // pollable, but its destruction still waits for a frame.
            view.Discard(animated: false);

            Assert.Equal(ViewState.Discarded, view.ViewState);
            EngineHost.RunFrame();
            Assert.True(view.WasDestroyed);
        }

        [Fact]
        public void ADeactivatedViewIsKeptForTheNextBinding()
        {
            var (world, views) = NewScene();
            var first = world.Add(new Gadget());
            var label = first.View<VGadgetLabel>();

            // A view that is inactive when discarded survives the next frame, so BindView can
            // reuse it for another model; it becomes Active again with the new Target.
            label.gameObject.SetActive(false);
            label.Discard(animated: false);
            EngineHost.RunFrame();
            Assert.False(label.WasDestroyed);

            var second = world.Add(new Gadget());
            views.BindView(second, label);
            Assert.Equal(ViewState.Active, label.ViewState);
            Assert.Same(second, label.Target);
        }

        [Fact]
        public void AHeadlessViewWithoutPrefabIsLiveOnANewObject()
        {
            var (_, views) = NewScene();

            // With NoPrefab and no model, the view is placed under the ViewSystem's
            // DefaultViewContainer, its panel field stays null, and HeadlessViews lists it.
            var view = views.SpawnHeadless<HVPlain>();

            Assert.Equal(ViewState.Active, view.ViewState);
            Assert.Same(views.DefaultViewContainer, view.transform.parent);
            Assert.Null(view.panel);
            Assert.Same(view, views.HeadlessViews<HVPlain>().Single());
        }

        [Fact]
        public void AHeadlessViewFromAMissingPrefabIsLiveWithItsFieldsFilled()
        {
            var (_, views) = NewScene();

            var view = views.SpawnHeadless<HVFromPrefab>();

            Assert.Equal(ViewState.Active, view.ViewState);
            Assert.True(view.panel != null);
            Assert.Same(view.transform, view.panel.parent);
            Assert.True(view.Material != null);
        }

        [Fact]
        public void AModelFindsItsViewsByType()
        {
            var (world, _) = NewScene();
            var gadget = world.Add(new Gadget());

            Assert.IsType<VGadget>(gadget.MainView);
            Assert.Same(gadget.AllViews.OfType<VGadgetLabel>().Single(), gadget.View<VGadgetLabel>());
            // View<T> gives null for a view type that the model never spawned.
            Assert.Null(gadget.View<HVPlain>());
        }

        [Fact]
        public void AViewNamedByAClassAndItsBaseIsSpawnedOnce()
        {
            var (world, _) = NewScene();

            var gadget = world.Add(new SubGadget());

            Assert.Single(gadget.AllViews.OfType<VGadget>());
            Assert.Single(gadget.AllViews.OfType<VGadgetLabel>());
        }
    }
}
