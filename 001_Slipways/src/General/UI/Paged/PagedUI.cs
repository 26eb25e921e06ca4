/*
 * Drives a list of pages through queued operations: callers enqueue reset, forward, back or close
 * ops, and the CoRun coroutine dequeues and runs them one at a time. Each op animates the current
 * page's registered views out, discards them and then activates the next page. StartWith creates
 * the coroutine and RealtimePassed advances it, treating each yielded float as a delay measured in
 * the same units as dt. Mounted page views register into a set of current-page objects that every
 * transition discards. When the queue is empty and the index has moved off the pages in either
 * direction, the coroutine ends and discards this UI.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NaughtyAttributes;
using Slipways.General.Localizations;
using Slipways.General.UI.Paged.Decorations;
using Slipways.Main.States;
using Slipways.Main.States.Interactions;
using Slipways.Menus.TechnicalPages;
using Meve.Extensions;
using UnityEngine;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Slipways.General.Timing;
using Meve.Worlds.Views;
using Slipways.General.Permissions;

#pragma warning disable 618

namespace Slipways.General.UI.Paged
{
    // ReSharper disable once InconsistentNaming

    //
    // Driving logic. Takes queued page ops, and OPTIONALLY animates, then proceeds with the op.
    //
    // Expected hierarchy:
    //   PagedUI
    //     OPTIONAL child #1: Page1 (auto-registered)
    //     OPTIONAL child #2: Page2 (auto-registered)
    //     OPTIONAL child #3: Page3 (auto-registered)
    //
    // When you call Complete - we trigger some event, and e.g. child UI components can animate out while it is happening.
    // After a brief moment we call Discard on all objects in the page, and actually proceed to the next page.
    //
    [Transient]
    public class PagedUI: Model, IModel, IRealtimeDependent, IStateSource
    {
        public static class Events
        {
            /// <summary>
            /// Both events are triggered on the page itself, so the page and anything listening to
            /// it can set up or clean up.
            /// </summary>
            public static readonly Event<IPage> PageDeactivated = new Event<IPage>("PageDeactivated");
            public static readonly Event<IPage> PageActivated = new Event<IPage>("PageActivated");
        }

        //
        // Op - simple wrappers that indicate user command to us.
        //

        public class OpReset
        {
        }
        
        public class OpMoveForward
        {
            /// <summary>
            /// Passed to TransitionViews so page views and decorations know which way to animate
            /// out.
            /// </summary>
            public PagingDirection direction = PagingDirection.Forward;
        }

        public class OpMoveBack
        {
            public PagingDirection direction = PagingDirection.Back;
        }

        public class OpClose
        {
        }
        
        /// <summary>
        /// Entries after _currentIndex are pages pushed but not yet entered; forward ops walk into
        /// them in order.
        /// </summary>
        private List<IPage> _pages = new List<IPage>();

        // Index of the current "page" (to match "activePages", represents what pages have completed, e.g. SafeZone=0)
        private int _currentIndex = -1;

        // The queue of user commands...
        private Queue<object> _queuedOps = new Queue<object>();

        // IEnumerator for UI preset. If set, we will be "ticking" it on updates whilst animating the transitions.
        private object _executingOp;
        /// <summary>
        /// Null until StartWith. Each float it yields is a wait that RealtimePassed counts down
        /// before resuming it.
        /// </summary>
        private IEnumerator<float> _running;
        /// <summary>
        /// Can go negative, so the time overshooting one wait is subtracted from the next.
        /// </summary>
        private float _remainingDelay;

        /// <summary>
        /// Filled by Register and emptied by DiscardViews at each transition.
        /// </summary>
        private HashSet<object> _currentPageObjects = new HashSet<object>();        // view/model

        /// <summary>
        /// Each time a page is entered going forward, it is handed the first breadcrumb and decides
        /// whether to consume it, skip itself, or both.
        /// </summary>
        public IList<string> Breadcrumbs = new List<string>();

        public IReadOnlyList<IPage> Pages => _pages;
        public IPage CurrentPage
        {
            get
            {
                // Null before the first forward op (index -1) and once the index has moved past
                // the last page or back below the first.
                if (_currentIndex < 0 || _currentIndex >= _pages.Count)
                {
                    return null;
                }

                return _pages[_currentIndex];
            }
        }
        /// <summary>
        /// Null until SetupDecorations has added the element.
        /// </summary>
        private PageDecorations Decorations => TryGetElement<PageDecorations>();

        // Props management
        private Dictionary<string, object> _props = new Dictionary<string, object>();
        
        public PagedUI(IEnumerable<string> breadcrumbs = null)
        {
            if (breadcrumbs != null)
            {
                Breadcrumbs.AddRange(breadcrumbs);
            }
        }

        /// <summary>
        /// Any IPageView matched by the selector is registered on mount, so the next transition
        /// animates it out and discards it.
        /// </summary>
        protected override void OnInitialize()
        {
            // Pages need to auto-register themselves as we discard and create new objects in selected/active pages
            World.EventSystem.ListenTo(
                EventSelector.ThingsOfType<IPageView>(),
                Meve.Worlds.Views.View.Events.AfterViewMounted,
                this, 
                (Meve.Worlds.Views.View v) =>
                {
                    RegisterView((IPageView) v);
                });
        }

        /// <summary>
        /// Discarding this UI discards every page that is still live, including upcoming pages that
        /// were never entered.
        /// </summary>
        protected override void OnDiscard()
        {
            foreach (var page in _pages)
            {
                if (!page.WasDiscarded)
                {
                    page.Discard();
                }
            }
        }

        private IEnumerator<float> CoRun()
        {
            // Keeps running while there is work queued or a page is shown; once both are false, it
            // falls through to Discard.
            while (_queuedOps.Count > 0 || CurrentPage != null)
            {
                while (_queuedOps.Count > 0)
                {
                    var op = _queuedOps.Dequeue();
                
                    // _executingOp feeds IsTransitioning and DesiredGameState, and the event lets
                    // game state re-read them.
                    _executingOp = op;
                    this.Trigger(GameState.Events.StateSourceChanged, this);

                    try
                    {
                        switch (op)
                        {
                            case OpReset reset:
                            {
                                CurrentPage?.Reset();
                                TriggerChange();
                                break;
                            }

                            case OpMoveForward forward:
                            {
                                // A non-null result from Complete blocks the move. Before the
                                // first page, CurrentPage is null, so the null-conditional also
                                // yields null and the first forward op proceeds.
                                if (CurrentPage?.Complete() == null)
                                {
                                    // Ok complete can animate.
                                    var animDelay = TransitionViews(forward.direction);

                                    // The wait is the longer of the view animations and the page's
                                    // own delay; for example, views needing 0.3 and a page delay
                                    // of 0.5 give a wait of 0.5.
                                    animDelay = Mathf.Max(animDelay, CurrentPage?.Delay() ?? 0.0f);
                                    if (animDelay > 0)
                                    {
                                        yield return animDelay;
                                    }

                                    DiscardViews();

                                    CurrentPage?.Trigger(Events.PageDeactivated, CurrentPage);   // --> custom callback to page so it can properly clean up
                                    
                                    // This can step past the last page, leaving CurrentPage null
                                    // and letting the loop end once the queue is empty.
                                    _currentIndex++;

                                    var breadcrumbSkipped = false;
                                    if (Breadcrumbs.Count > 0)
                                    {
                                        // With no current page, the result is 0, so no flags are
                                        // set.
                                        var result = CurrentPage?.FeedBreadcrumb(Breadcrumbs[0]) ?? 0;
                                        if (result.HasFlag(BreadcrumbResult.Consume))
                                        {
                                            Breadcrumbs.PopFirst();
                                        }

                                        breadcrumbSkipped = result.HasFlag(BreadcrumbResult.SkipPage);
                                    }

                                    if (!breadcrumbSkipped)
                                    {
                                        CurrentPage?.Begin();       // --> bridge to custom callback so page can spawn stuff on itself maybe
                                        CurrentPage?.MoveIn();      // --> careful - kind of conflicts with the built in default animations, subscribe on top?
                                        CurrentPage?.Trigger(Events.PageActivated, CurrentPage);
                                    }

                                    // A skipped page enqueues another forward op, which this drain
                                    // loop runs straight away; the skipped page gets no Begin or
                                    // PageActivated.
                                    if (breadcrumbSkipped || CurrentPage?.IsAutoSkipped == true)
                                    {
                                        CompleteAndGoForward();
                                    }
                                }
                                else
                                {
                                    // The index is left unchanged and the page stays active.
                                    Debug.Log($"Page at index {_currentIndex} does not support completing.");
                                }

                                TriggerChange();
                                break;
                            }

                            case OpMoveBack back:
                            {
                                // BackOut's result decides whether the page being left, and every
                                // page after it, is dropped from the list once the animation is
                                // done.
                                CurrentPage?.Reset();
                                
                                // I think the logic is.. let back animate out - and whether or not we BackOut decides if we drop this page or not?
                                var shouldDropThis = CurrentPage?.BackOut() ?? false;
                                        
                                var animDelay = TransitionViews(back.direction);    // back = direction of CurrentIndex-- motion
                                animDelay = Mathf.Max(animDelay, CurrentPage?.Delay() ?? 0.0f);
                                if (animDelay > 0)
                                {
                                    yield return animDelay;
                                }

                                DiscardViews();
                                CurrentPage?.Trigger(Events.PageDeactivated, CurrentPage);   // --> custom callback to page so it can properly clean up
                                
                                // ok "Back" leads us to the previous page.
                                if (shouldDropThis)
                                {
                                    // Happens before the decrement, so _currentIndex still points
                                    // at the page being left.
                                    DropFromCurrentToEnd();
                                }
                                // Backing out of the first page reaches -1, which ends the
                                // coroutine and discards this UI once the queue is empty.
                                _currentIndex--;

                                CurrentPage?.Begin();
                                CurrentPage?.Trigger(Events.PageActivated, CurrentPage);

                                // An auto-skipped earlier page is passed over by queuing one more
                                // back op.
                                if (CurrentPage?.IsAutoSkipped == true)
                                {
                                    ResetAndGoBack();
                                }
                                
                                TriggerChange();
                                break;
                            }
                            
                            case OpClose close:
                            {
                                // Unlike back, BackOut's result is ignored and no pages are
                                // dropped.
                                CurrentPage?.Reset();
                                CurrentPage?.BackOut();
                                        
                                var animDelay = TransitionViews(PagingDirection.Back);    // back = direction of CurrentIndex-- motion
                                animDelay = Mathf.Max(animDelay, CurrentPage?.Delay() ?? 0.0f);
                                if (animDelay > 0)
                                {
                                    yield return animDelay;
                                }

                                DiscardViews();
                                CurrentPage?.Trigger(Events.PageDeactivated, CurrentPage);   // --> custom callback to page so it can properly clean up

                                // Resets each earlier page while walking down to -1, which makes
                                // CurrentPage null so the coroutine ends and discards this UI.
                                while (_currentIndex > -1)
                                {
                                    _currentIndex--;
                                    CurrentPage?.Reset();
                                }
                                break;
                            }
                        }
                    }
                    finally
                    {
                        // Runs even when a page callback throws or the coroutine is disposed
                        // mid-op, so the UI never stays marked as transitioning.
                        _executingOp = null;
                        this.Trigger(GameState.Events.StateSourceChanged, this);
                    }
                }
                
                // Nothing else to do - yield empty so remainder can proceed while list of things to do is empty.
                yield return 0;
            }

            // Reached only when no ops are queued and no page is current.
            Discard();
        }

        public void RealtimePassed(float dt)
        {
            // Nothing runs before StartWith.
            if (_running == null)
            {
                return;
            }

            // Example: a wait of 0.5 with ticks of 0.2 goes 0.5, 0.3, 0.1, -0.1, and the coroutine
            // resumes on the following tick. If it then yields 0.5 again, the remaining wait
            // becomes 0.4.
            if (_remainingDelay > 0)
            {
                _remainingDelay -= dt;
                return;
            }

            // After the coroutine finishes, MoveNext returns false and the remaining delay is left
            // unchanged.
            if (_running.MoveNext())
            {
                _remainingDelay += _running.Current;
            }
        }

        /// <summary>
        /// Steps the coroutine once and ignores delays. Queued ops run until one yields a positive
        /// wait or the queue empties, then this throws if the index still points inside the page
        /// list.
        /// </summary>
        public void ProceedToEnd()
        {
            if (_running == null)
            {
                throw new InvalidOperationException("The UI has not been started yet, can't proceed.");
            }
            
            _running.MoveNext();
            
            if (_currentIndex < _pages.Count)
            {
                throw new InvalidOperationException("ProceedToEnd() didn't make it to the end - was there an interactive page in the flow?");
            }
        }

        /// <summary>
        /// True before the first page is entered and while on the first page.
        /// </summary>
        public bool IsAtBeginning => _currentIndex <= 0;
        
        /// <summary>
        /// Clears the list and pushes the page, which queues the first forward op. The coroutine is
        /// only created afterwards, so that op runs on the first RealtimePassed tick.
        /// </summary>
        public void StartWith(IPage page)
        {
            if (_currentIndex != -1)
            {
                throw new InvalidOperationException("This PagedUI is already started.");
            }
            
            _pages.Clear();
            
            PushAndGoTo(page);
            
            _running = CoRun();
        }

        /// <summary>
        /// Appends without moving; the page is added to the World only if it is not already
        /// initialized.
        /// </summary>
        public void Push(IPage page)
        {
            page.PagedUI = this;
            if (!page.IsFullyInitialized)
            {
                World.Add(page);
            }
            _pages.Add(page);
        }

        public void PushAndGoTo(string packageName, string flow)
        {
            PushAndGoTo(new PageScriptedFlow(packageName, flow));
        }
        
        /// <summary>
        /// Keeps pages up to the current one and removes later ones from the list without
        /// discarding them. For example, at index 1 of 4 pages, indices 2 and 3 are removed and the
        /// new flow is pushed at index 2.
        /// </summary>
        public void InterruptAndGoTo(string packageName, string flow)
        {
            var targetCount = _currentIndex + 1;
            _pages.RemoveRange(targetCount, _pages.Count - targetCount);
            PushAndGoTo(new PageScriptedFlow(packageName, flow));
        }
        
        public void PushAndGoTo(string pageExpression)
        {
            PageScriptedInteraction page = new PageScriptedInteraction(pageExpression);
            PushAndGoTo(page);
        }
        
        public void PushAndGoTo(IPage page)
        {
            // The current page must be the last one; an unstarted UI passes, since -1 equals an
            // empty list's count minus one.
            if (_currentIndex != _pages.Count - 1)
            {
                throw new InvalidOperationException("PushAndGoTo() can only be used by the last page.");
            }
            
            Push(page);

            // While a forward op is executing, the page is only appended; at any other time,
            // including during back, reset or close ops, a forward op is queued as well.
            if (_executingOp is not OpMoveForward)
            {
                CompleteAndGoForward();
            }
        }
        
        public void ResetAndGoBack()
        {
            Enqueue(new OpMoveBack());
        }

        public void CompleteAndGoForward()
        {
            Enqueue(new OpMoveForward());
        }

        public void ResetCurrent()
        {
            Enqueue(new OpReset());
        }

        public void Close()
        {
            Enqueue(new OpClose());
        }

        /// <summary>
        /// Ops only run when the coroutine is ticked; the event lets game state re-read
        /// DesiredGameState straight away.
        /// </summary>
        private void Enqueue(object op)
        {
            _queuedOps.Enqueue(op);
            
            this.Trigger(GameState.Events.StateSourceChanged, this);
        }

        public void Register(IEventSource obj)
        {
            _currentPageObjects.Add(obj);
        }
        
        public void RegisterView(IView view)
        {
            Register(view);
        }
        
        public void SetupDecorations(Func<string, IPageDecoration> factory)
        {
            AddElement(new PageDecorations(factory));   // REPLACE previous, if we set it up
        }
        
        /// <summary>
        /// Returns null when decorations were never set up.
        /// </summary>
        public IPageDecoration Decoration(string id)
        {
            return Decorations?.Get(id);
        }
        

        /// <summary>
        /// Order -1000 against 1000 on the forward button places back before forward.
        /// </summary>
        public PageBarButton BackButton()
        {
            return new PageBarButton
            {
                Callback = ResetAndGoBack,
                Order = -1000,
                Label = Localization.LS("menus.navigation.back", "Back"),
                PadButton = 1
            };
        }

        public PageBarButton ForwardButton(string label, Permission? permission = null)
        {
            return new PageBarButton
            {
                Callback = CompleteAndGoForward,
                Order = 1000,
                IsRightAligned = true,
                Label = label,
                PadButton = 7,
                Available = permission ?? Permission.Yes()
            };
        }
        

        /// <summary>
        /// A missing name throws KeyNotFoundException, and a stored value of another type throws
        /// InvalidCastException.
        /// </summary>
        public T Prop<T>(string propName)
        {
            return (T) _props[propName];
        }
        
        public void SetProp<T>(string propName, T value)
        {
            _props[propName] = value;
        }

        /// <summary>
        /// The list is copied before removal so the removed pages can still be discarded. For
        /// example, at index 2 of 5 pages, pages 2, 3 and 4 are removed and discarded.
        /// </summary>
        private void DropFromCurrentToEnd()
        {
            var dropped = _pages.Skip(_currentIndex).ToList();
            _pages.RemoveRange(_currentIndex, _pages.Count - _currentIndex);
            dropped.ForEach(page => page.Discard());
        }

        /// <summary>
        /// Hides auto-hiding decorations and returns the longest closing animation among the
        /// registered page views.
        /// </summary>
        private float TransitionViews(PagingDirection direction)
        {
            Decorations?.Transition(direction);

            float delay = 0;

            if (_currentPageObjects.Count > 0)
            {
                // Append(0) keeps Max from throwing when the set holds no IPageView, and keeps the
                // result at least zero.
                delay = _currentPageObjects.OfType<IPageView>().Select(pv => pv.AnimateClosing(direction)).Append(0).Max();
            }
            
            return delay;
        }

        private void DiscardViews()
        {
            // Both arrays are taken before any discard runs, so the set is not enumerated while
            // discards happen.
            var views = _currentPageObjects.OfType<IView>().ToArray();
            var models = _currentPageObjects.OfType<IModel>().ToArray();
            foreach (var view in views)
            {
                view.DiscardIfNeeded();
            }

            foreach (var model in models)
            {
                if (!model.WasDiscarded)
                {
                    model.Discard();        // might discard children - precludes a need for discarding views, really; so we'll still double-discard sometimes, be careful!
                }
            }
            
            _currentPageObjects.Clear();
        }

        public bool IsTransitioning => _executingOp != null;

        /// <summary>
        /// While idle, only the base override applies. While an op runs or waits in the queue,
        /// gamepad navigation is hidden, all actions are disabled and the dialogs layer is
        /// disabled.
        /// </summary>
        public GameStateOverrides DesiredGameState()
        {
            if (_executingOp == null && _queuedOps.Count == 0)
            {
                return GameStateOverrides.Make(50);
            }
            
            return GameStateOverrides.Make(50).HideGamepadNavigation().DisableAllActions().Disable(InteractionLayer.Dialogs);
        }
    }
}
