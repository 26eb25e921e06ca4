/*
 * Holds pad-aware handlers as a stack whose index 0 is the most recently pushed and is the Top.
 * Push and Remove both raise RefreshNeeded and a change; PadNavGroup uses that change to decide
 * whether it is active. A pushed entry is removed automatically when it is discarded.
 * ProvideHandlers asks Top for interested handlers in its subtree, then yields every lower entry
 * itself.
 */
using System.Collections.Generic;
using System.Linq;
using Meve.Worlds;
using Meve.Worlds.Elements;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.UI.Extensions;
using Slipways.General.Gamepads.Hints;

namespace Slipways.General.Gamepads
{
    [Transient]
    public class PadStack : Element<UISystem>, IHandlerSource {
        public static class Events
        {
            public readonly static Event<IEventSource> RefreshNeeded = new Event<IEventSource>("RefreshNeeded");
        }
        
        private List<IPadAware> _order = new List<IPadAware>();
        public PadStack()
        {
        }

        protected override void OnFullyInitialized() {
            AddElement(new GamepadInputHints());
        }

        public IPadAware? Top => _order.FirstOrDefault();

        public void Push(IPadAware pushed)
        {
            _order.Insert(0, pushed);
            // Ties removal to the entry's discard so a discarded handler cannot stay on the stack.
            pushed.ListenToDiscard(() => Remove(pushed), pushed);
            Trigger(Events.RefreshNeeded, this as IEventSource);
            TriggerChange();
        }

        public void Remove(IPadAware removed)
        {
            _order.Remove(removed);
            Trigger(Events.RefreshNeeded, this as IEventSource);
            TriggerChange();
        }

        public IEnumerable<InputHint> GetActiveInputHints() {
            // Only Top's subtree supplies hints; hints without an icon are dropped.
            var hints = Top?.HintsInSubtree() ?? Enumerable.Empty<InputHint>();

            var result = new Dictionary<string, InputHint>();
            foreach (var hint in hints) {
                if (hint.Icon != null) {
                    // Hints sharing an icon overwrite each other, so the last one produced for an
                    // icon wins.
                    result[hint.Icon] = hint;
                }
            }
            return result.Values;
        }

        public UIContext Context => UIContext.General;
        
        public IEnumerable<IUIAware> ProvideHandlers(UIEvent evt)
        {
            var top = _order.FirstOrDefault();
            if (top == null) yield break;
            
            // Pass along the handling asking to the head of the chain..
            foreach (var iuiAware in top.InterestedInSubtree(evt))
            {
                yield return iuiAware;
            }

            // Lower entries are offered directly, without searching their subtrees.
            foreach (var padAware in _order.Skip(1))
            {
                yield return padAware;
            }
        }
    }
}
