/*
 * Keeps a row of tab buttons pressed in step with the data's selected option. Setup maps each
 * option to the button already added under that option as its reference, then listens for data
 * changes.
 */
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.Tooltips;
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using Meve.Utilities;
using Slipways.General.Cursors;
using Slipways.General.Audio;

namespace Slipways.General.UI.Comboboxes
{
    public class BlkHVMutexTabs : HeadlessView, IFindableComponent
    {
        public RectTransform container;

        private HVBlockList _list;
        private IComboboxData _data;
        private Dictionary<object, BlkHVAnimButton> _buttons;
        private Latch<object> _selected;

        public object ReferenceId { get; set; }

        /// <summary>
        /// Yields the buttons in the data's option order, not in dictionary order.
        /// </summary>
        public IEnumerable<BlkHVAnimButton> TabButtons => _data.Options.Select((o) => {
            return _buttons[o];
        });

        public void Setup(HVBlockList list, IComboboxData data) {
            _list = list;
            _data = data;
            // This runs after BMutexTabs has added one button per option, with the option as the
            // button's reference.
            _buttons = _data.Options.ToDictionary(o => o, op => list.FindBlock<BlkHVAnimButton>(op, false));
            _data.ListenToChanges(UpdateButtons);
            _selected.Value = _data.SelectedOption;
        }

        private void UpdateButtons()
        {
            // Buttons are redrawn only when the latch reports a different selection. Otherwise the
            // change notification does nothing here.
            if (_selected.WasNot(_data.SelectedOption))
            {
                foreach (var b in _buttons)
                {
                    b.Value.SetDepressed(_selected.Value == b.Key);
                }
            }
        }
    }
}
