/*
 * Adapts one Setting<T> to the combobox interface. The given values are the options, the selection
 * is read from and written to UserSettings, and labels come from the setting's scope. Every option
 * is enabled and visible, with no tooltip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Meve.Worlds;
using Slipways.General.UI.Comboboxes;
using Slipways.General.UI.Tooltips;

namespace Slipways.General.UserConfiguration
{
    public class SettingComboboxData<T> : IComboboxData 
    {
        private UserSettings _settings;
        private Setting<T> _setting;
        private List<object> _values;
        private Action _callback;
        public SettingComboboxData(UserSettings settings, Setting<T> setting, IEnumerable<T> values)
        {
            this._settings = settings;
            this._setting = setting;
            // Copies the values into a list once, so later changes to the source enumerable are
            // not seen.
            this._values = values.Cast<object>().ToList();
        }
        public IList<object> Options => _values;

        public object SelectedOption => _settings.Get(_setting);

        public void Select(object option)
        {
            _settings.Change(_setting, (T)option);
            // Notifies the listener stored by ListenToChanges, which must be registered before
            // Select is called.
            _callback();
        }
        public void ListenToChanges(Action callback)
        {
            // Keeps a single listener, and a later call replaces the earlier one.
            _callback = callback;
        }
        public string OptionToString(object option) => _setting.Scope.ValueToLabel(_settings, option);
        public Tooltip OptionToTooltip(object option) => Tooltip.Empty;
        public bool IsOptionEnabled(object option) => true;
        public bool IsOptionVisible(object option) => true;
    }
}
