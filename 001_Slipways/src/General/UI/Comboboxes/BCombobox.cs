/*
 * Adds a combobox block to a block list, configured by name/value options for prefab, enabled
 * state, reference and title.
 */
using Slipways.General.UI.BlockLists;

namespace Slipways.General.UI.Comboboxes
{
    public class BCombobox : IUIBlock
    {
        private IComboboxData _source;
        private BlockOptions _options;

        public BCombobox(IComboboxData source, params object[] options)
        {
            _options = new BlockOptions(options);
            _source = source;
        }

        public void AddTo(HVBlockList list)
        {
            var combo = list.ViewSystem.SpawnHeadless<BlkHVCombobox>(prefabName: _options.GetOr("prefab", "BlkHVCombobox"));
            // Setup runs before SetEnabled. BlkHVSectorTypeCombobox needs the option count that
            // its Setup computes before it can decide whether the box is editable.
            combo.Setup(list, _source);
            // If no "enabled" value is given, it defaults to true.
            _options.SetIfMissing("enabled", true);
            combo.SetEnabled(_options.Get<bool>("enabled"));
            combo.ReferenceId = _options.GetOr<object>("reference", null);
            _options.IfSet<string>("title", combo.SetTitle);
            list.Add(this, combo);
        }
    }
}
