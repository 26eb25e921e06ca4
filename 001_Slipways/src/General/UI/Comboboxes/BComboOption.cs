/*
 * Adds one selectable option row to a block list, such as the rows inside the combobox popup.
 */
using Meve.Worlds.Views;
using Slipways.General.Audio;
using Slipways.General.Cursors;
using Slipways.General.UI.BlockLists;

namespace Slipways.General.UI.Comboboxes
{
    public class BComboOption : IUIBlock
    {

        private IComboboxData _data;
        private object _option;
        private BlockOptions _bOptions;

        public BComboOption(IComboboxData data, object option, params object[] options)
        {
            _data = data;
            _option = option;
            _bOptions = new BlockOptions(options);
        }

        public void AddTo(HVBlockList list)
        {
            // The "prefab" option picks the row's prefab. Without it, "BlkHVComboOption" is used.
            var button = list.ViewSystem.SpawnHeadless<Slipways.General.UI.BlockLists.Blocks.BlkHVBaseButton>(prefabName: _bOptions.GetOr<string>("prefab", "BlkHVComboOption"));
            button.SetText("MainText", _data.OptionToString(_option));
            // The option object itself becomes the activation value. A list listener such as
            // HVComboOptions.React receives it and can select it directly.
            button.SetAction(list, _option);
            button.SetCursor(MouseCursor.PointyHand);
            button.SetSounds(null, SoundCue.ButtonClick);
            list.Add(this, button);
        }

    }
}
