/*
 * Shows a tech level's info label, templated and uppercased, and supplies its tooltip on hover in
 * the HUD interaction layer. TechLevelInfo is the plain data it shows, filled from a script
 * dictionary.
 */
using Meve.Utilities;
using Meve.Worlds.Attributes;
using Meve.Worlds.Events;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.UI.Extensions.Hovers;
using Meve.Worlds.Views;
using static Slipways.General.G;
using Slipways.General.UI;
using Slipways.General.UI.Tooltips;
using Slipways.Main.States.Interactions;
using TMPro;

namespace Slipways.Main.Technologies.Views
{
    [UsesPrefab("UI/BlkTechLevelInfo")]
    public class BlkTechLevelInfo : HeadlessView, ITooltipped, IUIAware, IEventSource, IHoverableView, IInteractionLayerMember
    {
        public TechLevelInfo Info { get; private set; }
        public TMP_Text text;

        /// <summary>
        /// SetInfo must run before any tooltip is requested, because GenerateTooltip reads
        /// Info.Tooltip.
        /// </summary>
        public void SetInfo(TechLevelInfo info)
        {
            Info = info;
            var label = Templating.ProcessString(Info.Label);
            label = label.Uppercase();
            text.text = label;
        }

        /// <summary>
        /// Returns Ignored for every UI event, so the view consumes none of them.
        /// </summary>
        public UIResult Handle(UIEvent evt)
        {
            return UIResult.Ignored;
        }

        public InteractionLayer InteractionLayer => InteractionLayer.HUD;
        /// <summary>
        /// The tooltip is 300 wide, opens upward and uses the light tooltip style.
        /// </summary>
        public Tooltip GenerateTooltip()
        {
            return Tooltip.With(Info.Tooltip, 300, Tooltip.Direction.Up,
                style: TextStyle.TooltipLight);
        }
    }

    public class TechLevelInfo
    {
        public string Label { get; set; }
        public string Tooltip { get; set; }

        /// <summary>
        /// Creates a new instance, lets ScriptHelpers fill its properties from the dictionary's
        /// entries, and returns the filled result.
        /// </summary>
        public static TechLevelInfo From(System.Collections.Generic.IDictionary<object, object> dict)
        {
            return Scripts.ScriptHelpers.FillFieldsFromPythonDict(new TechLevelInfo(), dict);
        }
    }
}
