/*
 * Turns prioritized override sets into one read-only snapshot of UI and game rules: each string
 * key maps to the values that every override gave it, in the order the overrides were applied.
 * ApplyAll builds a new snapshot from a sequence of GameStateOverrides. The typed getters then
 * read agreed keys, such as "layer.X.visible" or "prevent.X". Single-valued lookups take the last
 * value stored for a key and fall back to a default when none exists. UI handlers are the
 * exception: every stored handler is tried in order until one responds. The StateStack's current
 * snapshot is exposed through Current.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Meve.Extensions;
using Meve.Worlds.Events;
using Meve.Worlds.Services;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Slipways.General;
using Slipways.General.Audio;
using Slipways.General.Canvases;
using Slipways.General.Cursors;
using Slipways.General.InputMethods;
using Slipways.Main.Commands;
using Slipways.Main.Empires.HUDs;
using Slipways.Main.States.Interactions;
using Slipways.Main.Things.Nodes.Views;
using UnityEngine;
using UnityEngine.Audio;

namespace Slipways.Main.States
{
    public class GameState
    {
        /// <summary>
        /// Returned by CursorState whenever no override has set "cursor.state".
        /// </summary>
        public static readonly CursorState DefaultCursorState = new(MouseCursor.DefaultArrow, obeyHover: true);

        public static class Events
        {
            /// <summary>
            /// StateStack raises this with the new snapshot after each rebuild, and
            /// RespectInteractionLayers caches that snapshot.
            /// </summary>
            public static readonly Event<GameState> GlobalStateChanged = new(nameof(GlobalStateChanged));
            /// <summary>
            /// GameStateLimiter raises this when it is toggled, and StateStack rebuilds in
            /// response.
            /// </summary>
            public static readonly Event<IStateSource> StateSourceChanged = new(nameof(StateSourceChanged));
            public static readonly Event<Meve.Worlds.Models.Model> UIDismissed = new(nameof(UIDismissed));
            public static readonly Event<Meve.Worlds.Models.Model> TooltipsDismissed = new(nameof(TooltipsDismissed));
        }

        /// <summary>
        /// Values are appended in override order, so index 0 comes from the first override applied
        /// and the last index from the last one.
        /// </summary>
        Dictionary<string, List<object>> PropLists { get; }

        public GameState() : this(new Dictionary<string, List<object>>())
        {
        }

        GameState(Dictionary<string, List<object>> propDict)
        {
            PropLists = propDict;
        }

        public static GameState Current => G.World.Only<StateStack>().State;

        public T Get<T>(string propName, T defaultValue)
        {
            if (!PropLists.TryGetValue(propName, out var propList)) return defaultValue;
            if (propList.Count == 0) return defaultValue;
            // The last value wins. The cast assumes the stored value is a T; a value of another
            // type throws InvalidCastException.
            return (T)propList[^1];
        }

        public IEnumerable<T> GetAll<T>(string propName)
        {
            if (!PropLists.TryGetValue(propName, out var propList)) return Enumerable.Empty<T>();
            // OfType skips values that are not T, so mismatched entries are dropped instead of
            // throwing.
            return propList.OfType<T>();
        }

        /// <summary>
        /// These key strings must match the ones GameStateOverrides writes. Without an override,
        /// layers are visible and interactive, HUD parts are untucked, saving is allowed and
        /// emergency reverts are not.
        /// </summary>
        public bool LayerVisible(CanvasLayer layer) => Get($"layer.{layer}.visible", true);
        public bool LayerEnabled(InteractionLayer layer) => Get($"layer.{layer}.interactive", true);
        public bool PartTucked(HUDPart part) => Get($"hud.{part}.tucked", false);
        public bool ShouldBePrevented(PreventableAction preventable) => Get($"prevent.{preventable}", false);
        public bool SavingAllowed() => Get($"saving.allowed", true);
        public bool EmergencyRevertsAllowed() => Get($"emergency.reverts.allowed", false);
        public AudioMixerSnapshot AudioState => Get<AudioMixerSnapshot>("audio.snapshot", null);
        public CursorState CursorState => Get("cursor.state", DefaultCursorState);
        public AltPreviewSource AltPreviewSource => Get<AltPreviewSource>("alt.preview", null);

        public bool TooltipAllowed(GameObject comingFrom)
        {
            // Suppression overrides any subtree limit.
            if (Get("tooltips.suppressed", false)) return false;
            var target = Get<GameObject>("tooltips.limitedTo", null);
            if (target == null) return true;
            // Walks from comingFrom up through its parents. Tooltips are allowed when the limited
            // object is comingFrom or one of its ancestors, so a child of the target passes but a
            // sibling does not.
            for (var current = comingFrom; current; current = current.transform.parent?.gameObject)
            {
                // Exact same gameobject only for now
                if (current == target) return true;
            }

            return false;
        }

        public bool ActionTypeAllowed(string actionSpec)
        {
            var limit = Get<List<string>>("actions.limit_to_patterns", null);
            if (limit == null) return true;
            // The prefix test runs both ways, so pattern "jump/" allows "jump/abc", and spec "ju"
            // is also allowed by that pattern. An empty pattern list allows nothing; no list at
            // all allows everything.
            return limit.Any(s => actionSpec.StartsWith(s) || s.StartsWith(actionSpec));
        }

        public CommandReaction ReactToCommand(ICommand command)
        {
            var reaction = Get<Func<ICommand, CommandReaction?>>("command.reactions", null);
            if (reaction == null) return CommandReaction.Allow;
            // A reaction that yields null falls back to Allow, as does a null from the guarded
            // call.
            return G.Scripting.RunGuarded(() => reaction(command)) ?? CommandReaction.Allow;
        }

        public UIResult ReactToUIEvent(string handlerKey, UIEvent evt)
        {
            // Handlers are tried in stored order, and the first result other than Ignored is
            // returned.
            var handlers = GetAll<Func<UIEvent, UIResult>>($"ui_handler.{handlerKey}");
            foreach (var handler in handlers)
            {
                var result = handler(evt);
                if (result != UIResult.Ignored) return result;
            }

            return UIResult.Ignored;
        }

        public bool ScreenTransitionsLocked() => Get("transitions.locked", false);
        public InputMethod InputMethod => Get("input.method", InputMethod.MouseKeyboard);
        public bool GamepadNavigationHidden() => Get("gamepad.navigation.hidden", false);

        /// <summary>
        /// The result is built only from overrideStack; this instance's own props are not copied.
        /// Overrides with null props add nothing.
        /// </summary>
        public GameState ApplyAll(IEnumerable<GameStateOverrides> overrideStack)
        {
            var dict = new Dictionary<string, List<object>>();
            foreach (var overrides in overrideStack)
            {
                if (overrides.props != null)
                {
                    foreach (var kvp in overrides.props)
                    {
                        if (!dict.ContainsKey(kvp.Key)) dict[kvp.Key] = new List<object> { kvp.Value };
                        else dict[kvp.Key].Add(kvp.Value);
                    }
                }
            }

            return new GameState(dict);
        }
    }
}
