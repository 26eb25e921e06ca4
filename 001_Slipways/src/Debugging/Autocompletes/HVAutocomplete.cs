/*
 * Command-palette popup. It shows a prompt at the mouse, filters a list of named actions as the
 * user types, and lists up to 12 matches as buttons. An empty query or one ending in a colon
 * browses by category: the text after the query up to the next colon becomes a category entry.
 * Choosing a category types it back into the field for drilling down. Any other query matches
 * actions containing every space-separated fragment. Enter runs the first match, and Escape or a
 * dismissal outside closes the popup. Outside the editor, opening it also sets a "tweaks" flag on
 * the game governor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Slipways.General.Canvases;
using Slipways.General.Features;
using Slipways.General.UI.DumbElements;
using Slipways.Main.States.Interactions;
using Meve;
using Meve.Extensions;
using Meve.Utilities;
using Meve.Worlds.Attributes;
using Meve.Worlds.Events;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.UI.Sources;
using Meve.Worlds.Views;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.Debugging.Autocompletes
{
    [UsesPrefab("UI/HVAutocomplete")]
    public class HVAutocomplete : HeadlessView, IGlobalKeyHandler
    {
        public TMP_Text promptText;
        public TMP_InputField inputField;
        public RectTransform completionBox;
        public GameObject completionTemplate;

        private AutocompleteAction? _currentAction;
        private List<AutocompleteAction> _actions;

        public static HVAutocomplete Spawn(ViewSystem views, string prompt, IEnumerable<AutocompleteAction> actions)
        {
            var it = views.SpawnHeadless<HVAutocomplete>();
            it.Setup(prompt, actions);
            return it;
        }

        public override Transform DetermineHost() =>
            Services.Get<CanvasService>().Layer(CanvasLayer.HUD);

        private void Setup(string prompt, IEnumerable<AutocompleteAction> actions)
        {
            _actions = actions.ToList();

            // The blocker discards this popup on a default dismissal. The listener below discards
            // the blocker when the popup goes, so neither one outlives the other.
            var blocker = HVModalBlocker.Spawn(
                ViewSystem, (RectTransform) transform.parent, GetComponent<RectTransform>(),
                _ => { Discard(); return true; },
                HVModalBlocker.EventTypes.DefaultDismissal,
                HVModalBlocker.EventTypes.None
            );
            ListenTo(View.Events.AfterViewDiscarded, () => blocker.Discard());

            {
                promptText.text = prompt;
                // Mouse position converted into canvas space, so the popup opens under the cursor.
                var pos = Services.Get<CanvasService>().ScreenPointToCanvasSpace(Input.mousePosition);
                GetComponent<RectTransform>().anchoredPosition = pos;
            }

            if (!FeatureFlags.InEditor)
            {
                // Records in the governor's custom data that tweaks were opened. Editor sessions
                // skip this.
                World.Only<Toplevel.Governing.IGameGovernor>().CustomData.Set("tweaks", true);
            }

            // The field starts empty and read-only; the first key down in Handle makes it
            // editable.
            inputField.readOnly = true;
            inputField.text = "";
            // Clearing the selection first makes the reselect apply focus to the field again.
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(inputField.gameObject);
        }

        private IEnumerable<string> GetMatchingActions(string query)
        {
            query = (query ?? "").Trim();
            // With actions "map: reveal", "map: zoom" and "quit", an empty query yields "map:" and
            // "quit". The query "map:" then yields "map: reveal" and "map: zoom".
            if (query == "" || query.EndsWith(":")) return PrefixPropositions(query);
            var fragments = query.Split(' ');
            // Matching is case-sensitive substring search in any order, so "rev map" also finds
            // "map: reveal". Empty fragments from double spaces match everything.
            return _actions
                .Where(a => fragments.All(fragment => a.Text.Contains(fragment)))
                .Select(a => a.Text);
        }

        private IEnumerable<string> PrefixPropositions(string query)
        {
            query = query.Trim();

            // The set holds each category once, however many actions share it.
            var categories = new HashSet<string>();
            var matching = new List<string>();

            int queryLength = query.Length;

            foreach (var action in _actions)
            {
                var actionText = action.Text;

                if (actionText.StartsWith(query))
                {
                    string postfix = actionText.Substring(queryLength);

                    int colonLocation = postfix.IndexOf(':');
                    if (colonLocation >= 0)
                    {
                        string category = postfix.Substring(0, colonLocation);
                        categories.Add(category);
                    }
                    else
                    {
                        matching.Add(actionText);
                    }
                }
            }

            // Category entries come before direct matches. For the query "" and category "map",
            // the entry is " map:" trimmed to "map:".
            return categories.Select(c => (query + " " + c.Trim() + ":").Trim())
                .Concat(matching);
        }

        private void PerformAction(string action)
        {
            // Category entries end in ':'. Choosing one writes it back with a trailing space, so
            // the next Update re-filters on it, and the caret is placed at the end.
            if (action.EndsWith(":"))
            {
                inputField.onFocusSelectAll = false;
                inputField.text = action + " ";
                UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
                UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(inputField.gameObject);
                inputField.MoveToEndOfLine(false, false);
            }
            else
            {
                // Action texts come from _actions, so a match exists; when two actions share a
                // text, the first runs.
                var act = _actions.First(a => a.Text == action);
                act.Action();
                Discard();
            }
        }

        private Latch<string> _input = null;
        private List<string> _matching = new List<string>();

        private void Update()
        {
            // Matches are recomputed only when the field's text has changed since the last check.
            if (_input.WasNot(inputField.text))
            {
                _matching = GetMatchingActions(_input.Value).ToList();
                RefreshButtons();
            }
        }

        private void RefreshButtons()
        {
            completionBox.DestroyAllChildren();
            // Buttons are rebuilt from scratch on every change, and at most 12 are shown. The
            // first button is the entry that Enter runs.
            foreach (var actionText in _matching.Take(12))
            {
                var it = Instantiate(completionTemplate, completionBox);
                it.SetActive(true);
                it.GetComponentInChildren<TMP_Text>().text = actionText;
                // Each iteration captures its own actionText, so each button performs its own
                // entry.
                it.GetComponent<Button>().onClick.AddListener(() => PerformAction(actionText));
            }
        }

        /// <summary>
        /// While the popup is open every key event is reported as handled; other UI events are
        /// ignored.
        /// </summary>
        public UIResult Handle(UIEvent evt)
        {
            if (evt is UIKeyEvent)
            {
                if (evt is UIEKeyDown down)
                {
                    inputField.readOnly = false;

                    if (down.Key == KeyCode.Return ||
                        down.Key == KeyCode.KeypadEnter)
                    {
                        // Enter with no matches simply closes the popup.
                        if (_matching.Count > 0)
                        {
                            PerformAction(_matching[0]);
                        }
                        else
                        {
                            Discard();
                        }

                        return UIResult.Handled;
                    }

                    if (down.Key == KeyCode.Escape)
                    {
                        Discard();
                    }
                }

                return UIResult.Handled;
            }

            return UIResult.Ignored;
        }
    }
}
