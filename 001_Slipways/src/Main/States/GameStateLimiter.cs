/*
 * A state source whose override set can be switched on and off at runtime. While it is inactive,
 * DesiredGameState returns an empty override set with the same priority. Each SetActive call
 * raises StateSourceChanged, which makes StateStack rebuild the global GameState.
 */
using Meve.Worlds.Attributes;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.UI.Events;
using Meve.Worlds.Views;
using Slipways.General.Audio;
using Slipways.General.Canvases;
using Slipways.General.Cursors;
using Slipways.General.InputMethods;
using Slipways.Main.Commands;
using Slipways.Main.Empires;
using Slipways.Main.Empires.HUDs;
using Slipways.Main.States.Interactions;
using Slipways.Main.Things;
using Slipways.Main.Things.Nodes.Views;
using Meve.Worlds.UI;
using UnityEngine;
using UnityEngine.Audio;

namespace Slipways.Main.States
{
    [Transient]
    public class GameStateLimiter : Model, IStateSource
    {
        GameStateOverrides _overrides;
        GameStateOverrides _noopOverrides;
        bool _active;

        public bool IsActive => _active;

        public GameStateLimiter(GameStateOverrides overrides, bool initiallyActive = true)
        {
            _overrides = overrides;
            _noopOverrides = GameStateOverrides.Make(overrides.priority);
            _active = initiallyActive;
        }

        public GameStateOverrides DesiredGameState()
        {
            if (!_active) return _noopOverrides;
            return _overrides;
        }

        public void Activate()
        {
            SetActive(true);
        }

        public void Deactivate()
        {
            SetActive(false);
        }

        public void SetActive(bool active)
        {
            // Events fire even when the value does not change, so every call triggers a full stack
            // rebuild.
            _active = active;
            Trigger(GameState.Events.StateSourceChanged, this);
            TriggerChange();
        }
    }
}
