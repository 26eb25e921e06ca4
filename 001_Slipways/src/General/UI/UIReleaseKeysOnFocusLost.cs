/*
 * When the application loses focus, sends a simulated KeyUp for every key the parent UISystem
 * lists in HeldKeys, so the UI system sees each of them released.
 */
using System.Linq;
using Meve.Worlds.Attributes;
using Meve.Worlds.Elements;
using Meve.Worlds.Events;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.UI;
using UnityEngine;

namespace Slipways.General.UI
{
    [Transient]
    public class UIReleaseKeysOnFocusLost : Element<UISystem>
    {
        protected override void OnInitialize() =>
            World.EventSystem.ListenTo<bool>(EventSelector.ThingsOfType<AppEventsService>(), AppEventsService.Events.ApplicationFocusChanged,
                this, WhenFocusChanges);

        private void WhenFocusChanges(bool focused)
        {
            // Gaining focus needs nothing; only a loss of focus releases keys.
            if (focused) return;

            var heldkeys = ParentModel.HeldKeys;
            // ToArray builds every event before any is handled, so HeldKeys is not being
            // enumerated while HandleEvent runs.
            var releaseEvents = heldkeys.Select(k => new Event
            {
                type = EventType.KeyUp,
                keyCode = k,
                modifiers = EventModifiers.None,
                commandName = "simulated"
            }).ToArray();

            foreach (var e in releaseEvents)
                ParentModel.HandleEvent(e);
        }
    }
}
