/*
 * Builds a checkbox block in a block list and binds it to an ICheckboxData, whose change
 * notifications drive the ticked state shown.
 */
using Meve.Worlds.Views;
using Slipways.General.Audio;
using Slipways.General.UI.BlockLists;

namespace Slipways.General.UI.Checkboxes
{
    public class BCheckbox : IUIBlock
    {
        ICheckboxData _data;

        public BCheckbox(ICheckboxData data)
        {
            _data = data;
        }

        public void AddTo(HVBlockList list)
        {
            var blk = list.ViewSystem.SpawnHeadless<BlkHVCheckbox>(prefabName: "BlkHVGenericCheckbox");
            // A click only toggles the data. The box is redrawn by the change listener below, not
            // here.
            blk.OnClick(()=> {
                SoundCue.ButtonClick.Play();
                _data.Toggle();
            });
            blk.ShowState(_data.IsChecked);
            blk.SetText(_data.Label);
            _data.ListenToChanges(() =>
            {
                blk.ShowState(_data.IsChecked);
            });
            list.Add(this, blk);
        }
    }
}
