/*
 * Checks how UISystem delivers events to IUIAware handlers. Typed keys reach handler sources in
 * context order and pass on only when ignored, and key events report the modifiers held. Hovering
 * tracks what the pointer is over and raises HoverChanged, and Dragging begins, moves, ends and
 * cancels drags. Keys are queued by handing EngineHost a reader of characters, and frames are run
 * so the UI system picks them up. Each test gets a fresh World with a UISystem, which Dispose
 * discards before running one more frame.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Meve.Worlds;
using Meve.Worlds.Elements;
using Meve.Worlds.Models;
using Meve.Worlds.Services;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.UI.Extensions;
using Meve.Worlds.UI.Extensions.Drags;
using Meve.Worlds.UI.Extensions.Hovers;
using Meve.Worlds.UI.Sources;
using UnityEngine;
using Xunit;

namespace Tests.Worlds
{
    // The engine stand-in's keyboard and frame loop are shared by the whole process.
    [Collection("Engine")]
    public class UITests : IDisposable
    {
        private class Handler : Model, IUIAware
        {
            /// <summary>
            /// Ignores every event unless a test swaps in another reply. Every event it is given
            /// goes into Got, whatever it answers.
            /// </summary>
            public Func<UIEvent, UIResult> Reply = _ => UIResult.Ignored;
            public readonly List<UIEvent> Got = new List<UIEvent>();

            public UIResult Handle(UIEvent evt)
            {
                Got.Add(evt);
                return Reply(evt);
            }

            public IEnumerable<UIEKeyDown> KeysDown => Got.OfType<UIEKeyDown>();
        }

        /// <summary>
        /// In the hover tests, a hoverable view is hovered even while it ignores UIEPointTo, but
        /// not when it answers NotHandledPreventFurther. A plain Handler must return Handled to be
        /// hovered.
        /// </summary>
        private class Hoverable : Handler, IHoverableView { }

        /// <summary>Stands in for the pointer: names what is under it.</summary>
        private class PointedAt : Element<UISystem>, ICustomHoverLogic
        {
            public IUIAware Under;

            /// <summary>
            /// Offers only Under, or nothing when Under is null. It ignores the mouse movement, the
            /// last pointed-to handler and the stack.
            /// </summary>
            public IEnumerable<IUIAware> HoverCandidates(bool mouseMoved, IUIAware lastPointedTo, IReadOnlyCollection<IUIAware> mouseStack) =>
                Under == null ? Array.Empty<IUIAware>() : new[] { Under };
        }

        private readonly World _world = new World(new ServiceRegistry());
        private readonly UISystem _ui;

        public UITests()
        {
            // Gives the engine an empty key reader before the UISystem is added.
            Type("");
            _ui = _world.Add(new UISystem());
        }

        public void Dispose()
        {
            _ui.Discard();
            EngineHost.RunFrame();
        }

        private static void Type(string keys) => EngineHost.Setup(new StringReader(keys));

        private static void RunFramesUntil(Func<bool> done) => Frames.RunUntil(done, 500);

        private T Add<T>(T model) where T : IModel => _world.Add(model);

        [Fact]
        public void TypedKeyReachesTheFirstHandlerAndTheNextOnlyWhenPassedOn()
        {
            // first handles A and ignores B, so second is reached only by B.
            var first = Add(new Handler { Reply = e => e is UIEKeyDown { Key: KeyCode.A } ? UIResult.Handled : UIResult.Ignored });
            var second = Add(new Handler());
            // Added first but asked later: sources are asked by context.
            _ui.AddElement(new AlwaysPresentHandlers(UIContext.Game, second));
            _ui.AddElement(new AlwaysPresentHandlers(UIContext.General, first));

            Type("ab");
            RunFramesUntil(() => first.KeysDown.Count() == 2);

            Assert.Equal(new[] { KeyCode.A, KeyCode.B }, first.KeysDown.Select(k => k.Key));
            Assert.Equal(new[] { KeyCode.B }, second.KeysDown.Select(k => k.Key));
        }

        [Fact]
        public void KeyEventsReportTheModifiersHeld()
        {
            var handler = Add(new Handler());
            _ui.AddElement(new AlwaysPresentHandlers(UIContext.General, handler));

            // Typing an upper-case A gives key A with Shift held, and the lower-case a gives key A
            // with no modifiers.
            Type("Aa");
            RunFramesUntil(() => handler.KeysDown.Count() == 2);

            var keys = handler.KeysDown.ToArray();
            Assert.All(keys, k => Assert.Equal(KeyCode.A, k.Key));
            Assert.True(keys[0].Modifiers.Are(KeyModifiers.Shift));
            // Shift alone is reported, but Shift with Control is not, since Control was not held.
            Assert.False(keys[0].Modifiers.Are(KeyModifiers.Shift | KeyModifiers.Control));
            Assert.True(keys[1].WithoutModifiers);
        }

        [Fact]
        public void HoverChangesFireHoverChangedOnWhatIsLeftAndEntered()
        {
            var hovering = _ui.AddElement(new Hovering());
            var pointer = _ui.AddElement(new PointedAt());
            var passesOn = Add(new Hoverable());
            var takesIt = Add(new Handler { Reply = e => e is UIEPointTo ? UIResult.Handled : UIResult.Ignored });
            var heard = new List<string>();
            // HoverChanged is raised on the model entered with true and on the model left with
            // false.
            passesOn.ListenTo(Hovering.Events.HoverChanged, (bool on) => heard.Add($"hoverable {on}"));
            takesIt.ListenTo(Hovering.Events.HoverChanged, (bool on) => heard.Add($"handler {on}"));

            pointer.Under = passesOn;
            EngineHost.RunFrame();
            Assert.True(hovering.IsHovered(passesOn));
            pointer.Under = takesIt;
            EngineHost.RunFrame();
            Assert.Same(takesIt, hovering.Hovered);
            pointer.Under = null;
            EngineHost.RunFrame();

            Assert.Null(hovering.Hovered);
            // On a switch, the model left is told before the model entered. Moving to null only
            // ends the last hover.
            Assert.Equal(new[] { "hoverable True", "hoverable False", "handler True", "handler False" }, heard);
        }

        [Fact]
        public void RefusedPointingHoversNothing()
        {
            var hovering = _ui.AddElement(new Hovering());
            var pointer = _ui.AddElement(new PointedAt());
            // Answering NotHandledPreventFurther to being pointed at keeps this model from being
            // hovered.
            pointer.Under = Add(new Hoverable { Reply = _ => UIResult.NotHandledPreventFurther });

            EngineHost.RunFrame();

            Assert.Null(hovering.Hovered);
        }

        [Fact]
        public void DragBeginsAfterItsHoldTimeAndEndsWithTheRelease()
        {
            var dragging = _ui.AddElement(new Dragging());
            var dragged = Add(new Handler());
            EngineHost.RunFrame();

            // As the map's drags: held for 0.12 s (the frame loop's time goes 1/60 s a frame).
            var drag = dragging.InitiateDrag(dragged, new UIEMouseDown { Button = 0, Position = Vector2.zero }, onlyAfterDistance: 0.12f);
            // The move comes before the drag begins, yet the first UIEDraggedTo still runs from
            // the press at zero to (6, 0).
            dragging.DragTo(new Vector2(6, 0));
            // At 1/60 s a frame, 3 frames is 0.05 s, short of 0.12. Five more make 8 frames, about
            // 0.133 s, which is past it.
            EngineHost.RunFrames(3);
            Assert.False(drag.HasBegun);
            EngineHost.RunFrames(5);
            Assert.True(drag.HasBegun);
            dragging.DragTo(new Vector2(6, 4));
            // Releasing button 0 ends the drag with UIEEndDrag and clears Current.
            _ui.Deliver(new UIEMouseUp { Button = 0 });

            var moves = dragged.Got.OfType<UIEDraggedTo>().Select(m => (m.PreviousPosition, m.Position)).ToArray();
            Assert.Equal(new[] { (Vector2.zero, new Vector2(6, 0)), (new Vector2(6, 0), new Vector2(6, 4)) }, moves);
            Assert.IsType<UIEEndDrag>(dragged.Got.Last());
            Assert.Null(dragging.Current);
        }

        [Fact]
        public void ClickDragBeginsWithTheReleaseAndEndsWithTheNextPress()
        {
            var dragging = _ui.AddElement(new Dragging());
            var dragged = Add(new Handler());

            // As the probe button: the probe is made when the drag begins.
            var drag = dragging.InitiateDrag(null, new UIEMouseDown { Button = 0 }, true, null, true, () => dragged);
            // dragged is given only through the last argument. The release begins the drag, and
            // the next press of the same button ends it with UIEEndDrag.
            Assert.False(drag.HasBegun);
            _ui.Deliver(new UIEMouseUp { Button = 0 });
            Assert.True(drag.HasBegun);
            _ui.Deliver(new UIEMouseDown { Button = 0 });

            Assert.IsType<UIEEndDrag>(dragged.Got.Last());
            Assert.Null(dragging.Current);
        }

        [Fact]
        public void CancelledDragTellsTheHandlerAndListeners()
        {
            var dragging = _ui.AddElement(new Dragging());
            var dragged = Add(new Handler());
            var cancelled = new List<DragInProgress>();
            dragging.ListenTo(Dragging.Events.DragCancelled, (DragInProgress d) => cancelled.Add(d));

            var drag = dragging.InitiateDrag(dragged, new UIEMouseDown { Button = 1 });
            // Cancelling before the release gives the handler one UIECancelDrag and no UIEEndDrag,
            // even after the button goes up. DragCancelled is raised with the same DragInProgress
            // that InitiateDrag returned.
            dragging.CancelDrag(dragged);
            _ui.Deliver(new UIEMouseUp { Button = 1 });

            Assert.Single(dragged.Got.OfType<UIECancelDrag>());
            Assert.Empty(dragged.Got.OfType<UIEEndDrag>());
            Assert.Equal(new[] { drag }, cancelled);
            Assert.Null(dragging.Current);
        }
    }
}
