using System;
using System.Collections.Generic;
using System.Linq;
using Meve.Collections;
using Meve.Extensions;
using Meve.Utilities;
using Meve.Worlds.Attributes;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.Views;
using Slipways.General.Canvases;
using Slipways.General.Gamepads;
using Slipways.General.Gamepads.Hints;
using Slipways.General.Gamepads.Inputs;
using Slipways.General.Gamepads.Views;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.Main.States;
using UnityEngine;

namespace Slipways.General.Gamepads
{
    [Transient]
    [SpawnsView(typeof(VPadNavGroupCursor))]
    public class PadNavGroup : PadAware
    {
        /// <summary>
        /// Being a stack member lets this group take part in the PadStack. Navigation moves the
        /// selection, and the right stick scrolls the current scroller.
        /// </summary>
        private PadNavGroup() : base()
        {
            _stackMember = true;
            
            Navigation()
                .Do(ReactToNavigation);

            this.Stick(1)
                .SmartHint(ScrollerHint)
                .Handle(PerformPadScrolling);
        }

        public static PadNavGroup Setup(IView owner, Action<PadNavGroup> setup) =>
            PadAware.SetupModel(owner, new PadNavGroup(), setup);

        public static PadNavGroup Setup(IModel owner, Action<PadNavGroup> setup) =>
            PadAware.SetupModel(owner, new PadNavGroup(), setup);

        public IReadOnlyList<IPadAware> Items => Children;
        
        public bool IsActive => _active.Value;
        
        public IPadAware? Selected { get; private set; }
        
        public IPadAware? Highlighted => IsActive ? Selected : null;

        private IPadAware? _default;
        private float _scrollerPadding;

        private DefaultDict<string, BlkScroller?> _scrollerForGroup =
            new DefaultDict<string, BlkScroller?>(null);
        
        private List<NavigationRuleFn> _navRules = new List<NavigationRuleFn>();
        private Dictionary<IPadAware, string> _groupMapping = new Dictionary<IPadAware, string>();
        private Latch<bool> _active = false;
        private CanvasService _canvasSrv = null!;

        private Dictionary<IPadAware, Rect> _cachedRects = new Dictionary<IPadAware, Rect>();
        private Dictionary<IPadAware, Rect> _cachedNavRects = new Dictionary<IPadAware, Rect>();
        private int _cachedOn = -1;

        protected override void OnInitialize()
        {
            _canvasSrv = Services.Get<CanvasService>();
            
            var stack = World.Only<PadStack>();
            stack.ListenTo(Model.Events.AfterChanged, () => StackChanged(stack), this);
        }

        protected override void OnDiscard()
        {
            base.OnDiscard();

            ClearChildren();
        }

        public void AddItems(
            IEnumerable<ISupportsPad> children,
            ISupportsPad? defaultSelection = null,
            string groupName = "main")
        {
            var padAwares = 
                children
                    .Select(c => c.PadLogic)
                    .NotNull();

            var defaultPA = defaultSelection?.PadLogic;

            AddItems(padAwares, defaultPA, groupName);
        }

        public void AddItems(
            IEnumerable<IPadAware> children,
            IPadAware? defaultSelection = null,
            string groupName = "main")
        {
            foreach (var child in children)
            {
                // Children already present are skipped, so re-adding keeps the first group name
                // assigned to them.
                if (Children.Contains(child)) continue;
                
                AddChild(child);
                _groupMapping[child] = groupName;
            }

            // If no default passed in OR previously defined.. at least make sure we get *one*
            _default = _default ??
                Children.FirstOrDefault(c => c.WantsDefault) ??
                Children.FirstOrDefault();
            
            SetDefault(defaultSelection);
        }

        public void SetDefault(IPadAware? defaultItem)
        {
            // Null, or items that are not children, are ignored so the default always refers to a
            // child.
            if (defaultItem == null) return;     
            if (!Children.Contains(defaultItem)) return;
            
            _default = defaultItem;
        }
        
        public void ScanItemsFrom(HVBlockList blockList, string groupName = "main", bool reverseOrder = false) {
            ScanItemsFrom(blockList.initialContainer, groupName, reverseOrder);
        }
        
        public void ScanItemsFrom(Transform container, string groupName = "main", bool reverseOrder = false)
        {
            var list = new List<IPadAware>();
            ScanInto(list, container);

            if (reverseOrder)
            {
                list.Reverse();
            }
            
            AddItems(list, groupName: groupName);
        }

        /// <summary>
        /// Depth-first scan in transform order. A node that supports pads stops the descent unless
        /// it explicitly continues into chosen transforms. Items are added only when alive, when
        /// they have logic and an Area, and when they are at most Visible.
        /// </summary>
        private void ScanInto(List<IPadAware> children, Transform container) {
            foreach (Transform child in container)
            {
                if (child == null) continue;

                // Skip IgnoreGamepad things..
                if (child.GetComponent<ISkipPadScans>()?.SkippedWhenScanningPadAwares ?? false)
                    continue;
                
                // Look if child has an actual PadAware..
                if (child.GetComponent<ISupportsPad>() is {} supportsPad) {
                    
                    // If it has one, we include that one and not it's children
                    if (!supportsPad.WasDestroyed && supportsPad.PadLogic != null
                        && supportsPad.PadLogic.Area != null && supportsPad.ViewState <= ViewState.Active) {
                        children.Add(supportsPad.PadLogic);
                    }

                    // Ducktype away..
                    if (supportsPad is IIncludesChildrenInScan includesChildrenInScan) {
                        foreach (var includedTransform in includesChildrenInScan.ContinueFromHereWhenScanningPadAwares()) {
                            ScanInto(children, includedTransform);
                        }
                    }
                    
                } else {
                    ScanInto(children, child);    
                }
            }
        }

        public void MoveInsideScroller(BlkScroller scroller, string groupName = "main", float paddingSpace = 0)
        {
            _scrollerForGroup[groupName] = scroller;
            _scrollerPadding = paddingSpace;
        }
        
        public void NavigationRule(NavigationRuleFn navRule)
        {
            _navRules.Add(navRule);
        }

        public override void RemoveChild(IPadAware child)
        {
            // When the selected item is removed while active, selection moves to the previous
            // item, or to the next one if it was first. If no neighbour exists, selection is
            // cleared. This happens before the removal so the index is still valid.
            if (Selected == child && ModelState == ModelState.Existing) {
                // move the selection away!
                var currentIndex = Children.IndexOf(child);
                int nextIndex = (currentIndex > 0) ? currentIndex - 1 : currentIndex + 1;
                var nextSelected = (nextIndex >= 0 && nextIndex < Children.Count) ? Children[nextIndex] : null;
                Select(nextSelected, forced: true);
            }
            
            base.RemoveChild(child);
        }
        
        public IEnumerable<IPadAware> ChildrenInGroup(string groupName)
        {
            return Children.Where(c => _groupMapping[c] == groupName);
        }

        public void Select(IPadAware? aware, bool forced)
        {
            // Selecting a non-child is refused with a warning. Null is allowed and clears the
            // selection.
            if (aware != null && !Children.Contains(aware)) {
                Debug.LogWarning($"Item {aware} is not on our child list.");
                return;
            }

            var previouslySelected = Selected;
            Selected = aware;
            
            // Forced selections such as defaults, removals and stick scrolling never auto-scroll.
            // Only directional moves bring the item into view.
            if (!forced) {
                ScrollIntoViewIfNecessary();
            }
            
            TriggerChange();
            Trigger(Events.SelectionChanged, new SelectionChange
            {
                group = this,
                previouslySelected = previouslySelected,
                newlySelected = Selected,
                forcedChange = forced
            });
            
            Trigger(PadStack.Events.RefreshNeeded, this as IEventSource);
        }

        
        public void SelectDefaultIfNecessary()
        {
            if (Selected == null && _default != null) {
                Select(_default, forced: true);
            }
        }

        private void ScrollIntoViewIfNecessary()
        {
            if (Selected == null) return;

            var groupName = _groupMapping[Selected];
            var scroller = _scrollerForGroup[groupName];
            if (scroller == null) return;

            var selectedRect = RectOf(Selected);
            var hostRect = _canvasSrv.CanvasSpaceRect(scroller.scrollRect.viewport);
            
            // Both values are in canvas space, with padding added on each side. overBottom is zero
            // or positive and overTop is zero or negative. Whichever is larger in magnitude wins,
            // so an item taller than the viewport scrolls toward its larger overflow.
            float overBottom = Mathf.Max(0, selectedRect.yMax + _scrollerPadding - hostRect.yMax);
            float overTop = Mathf.Min(0, selectedRect.yMin - _scrollerPadding - hostRect.yMin);

            if (overBottom == 0 && overTop == 0) return;
            
            float toScroll = Math.Abs(overBottom) > Math.Abs(overTop) ? overBottom : overTop;
            scroller.ScrollByPixels(toScroll, animate: true);
        }

        public override UIResult Handle(UIEvent evt)
        {
            // Inactive groups, meaning those not on top of the PadStack, let every event pass
            // through untouched.
            if (!IsActive) return UIResult.Ignored;

            var input = this.InputFor(evt);
            if (input != null)
            {
                return input.Handle(evt);
            }
            else if (evt is UIPadButtonEvent) {
                // Unhandled pad buttons are stopped here so they do not reach groups lower in the
                // stack.
                return UIResult.NotHandledPreventFurther;
            } else {
                return UIResult.Ignored;
            }
        }

        public override IEnumerable<IPadAware> InterestedInSubtree(UIEvent evt)
        {
            if (!GameState.Current.GamepadNavigationHidden()) {
                // It's time to recurse!
                foreach (var child in Children) {
                    
                    foreach (var item in child.InterestedInSubtree(evt))
                    {
                        // When asking shortcuts, we return shortcuts from subgroups.
                        // But when not scanning for shortcuts, we only return global shortcuts
                        var relevantInput = item.HandledInputs.FirstOrDefault(i => i.Matches(evt));
                        if (relevantInput != null) {
                            // Non-shortcut inputs are offered only from the selected child.
                            // Shortcuts are offered from any child.
                            if (relevantInput.IsShortcut || item == Selected) {
                                yield return item;
                            }
                        }
                    }
                }
            }

            if (HandledInputs.Any(i => i.Matches(evt))) {
                yield return this;
            }
        }

        public override IEnumerable<InputHint> HintsInSubtree()
        {
            foreach (var input in HandledInputs) {
                if (input.InputHint != null) {
                    yield return input.InputHint;
                }   
            }

            if (!GameState.Current.GamepadNavigationHidden()) {
                foreach (var child in Children) {
                    
                    foreach (var item in child.HintsInSubtree())
                    {
                        if (item.Owner.IsShortcut || child == Selected) {
                            yield return item;
                        }
                    }
                }
            }
        }

        private void StackChanged(PadStack stack) {
            var newActive = stack.Top == this;
            // This reacts only when the active state actually flips. Becoming top ensures
            // something is selected.
            if (_active.WasNot(newActive)) {
                if (newActive) {
                    SelectDefaultIfNecessary();    
                }
                
                TriggerChange();
            }
        }
        
        private void ReactToNavigation(UIEPadNavigate nav) => MoveSelection(nav.Direction);

        private void ScrollerHint(PadInput pi) {
            // This lookup happens later to avoid premature team errors..
            var scroller = FindActiveScroller();
            if (scroller == null || !scroller.IsScrollable) return;

            pi.Hint("scroll", HintPriority.Scrolling, imageUrl: null);
        }
        
        private UIResult PerformPadScrolling(UIEPadStick evt) {
            // This lookup happens later to avoid premature team errors..
            var scroller = FindActiveScroller();
            if (scroller == null) return UIResult.Ignored;
            
            var yMove = evt.StickPosition.y;
            // Dead zone
            if (Mathf.Abs(yMove) < 0.1f) return UIResult.NotHandledPreventFurther;

            // Scrolling manually drops the selection so the highlight does not stay on an item
            // that is scrolled away.
            if (Selected != null) {
                Select(null, forced: true);
            }

            // This scales with frame time so the speed is in pixels per second. For example, full
            // deflection at a speed of 600 and 60fps gives 10px per frame.
            var px = yMove * scroller.gamepadScrollSpeed * Time.deltaTime;
            scroller.ScrollByPixels(px, animate: false);
            
            return UIResult.Handled;
        }

        private BlkScroller? FindActiveScroller() {
            // With nothing selected, the "main" group's scroller is used.
            string? groupName = Selected != null ? _groupMapping[Selected] : "main";
            if (groupName == null) return null;
            return _scrollerForGroup[groupName];
        }

        private void MoveSelection(Vector2 direction) {
            if (Children.Count == 0) return;

            // The first directional press only selects the default and does not move.
            if (Selected == null) {
                SelectDefaultIfNecessary();
                return;
            }

            var children = Children;
            IPadAware? nextInLine = null;
            // Custom rules are tried in the order they were added, and the first non-null result
            // wins. The geometric search runs only if every rule returns null.
            foreach (var navRule in _navRules) {
                nextInLine = navRule(Selected, children, direction);
                if (nextInLine != null) break;
            }

            if (nextInLine == null) {
                nextInLine = 
                    children
                        .Where(c => c != Selected)
                        .Where(c => c.Owner is not IView view || view.gameObject.activeInHierarchy)
                        .MinByOrDefault(c => EffectiveDistance(Selected, c, direction));

                // If the best effective distance we can think of is bogus, then just do nothing
                if (nextInLine != null && EffectiveDistance(Selected, nextInLine, direction) >= float.MaxValue) {
                    nextInLine = null;
                }
            }

            if (nextInLine != null) {
                Select(nextInLine, false);
            }
        }

        /// <summary>
        /// Scores how good a jump from fromPA to toPA is when moving in direction; lower is better
        /// and float.MaxValue means "not reachable this way". It uses nav rects, not plain rects.
        /// </summary>
        private float EffectiveDistance(IPadAware fromPA, IPadAware toPA, Vector2 direction)
        {
            var from = NavRectOf(fromPA);
            var to = NavRectOf(toPA);
            
            // This takes the offset between matching reference points (centres and corners) that
            // has the smallest squared length, so a big rect next to a small one is judged by its
            // nearest matching points.
            var smallestDifference =
                ConsideredPositions
                    .Select(p => PosInRect(to, p) - PosInRect(from, p))
                    .MinBy(diff => diff.sqrMagnitude);
            
            // A dot product under 0.1 against the unit offset means the target lies roughly
            // sideways or behind. For example, an offset of (10, 100) moving right gives about
            // 0.0995, so it is rejected.
            if (Vector2.Dot(smallestDifference.normalized, direction) < 0.1f) {
                // filter out directions that are too far away
                return float.MaxValue;
            }
            
            var advance = Vector2.Dot(smallestDifference, direction);
            var effectiveDistance = advance;
            var axis = AxisForDir(direction);
            
            var (overlap, perfectLineup, acrossMovement) = RectProjectionOverlapAlong(from, to, axis);
            
            NavDebug($"{fromPA}->{toPA}: along {advance}, across {acrossMovement}");
            
            if (!perfectLineup) {
                // Partial overlap across the move axis multiplies the distance by 10 - 9 *
                // overlap. No overlap gives x10 and half overlap gives x5.5. Full overlap only
                // reaches x1 when one side is fully contained without the other.
                var modifier = 10 - 9 * overlap;
                effectiveDistance *= modifier;
                
                NavDebug($"Overlap penalty: {modifier} from {overlap}");
                
            } else {
                NavDebug($"Perfect lineup!");
                // A perfect lineup means each rect's span across the move axis lies inside the
                // other's, so both spans are equal. Such a target is favoured by halving its
                // distance.
                effectiveDistance *= 0.5f;
            }
            
            // If you're moving more with the errant axis than with the movement axis, we penalize harder.
            if (acrossMovement > advance * 0.5f)
            {
                // Here acrossMovement is the dead-centre gap from RectProjectionOverlapAlong. For
                // example, advance 100 with a gap of 80 gives factor 0.3, so the distance is
                // multiplied by 1.9.
                var factor = acrossMovement / advance - 0.5f;
                effectiveDistance *= 1 + factor * 3;
                NavDebug($"Across movement penalty: {1 + factor * 3}");
            }
            
            // Only move containers if you really can't stay within your NavGroup!
            if (_groupMapping[fromPA] != _groupMapping[toPA] && !perfectLineup) {
                NavDebug($"Different groups penalty: x15");
                effectiveDistance *= 15;
            }
            
            NavDebug($"{fromPA}->{toPA}: {effectiveDistance}");
            
            return effectiveDistance;
        }

        private enum MoveAxis {
            Vertical = 0,
            Horizontal = 1
        }
        
        /// <summary>
        /// Diagonal input of 0.5 or more on x counts as horizontal movement.
        /// </summary>
        private MoveAxis AxisForDir(Vector2 dir) => Mathf.Abs(dir.x) >= 0.5f ? MoveAxis.Horizontal : MoveAxis.Vertical;

        /// <summary>
        /// Projects both rects onto the axis across the movement. It returns the larger fraction of
        /// either span that overlaps the other, whether both overlap fully, and the gap between the
        /// nearer edges scaled down by that overlap.
        /// </summary>
        private (float, bool, float) RectProjectionOverlapAlong(Rect a, Rect b, MoveAxis axis) {
            var aMin = axis == MoveAxis.Vertical ? a.xMin : a.yMin;
            var bMin = axis == MoveAxis.Vertical ? b.xMin : b.yMin;
            var aMax = axis == MoveAxis.Vertical ? a.xMax : a.yMax;
            var bMax = axis == MoveAxis.Vertical ? b.xMax : b.yMax;
            
            var effAw = Mathf.Clamp(aMin, bMin, bMax);
            var effAe = Mathf.Clamp(aMax, bMin, bMax);
            // Zero-width spans count as having no overlap, which avoids dividing by zero.
            var acrossA = aMin < aMax ? (effAe - effAw) / (aMax - aMin) : 0f;

            var effBw = Mathf.Clamp(bMin, aMin, aMax);
            var effBe = Mathf.Clamp(bMax, aMin, aMax);
            var acrossB = bMin < bMax ? (effBe - effBw) / (bMax - bMin) : 0f;
       
            var acrossMovement = Mathf.Max(acrossA, acrossB);

            var deadCenter = Mathf.Min(Mathf.Abs(effAw - effBe), Mathf.Abs(effBw - effAe));
            deadCenter = deadCenter * (1f - acrossMovement);
            
            return (acrossMovement, acrossA >= 1f && acrossB >= 1f, deadCenter);
        }

        // Basically where the center would be when the rect is deformed
        private Vector2 PosInRect(Rect rect, Vector2 normalizedCoords) {
            var coords = normalizedCoords;
            return new Vector2(rect.xMin + rect.width * coords.x, rect.yMin + rect.height * coords.y);
        }

        private void NavDebug(string s) {
        }

        public Rect NavRectOf(IPadAware pa)
        {
            CacheMeasurementsIfNeeded(pa);
            return _cachedNavRects[pa];
        }

        public Rect RectOf(IPadAware pa)
        {
            CacheMeasurementsIfNeeded(pa);
            return _cachedRects[pa];
        }
        
        // Used as reference points to calculate direction and to  compute the effective distance.
        // By using corners, we check if said corners are notionally closer together on the distance direction.
        // By using the center, we focus on centers being closer together.
        // By using the corners on both sides of the movement direction, we play it safe.
        private static readonly Vector2[] ConsideredPositions = {
            new Vector2(0.5f, 0.5f),
            new Vector2(0f, 0f),
            new Vector2(1f, 1f),
            new Vector2(0f, 1f),
            new Vector2(1f, 0f)
        };

        /// <summary>
        /// Measurements are cached for one frame only. The first call in a new frame clears both
        /// caches, so layout changes between frames are always picked up.
        /// </summary>
        private void CacheMeasurementsIfNeeded(IPadAware pa) {
            if (_cachedOn != Time.frameCount) {
                _cachedRects.Clear();
                _cachedNavRects.Clear();
                _cachedOn = Time.frameCount;
            }

            if (_cachedRects.ContainsKey(pa)) return;

            var area = pa.Area;
            var navArea = pa.NavArea;
            
            // Not sure if this is possible..
            if (area is RectTransform areaRect) {
                
                var rect = _canvasSrv.CanvasSpaceRect(areaRect);
                _cachedRects[pa] = rect;

                // A separate NavArea is measured only when it differs from Area. Otherwise the nav
                // rect is the same as the visible rect.
                if (navArea is RectTransform navAreaRect && navAreaRect != areaRect) {
                    var navRect = _canvasSrv.CanvasSpaceRect(navAreaRect);
                    _cachedNavRects[pa] = navRect;
                } else {
                    _cachedNavRects[pa] = rect;
                }
            } else {
                // Every item must have a RectTransform Area. If it does not, any distance or
                // scroll calculation involving it throws.
                throw new InvalidOperationException($"This IPadAware: {pa} does not have a RectTransform, so it can't participate in a NavGroup");
            }
        }

        #region Events
        
        public class SelectionChange
        {
            public PadNavGroup group;
            public IPadAware? previouslySelected;
            public IPadAware? newlySelected;
            public bool forcedChange;
        }
        
        public static class Events
        {
            public readonly static Event<SelectionChange> 
                SelectionChanged = new Event<SelectionChange>("SelectionChanged");
        }
        
        #endregion

        public delegate IPadAware? NavigationRuleFn(
            IPadAware from,
            IReadOnlyList<IPadAware> candidates,
            Vector2 direction);
    }
}
