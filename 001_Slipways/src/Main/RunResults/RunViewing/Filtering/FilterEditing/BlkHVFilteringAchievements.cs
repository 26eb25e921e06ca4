/*
 * Shows the achievement filter choice as mutually exclusive tabs and reports each change to the
 * enclosing block list. Setup stores the outer list and settings, then builds an inner list whose
 * single block is driven by an AchievementModeModel. Picking a tab calls Select on the model,
 * which notifies UpdateFiltering, which triggers an action on the outer list carrying the chosen
 * AchievementFilter.
 */
using Meve.Worlds.Views;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.Comboboxes;
using Slipways.General.UI.Tooltips;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Slipways.Main.RunResults.RunViewing.Filtering.FilterEditing
{
    public class BlkHVFilteringAchievements : HeadlessView, IFindableComponent
    {
        public RectTransform contents;
        HVBlockList _outerList;
        HVBlockList _innerList;
        AchievementModeModel _model;
        Settings _settings;

        public object ReferenceId => "achievementFilter";

        public void Setup(HVBlockList outerList, Settings settings)
        {
            _outerList = outerList;
            _settings = settings;
            _innerList = HVBlockList.Spawn(this, contents, GenerateBlocks());
        }

        /// <summary>
        /// This runs lazily as an iterator, so _model is only set once the inner list has
        /// enumerated these blocks, and UpdateFiltering relies on it.
        /// </summary>
        IEnumerable<IUIBlock> GenerateBlocks()
        {
            // Throws if InitialSetting matches no filter ID, because First has no fallback; the
            // default "any_difficulty" matches AchievementsAnyDifficulty.
            _model = new AchievementModeModel(AchievementFilter.All.First(af => af.ID == _settings.InitialSetting));
            _model.ListenToChanges(UpdateFiltering);
            yield return new BMutexTabs(_model);
        }

        public void UpdateFiltering()
        {
            // The initial choice is never reported from here; only later Select calls reach this
            // method.
            _outerList.TriggerAction(_model.SelectedOption as AchievementFilter);
        }

        public class AchievementModeModel : IComboboxData
        {
            AchievementFilter _option;
            public AchievementModeModel(AchievementFilter initial)
            {
                Options = AchievementFilter.All;
                _option = initial;
            }

            public IList<object> Options { get; }

            public object SelectedOption => _option;

            public void Select(object option)
            {
                // The field is updated before the listeners run, so they read the new choice; an
                // object that is not an AchievementFilter fails the cast.
                _option = (AchievementFilter)option;
                _onChange?.Invoke();
            }

            event Action _onChange;
            public void ListenToChanges(Action callback)
            {
                _onChange += callback;
            }

            public string OptionToString(object option)
            {
                return (string)((AchievementFilter)option).LSLabel;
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
        }

        public class Settings
        {
            /// <summary>
            /// This must equal the ID of an entry in AchievementFilter.All.
            /// </summary>
            public string InitialSetting { get; set; } = "any_difficulty";
        }
    }
}
