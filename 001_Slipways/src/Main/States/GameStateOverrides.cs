/*
 * A fluent builder for one layer of game-state overrides: a priority plus a key-to-value map.
 * Every method writes through With and returns the same instance, so calls chain, for example
 * Make(5).Hide(layer).Disable(a, b).BlockSaving(). The keys written here are exactly the ones
 * GameState's getters read. Within one instance, a later write to a key replaces an earlier one.
 * Values from different instances are merged by GameState.ApplyAll.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Meve.Worlds.Services;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.Views;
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
    public class GameStateOverrides
    {
        /// <summary>
        /// DisableAllActions turns off these five layers only; Dialogs, for instance, stays
        /// interactive.
        /// </summary>
        static readonly InteractionLayer[] ActionLayers = {
            InteractionLayer.HUD,
            InteractionLayer.MapObjects,
            InteractionLayer.CloseUp,
            InteractionLayer.Tutorials,
            InteractionLayer.Hotkeys,
        };

        /// <summary>
        /// PreventAll blocks exactly these two actions.
        /// </summary>
        static readonly PreventableAction[] AllPreventable = {
            PreventableAction.Undo,
            PreventableAction.SkipYear,
        };

        /// <summary>
        /// StateStack sorts sources by this value, larger first, so for single-valued keys the
        /// smallest priority's value is applied last and wins.
        /// </summary>
        public int priority;
        /// <summary>
        /// Stays null until the first With call, and ApplyAll skips null maps.
        /// </summary>
        public Dictionary<string, object> props;

        public static GameStateOverrides Make(int priority) => new() { priority = priority };

        public GameStateOverrides With(string propName, object value)
        {
            props ??= new Dictionary<string, object>();
            // Overwrites any earlier value for the key, so Hide(x).Show(x) leaves the layer
            // visible.
            props[propName] = value;
            return this;
        }

        public GameStateOverrides Hide(CanvasLayer layer) => With($"layer.{layer}.visible", false);
        public GameStateOverrides Show(CanvasLayer layer) => With($"layer.{layer}.visible", true);
        public GameStateOverrides Enable(InteractionLayer layer) => With($"layer.{layer}.interactive", true);
        public GameStateOverrides Untuck(HUDPart part) => With($"hud.{part}.tucked", false);

        public GameStateOverrides Disable(params InteractionLayer[] layers)
        {
            // Calling with no layers leaves the overrides unchanged.
            foreach (var layer in layers) With($"layer.{layer}.interactive", false);
            return this;
        }

        public GameStateOverrides DisableAllActions()
        {
            foreach (var layer in ActionLayers) Disable(layer);
            return this;
        }

        public GameStateOverrides AllowEmergencyReverts()
        {
            return With("emergency.reverts.allowed", true);
        }

        public GameStateOverrides Tuck(params HUDPart[] parts)
        {
            foreach (var part in parts) With($"hud.{part}.tucked", true);
            return this;
        }

        public GameStateOverrides TuckAll()
        {
            // Covers every value the HUDPart enum defines.
            foreach (HUDPart part in Enum.GetValues(typeof(HUDPart))) Tuck(part);
            return this;
        }

        public GameStateOverrides LimitActions(IEnumerable<string> allowedPatterns)
        {
            // The patterns are copied into a list when this is called, so later changes to the
            // source do not leak in. An empty sequence makes ActionTypeAllowed reject every
            // action.
            return With("actions.limit_to_patterns", allowedPatterns.ToList());
        }

        public GameStateOverrides ReactToCommands(Func<ICommand, CommandReaction?> commandReactions)
        {
            return With("command.reactions", commandReactions);
        }

        public GameStateOverrides LockScreenTransitions()
        {
            return With($"transitions.locked", true);
        }

        public GameStateOverrides Prevent(params PreventableAction[] actions)
        {
            foreach (var action in actions) With($"prevent.{action}", true);
            return this;
        }

        public GameStateOverrides PreventAll() => Prevent(AllPreventable);

        public GameStateOverrides AltPreview(AltPreviewSource source)
        {
            return With($"alt.preview", source);
        }

        public GameStateOverrides LimitTooltips(GameObject subtree)
        {
            // A null subtree leaves any earlier limit in this instance as it was, rather than
            // clearing it.
            if (subtree == null) return this;
            return With($"tooltips.limitedTo", subtree);
        }

        public GameStateOverrides SuppressTooltips() => With("tooltips.suppressed", true);

        public GameStateOverrides HandleUIEvents(string key, Func<UIEvent, UIResult> handler)
        {
            // One handler per key per instance. Several instances using the same key each add a
            // handler, and ReactToUIEvent tries them in stack order.
            return With("ui_handler." + key, handler);
        }

        public GameStateOverrides Audio(AudioMixerSnapshot snapshot)
        {
            return With($"audio.snapshot", snapshot);
        }

        public GameStateOverrides Audio(ServiceRegistry services, string snapshotName)
        {
            // Looks the snapshot up by name through the AudioService and stores whatever
            // FindSnapshot returns.
            var snapshot = services.Get<AudioService>().FindSnapshot(snapshotName);
            return Audio(snapshot);
        }

        public GameStateOverrides InputMethod(InputMethod method) => With($"input.method", method);
        public GameStateOverrides HideGamepadNavigation() => With($"gamepad.navigation.hidden", true);
        public GameStateOverrides Cursor(CursorState cursor) => With("cursor.state", cursor);
        public GameStateOverrides BlockSaving() => With("saving.allowed", false);
    }
}
