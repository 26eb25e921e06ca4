/*
 * Supplies the settings window's tabs: one per SettingGroup value, in the order RichEnum lists
 * them. For the selected group it yields a flat block sequence that the block list nests by its
 * End markers. Select and MoveSelection update the selection and notify every callback registered
 * through ListenToChanges.
 */
using Meve.Enums;
using Slipways.General.UI;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.Comboboxes;
using Slipways.General.UI.Tooltips;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


namespace Slipways.General.UserConfiguration.Blocks
{
    internal class SettingsTabs : ITabData
    {
        private UserSettings _settings;
        private SettingGroup _selected;
        private List<object> _options;

        public SettingsTabs(UserSettings settings, SettingGroup initiallySelected)
        {
            _settings = settings;
            _selected = initiallySelected;
            _options = RichEnum.AllValuesOfType<SettingGroup>().Cast<object>().ToList();
        }

        public IEnumerable<IUIBlock> TabContentsFor(object selectedOption)
        {
            var grp = (SettingGroup)selectedOption;

            // A setting listed under several groups appears on each of those tabs.
            var relevant = _settings.AllSettings.Where(s => s.Groups.Contains(grp));

            // This scroller is opened first and closed by the final Block.End, so all setting
            // blocks sit inside it.
            yield return new BScroller(306, "spacing", 2f, "reference", "tabScroller");

            foreach (var setting in relevant)
            {
                yield return new BSettingWrapper(setting);
                foreach (var v in setting.Scope.CreateUIBlocks(_settings, setting))
                {
                    yield return v;
                }
                // This closes the BSettingWrapper container that the wrapper drilled into, so the
                // scope's controls end up inside it.
                yield return Block.End();
            }

            yield return Block.End();
        }

        public IList<object> Options => _options;
        public object SelectedOption => _selected;

        public void Select(object option)
        {
            _selected = (SettingGroup) option;
            WhenChanged?.Invoke();
        }
        
        public void ListenToChanges(Action callback)
        {
            WhenChanged += callback;
        }

        public string OptionToString(object option)
        {
            return ((SettingGroup) option).LName.ToString().ToUpperInvariant();
        }

        public Tooltip OptionToTooltip(object option)
        {
            return Tooltip.Empty;
        }

        public bool IsOptionEnabled(object option)
        {
            return true;
        }

        public bool IsOptionVisible(object option)
        {
            return true;
        }

        private event Action WhenChanged;

        public void MoveSelection(int delta)
        {
            var i = _options.IndexOf(_selected);
            // Adding Count keeps small negative deltas in range. For example, with 4 options and
            // index 0, a delta of -1 gives (0 − 1 + 4) % 4 = 3, which wraps to the last tab.
            i = (i + delta + _options.Count) % _options.Count;
            Select(_options[i]);
        }
    }
}
