/*
 * Keeps one HVUIInputHint for each active UI-anchored hint. On mount, and after each change to the
 * hints element, it filters the active hints and syncs the cache: new hints get spawned views and
 * views of removed hints are discarded.
 */
using System.Collections.Generic;
using System.Linq;
using Meve.Worlds.Attributes;
using Meve.Worlds.Models;
using Meve.Worlds.Views;
using Slipways.General.Lists;

namespace Slipways.General.Gamepads.Hints.Views {
    [NoPrefab]
    public class VInputHintsForUI : View<GamepadInputHints> {
        protected override void OnMount() {
            Target.ListenTo(
                Model.Events.AfterChanged,
                UpdateViews
            );
            UpdateViews();
        }
        
        /// <summary>
        /// Keyed by hint instance; InputHint has no equality override, so hints are matched by
        /// reference.
        /// </summary>
        private Dictionary<InputHint, HVUIInputHint> _views = new();
        
        private void UpdateViews() {
            var hints = Target.ActiveHints
                .Where(h => h.Location is UIHintLocation)
                .ToList();
            ListSync.SyncCache<HVUIInputHint, InputHint>(
                _views,
                hints,
                h => HVUIInputHint.Spawn(ViewSystem, h),
                hv => hv.Discard()
            );
        }
    }
}
