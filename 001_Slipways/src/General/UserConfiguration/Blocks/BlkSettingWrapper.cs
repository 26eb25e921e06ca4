/*
 * Displays a setting's label and supplies its tooltip. Setup must run before a tooltip is
 * requested, because the tooltip comes from the stored setting.
 */
using Slipways.General.UI;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.Tooltips;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.Views;
using TMPro;
using UnityEngine;


namespace Slipways.General.UserConfiguration.Blocks
{
    // Shows a setting's label and hosts the setting's own controls in its container.
    public class BlkSettingWrapper : HeadlessView, ITooltipped
    {
        public TMP_Text label;
        public RectTransform container;

        private Setting _setting;

        public void Setup(Setting setting)
        {
            _setting = setting;
            label.text = TextStyle.SettingLabel.Apply(setting.Label);
        }

        public UIResult Handle(UIEvent evt)
        {
            // Every UI event is declined, so none is consumed here.
            return UIResult.Ignored;
        }

        public Tooltip GenerateTooltip()
        {
            // The setting hands out a generator, which is invoked immediately, so a fresh tooltip
            // is built for each request.
            return _setting.GetTooltipGenerator()();
        }
    }
}
