/*
 * Intercepts left mouse-downs before any UI handler sees them and, while UISpecialOps reports
 * IsEnabled, turns Shift or Ctrl+Shift clicks into a console debugging request for the clicked
 * view. The other extension hooks pass every event through unchanged.
 */
using Slipways.Main.SpecOps;
using Meve.Worlds.Elements;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.UI.Extensions;
using Meve.Worlds.Views;

namespace Slipways.Main.Scripts.Consoles
{
    [Transient]
    public class ClickingToDebug : Element<UISystem>, IUIExtension
    {
        public UIResult BeforeHandlingBy(IUIAware handler, UIEvent evt)
        {
            if (evt is UIEMouseDown mouseDown && mouseDown.IsLeft)
            {
                if (!World.Only<UISpecialOps>().IsEnabled)
                    return UIResult.Ignored;

                bool isDebug = mouseDown.Modifiers.Are(KeyModifiers.Control | KeyModifiers.Shift);
                bool isMentionInConsole = mouseDown.Modifiers.Are(KeyModifiers.Shift);
                if (isDebug || isMentionInConsole)
                {
                    if (handler is View view)
                    {
                        // When isMentionInConsole holds, the view's GenericTarget is sent instead
                        // of the view itself.
                        object target = isMentionInConsole ? view.GenericTarget : view;
                        Trigger(HVScriptConsole.Events.SentForDebugging, target);
                        return UIResult.Handled;
                    }
                    // Modified clicks on handlers that are not views are still reported as
                    // handled, so such a click never reaches normal UI handling.
                    return UIResult.Handled;
                }
            }
            return UIResult.Ignored;
        }

        public UIResult BeforeDelivery(UIEvent evt) => UIResult.Ignored;

        public UIResult AfterHandlingBy(IUIAware handler, UIEvent evt) => UIResult.Ignored;

        public UIEventDelivery AfterDelivery(UIEventDelivery delivery) => delivery;
    }
}
