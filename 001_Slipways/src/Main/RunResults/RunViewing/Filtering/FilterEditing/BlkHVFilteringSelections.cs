/*
 * Offers filter controls for the list of past runs: difficulty tabs and two checkboxes, each shown
 * only when its setting name is in Settings.shownOptions. Chosen values live in a static
 * dictionary, so they last across view instances. Every change builds a fresh set of run filters
 * and sends it to the outer block list as a RefilterRuns action. BFilteringSelections is the block
 * that spawns this view and calls Setup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Meve.Worlds.Views;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.Checkboxes;
using Slipways.General.UI.Comboboxes;
using Slipways.General.UI.Tooltips;
using Slipways.Main.Empires;
using Slipways.Main.RunResults.RunViewing.Filtering.Impls;
using Slipways.Toplevel.Governing;
using UnityEngine;
using static Slipways.General.Localizations.Localization;

namespace Slipways.Main.RunResults.RunViewing.Filtering.FilterEditing
{
public class BlkHVFilteringSelections : HeadlessView, IFindableComponent
{
    public class Settings
    {
        /// <summary>
        /// Names the settings that this view shows. GetCurrentValue returns default for any other
        /// name, which hides that control and drops its filter.
        /// </summary>
        public HashSet<string> shownOptions = new HashSet<string>();
    }
    
    public RectTransform contents;

    private HVBlockList _outerList;
    private HVBlockList _innerList;
    private Settings _settings;
    
    /// <summary>
    /// Maps a setting name to a boxed DifficultyLevel or bool. Being static, it is shared by every
    /// instance.
    /// </summary>
    private static Dictionary<string, object> s_lastSetValue = new Dictionary<string, object>();

    public object ReferenceId => "filterSelector";

    public void Setup(HVBlockList outerList, Settings settings)
    {
        _outerList = outerList;
        _settings = settings;

        // GenerateBlocks reads _settings, so _settings has to be assigned before the inner list is
        // spawned.
        _innerList = HVBlockList.Spawn(this, contents, GenerateBlocks());
    }

    IEnumerable<IUIBlock> GenerateBlocks()
    {
        // Both difficulty settings can show tabs if both are listed. The ranked setting offers
        // DifficultyLevel.ForRanked instead of the basic levels.
        foreach (var difficultySetting in new[] {"difficulty", "difficulty_ranked"})
        {
            if (GetCurrentValue<DifficultyLevel>(difficultySetting) is not null)
            {
                var available = DifficultyLevel.BasicLevels;
                
                if (difficultySetting == "difficulty_ranked")
                {
                    available = DifficultyLevel.ForRanked;
                }
                
                var difficultyModel = new DifficultyModel(this, difficultySetting, available);
                difficultyModel.ListenToChanges(UpdateFiltering);
                yield return new BMutexTabs(difficultyModel);
            }
        }
        
        var boolSettings = new[] {"include_known", "include_quirks"};
        // The horizontal row is opened only if at least one checkbox will go in it, and Block.End
        // closes it.
        if (boolSettings.Any(s => GetCurrentValue<bool?>(s).HasValue))
        {
            yield return new BHorizontal();
            foreach (var filterSetting in boolSettings)
            {
                if (GetCurrentValue<bool?>(filterSetting).HasValue)
                {
                    var filterCheckbox = new FilterCheckboxModel(this, filterSetting);
                    filterCheckbox.ListenToChanges(UpdateFiltering);
                    yield return new BCheckbox(filterCheckbox);
                }
            }
            yield return Block.End();
        }
    }

    public void UpdateFiltering()
    {
        // Filters are rebuilt from the current values on every change, not patched.
        var refilter = new RefilterRuns
        {
            activeFilters = DetermineFilters().ToList()
        };
        _outerList.TriggerAction(refilter);
    }

    IEnumerable<IRunFilter> DetermineFilters()
    {
        // "difficulty" takes precedence, so at most one difficulty filter is produced.
        var difficulty = GetCurrentValue<DifficultyLevel>("difficulty")
                         ?? GetCurrentValue<DifficultyLevel>("difficulty_ranked");
        var includeKnown = GetCurrentValue<bool?>("include_known");
        var includeQuirks = GetCurrentValue<bool?>("include_quirks");

        if (difficulty is { } difficultyFilter)
        {
            yield return new RunFilterByDifficulty(difficultyFilter);
        }

        // Only an explicit false adds a filter. True, or a setting that is not shown (null),
        // leaves those runs in. The quirks check below works the same way.
        if (includeKnown is { } knownFilter)
        {
            if (!knownFilter)
            {
                yield return new RunFilterNoKnown();
            }
        }

        if (includeQuirks is { } quirkFilter)
        {
            if (!quirkFilter)
            {
                yield return new RunFilterNoQuirks();
            }
        }
    }

    /// <summary>
    /// A name that is not shown gives default(T), which is null for DifficultyLevel and bool?.
    /// Otherwise the cached value is used, and on first use the default is computed and cached. T
    /// must match the stored type for the cast to work.
    /// </summary>
    public T GetCurrentValue<T>(string settingName)
    {
        if (!_settings.shownOptions.Contains(settingName))
        {
            return default;
        }
        
        if (s_lastSetValue.TryGetValue(settingName, out var result))
        {
            return (T)result;
        }

        // Caching the default here freezes it, so later reads return the same value even if the
        // game config changes.
        var defaultValue = (T)GetDefault(settingName);
        s_lastSetValue[settingName] = defaultValue;
        return (T)s_lastSetValue[settingName];
    }

    public void SetCurrentValue<T>(string settingName, T value)
    {
        // Unlike reads, writes do not check shownOptions.
        s_lastSetValue[settingName] = value;
    }
    
    /// <summary>
    /// Adapts one difficulty setting to a combobox. Reads and writes go through the owner's shared
    /// value store.
    /// </summary>
    public class DifficultyModel : IComboboxData
    {
        private string _key;
        private DifficultyLevel[] _availableLevels;
        private BlkHVFilteringSelections _owner;
        
        public DifficultyModel(BlkHVFilteringSelections owner, string key, IEnumerable<DifficultyLevel> availableLevels)
        {
            _owner = owner;
            _key = key;
            _availableLevels = availableLevels.ToArray();
        }
        
        /// <summary>
        /// The DifficultyLevel array is exposed as IList&lt;object&gt; through array covariance.
        /// </summary>
        public IList<object> Options => _availableLevels;

        public object SelectedOption => _owner.GetCurrentValue<DifficultyLevel>(_key);
        
        private event Action _onChange;

        public void Select(object option)
        {
            // The value is stored before listeners run, so UpdateFiltering reads the new
            // selection.
            _owner.SetCurrentValue(_key, (DifficultyLevel)option);
            _onChange?.Invoke();
        }

        public void ListenToChanges(Action callback)
        {
            _onChange += callback;
        }

        public string OptionToString(object option) => ((DifficultyLevel)option).LSName;

        public Tooltip OptionToTooltip(object option) => Tooltip.Empty;

        public bool IsOptionEnabled(object option) => true;
        
        public bool IsOptionVisible(object option) => true;
    }

    object GetDefault(string settingName)
    {
        if (settingName is "difficulty" or "difficulty_ranked")
        {
            // The default is the current game's difficulty, or "reasonable" if the config has
            // none.
            return World.Only<IGameGovernor>().GameConfig.Difficulty ?? new DifficultyLevel("reasonable");
        }

        if (settingName == "include_known")
        {
            return false;
        }
        
        if (settingName == "include_quirks")
        {
            return true;
        }

        // This is reached only for a shown setting with no cached value whose name is not one of
        // the four known here.
        throw new ArgumentException($"Unknown filtering setting: {settingName}");
    }

    public class FilterCheckboxModel : ICheckboxData
    {
        private BlkHVFilteringSelections _owner;
        private string _id;
        
        public FilterCheckboxModel(BlkHVFilteringSelections owner, string id)
        {
            _owner = owner;
            _id = id;
        }
        
        public string Label => LS($"ui.stats.filter.{_id}");

        /// <summary>
        /// A setting that is not shown reads as unchecked.
        /// </summary>
        public bool IsChecked => _owner.GetCurrentValue<bool?>(_id) ?? false;

        private event Action _onChange;

        public void Toggle()
        {
            // The new value is the inverse of the current one, and it is stored before listeners
            // run.
            _owner.SetCurrentValue(_id, !IsChecked);
            _onChange?.Invoke();
        }

        public void ListenToChanges(Action callback)
        {
            _onChange += callback;
        }
    }
}

/// <summary>
/// Adds the filter view to a block list. It spawns the headless view, sets it up against that list
/// so refilter actions go back to it, and registers it under this block.
/// </summary>
public class BFilteringSelections : IUIBlock
{
    public BlkHVFilteringSelections.Settings _settings;

    public BFilteringSelections(BlkHVFilteringSelections.Settings settings)
    {
        _settings = settings;
    }

    public void AddTo(HVBlockList list)
    {
        var selector = list.ViewSystem.SpawnHeadless<BlkHVFilteringSelections>();
        selector.Setup(list, _settings);
        list.Add(this, selector);
    }
}

public class RefilterRuns
{
    /// <summary>
    /// Filters come in a fixed order: difficulty first, then no-known, then no-quirks. Each one
    /// appears only when its condition holds.
    /// </summary>
    public IReadOnlyList<IRunFilter> activeFilters;
}
}
