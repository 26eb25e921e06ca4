/*
 * Builds one pad navigation group over several sources and keeps the user's selection across
 * rebuilds. Each RefreshGamepad discards the old PadNavGroup and sets up a new one. It gathers
 * navigable sources, lets each register its controls, runs the extra setup from Settings,
 * optionally binds page buttons, and then restores the earlier selection. A SelectionChanged
 * listener records the last selection the user made and its index, which ReselectPrevious uses on
 * the next rebuild. After each rebuild it raises RefreshNeeded, which makes GamepadInputHints
 * recompute its hints.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Meve.Extensions;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.Views;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.Paged;
using Slipways.Main.Scripts;

namespace Slipways.General.Gamepads.Views {
    [Meve.Worlds.Attributes.NoPrefab]
    public class HVMultiPadGroup : HeadlessView, IManagesPadNavigation {
        private Settings _settings;
        /// <summary>
        /// Last selection the user made; forced changes are ignored. The matching index is -1 when
        /// nothing was selected.
        /// </summary>
        private IPadAware _lastSelected;
        private int _lastSelectedIndex;
        private PadNavGroup _png;
        
        public static HVMultiPadGroup Spawn(
            ViewSystem views,
            Settings settings)
        {
            var view = views.SpawnHeadless<HVMultiPadGroup>();
            view.Setup(settings);
            return view;
        }
        
        private void Setup(Settings settings) {
            _settings = settings;
            RefreshGamepad();
        }
        
        public void RefreshGamepad() {
            // The previous group is discarded before a new one is set up, so only one group
            // belongs to this view at a time.
            _png?.Discard();
            _png = PadNavGroup.Setup(
                this,
                png => {
                    // Collect all selectable children from sources and collect them for the setup inline
                    List<ISupportsPadNavigation> eligibles = [];
                    // A source that supports pad navigation itself is used directly, a Model
                    // contributes each of its views that does, and any other source is skipped.
                    foreach (var src in _settings.Sources) {
                        if (src is ISupportsPadNavigation ms) eligibles.Add(ms);
                        else if (src is Model mm) eligibles.AddRange(ScanEligibleViews(mm));
                    }
                    foreach (ISupportsPadNavigation msn in eligibles) {
                        msn.SetupGamepadControls(png, this);
                    }
                    
                    // Additional setup from outside, like toggle bindings
                    _settings.AdditionalSetup?.Invoke(png, this);
                    
                    // Page bindings (BindPageNavigation)
                    if (_settings.BindPageNavigation) BindPageNavigation(png);
                    
                    // Reselect default selection
                    ReselectPrevious(png);
                }
            );
            // Attached to each new group, because the previous group was discarded along with its
            // subscription.
            _png.ListenTo<PadNavGroup.SelectionChange>(
                PadNavGroup.Events.SelectionChanged,
                WhenReselected
            );
            // The group's inputs have changed, so hint listeners such as GamepadInputHints must
            // rebuild their lists.
            Trigger(PadStack.Events.RefreshNeeded, this);
        }
        
        private void BindPageNavigation(PadNavGroup png) {
            // Page buttons are bound only when the world's PagedUI has a current page; otherwise
            // nothing is added.
            var current = World.Only<PagedUI>().CurrentPage;
            if (current == null) return;
            
            // Bind each page bar entry to its associated pad button
            foreach (var button in current.OfferedButtons.ToList()) {
                // Entries with no pad button, or that are not available, get no binding.
                if (button.PadButton is null || !button.Available) continue;
                png!.Button(button.PadButton.Value).Do(button.Callback);
            }
        }
        
        private void WhenReselected(PadNavGroup.SelectionChange evt) {
            // Check if the currently selected one is a new default/override, which
            // must be ignored for our purposes
            if (evt.forcedChange) return;
            
            // Because forced changes return early, a default applied during a rebuild cannot
            // overwrite the user's own last choice.
            _lastSelected = evt.newlySelected;
            // The index is kept as a fallback for when the same element is not found after a
            // rebuild.
            _lastSelectedIndex = _lastSelected is null ? -1 : _png!.Children.IndexOf(_lastSelected);
        }
                
        private void ReselectPrevious(PadNavGroup png) {
            IPadAware previous = _lastSelected;
            int previousIndex = _lastSelectedIndex;
            
            // First try matching by reference IDs
            if (previous?.Owner is IFindableComponent fc) {
                // Reached only when the previous owner is findable. The first child whose owner's
                // ReferenceId compares equal becomes the default, so duplicates resolve to the
                // earliest child.
                object refId = fc.ReferenceId;
                IPadAware match = png.Children.FirstOrDefault(c =>
                    c.Owner is IFindableComponent find &&
                    find.ReferenceId == refId
                );
                if (match is not null) {
                    png.SetDefault(match);
                    return;
                }
            }
            
            // If none matches, try finding the same component again
            IPadAware match1 = png.Children.FirstOrDefault(pa => pa == previous);
            if (match1 is not null) {
                png.SetDefault(match1);
                return;
            }
            
            // If no such one exists, we must look for something else in the list and use that
            if (previousIndex < 0) previousIndex = 0;
            // Clamps the old index into range: with 3 children, -1 becomes 0 and 5 becomes 2. With
            // no children the index ends at -1 and no default is set.
            if (previousIndex >= png.Children.Count) previousIndex = png.Children.Count - 1;
            if (previousIndex >= 0) png.SetDefault(png.Children[previousIndex]);
        }
        
        /// <summary>
        /// Called only with Models, as the cast requires. Yields each view in AllViews order that
        /// supports pad navigation.
        /// </summary>
        private IEnumerable<ISupportsPadNavigation> ScanEligibleViews(IModel model) {
            foreach (var v in ((Model)model).AllViews) {
                if (v is ISupportsPadNavigation psn) {
                    yield return psn;
                }
            }
        }
        
        // --- NESTED BEGIN ---
        
        // Settings class
        public class Settings {
            /// <summary>
            /// Items may be ISupportsPadNavigation instances or Models; RefreshGamepad ignores
            /// other types.
            /// </summary>
            public IList<object> Sources { get; set; } = new List<object>();
            /// <summary>
            /// Runs after the sources have set up their controls, and before page binding and
            /// reselection.
            /// </summary>
            public Action<PadNavGroup, HVMultiPadGroup> AdditionalSetup { get; set; }
            public bool BindPageNavigation { get; set; }
            
            public static Settings From(IDictionary<object, object> dict) {
                // Builds Settings from a script dictionary by filling the fields of a new instance
                // from its entries.
                return ScriptHelpers.FillFieldsFromPythonDict(new Settings(), dict, false, null, null, null);
            }
        }
        
        // --- NESTED END ---
    }
}
