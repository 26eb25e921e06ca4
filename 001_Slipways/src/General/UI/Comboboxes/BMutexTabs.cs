/*
 * Adds a row of mutually exclusive tab buttons, one per data option, inside a BlkHVMutexTabs
 * container. The container is added first and the list is drilled into it, so the buttons and the
 * optional gamepad shoulder icons before and after them land inside it. EscapeUp then returns to
 * the outer level. Each button carries its option as its reference, and BlkHVMutexTabs.Setup uses
 * that afterwards to find the buttons again.
 */
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.BlockLists;
using Meve.Worlds.Views;
using UnityEngine;
using Slipways.General.Cursors;
using Slipways.General.Audio;
using Slipways.General.Gamepads;
using Slipways.General.Gamepads.Inputs;
using Meve.Utilities;

namespace Slipways.General.UI.Comboboxes
{
    public class BMutexTabs : IUIBlock
    {
        private IComboboxData _data;
        private BlockOptions _options;

        public BMutexTabs(IComboboxData data, params object[] options)
        {
            _data = data;
            _options = new BlockOptions(options);
        }

        public void AddTo(HVBlockList list)
        {
            string mainPrefab = _options.GetOr("mainPrefab", "BlkHVMutexTabs");
            bool includeGamepadIcons = _options.GetOr("gamepadIcons", false);
           
            var blk = list.ViewSystem.SpawnHeadless<BlkHVMutexTabs>(prefabName: mainPrefab);
            _options.IfSet("reference", (object r) =>
                {
                    blk.ReferenceId = r;
                });
            list.Add(this, blk);
            // From here until EscapeUp, added blocks go into the container rather than the outer
            // list.
            list.DrillDown(blk.container);

            object selectedOption = _data.SelectedOption;

            string prefab = _options.GetOr("buttonPrefab", "BlkHVMutexButton");
            if (includeGamepadIcons)
            {
                var icon = new BGamepadIcon(PadInput.Button(PadBtn.LeftShoulder), 
                                            "padding", new UnityEngine.Vector4(3, 15, 0, 0), 
                                            "width", 36);
                icon.AddTo(list);
            }
            foreach (object option in _data.Options)
            {
                var mutex = list.ViewSystem.SpawnHeadless<BlkHVAnimButton>(prefabName: prefab);
                mutex.SetText("MainText", _data.OptionToString(option));
                // Only the option selected at build time starts pressed. Later selection changes
                // are handled by BlkHVMutexTabs.
                mutex.SetDepressed(selectedOption.Equals(option));
                mutex.SetEnabled(_data.IsOptionEnabled(option));
                // The tooltip is passed as a function rather than a value, so it is computed from
                // the data when it is requested.
                mutex.SetTooltip(() =>
                {
                    return _data.OptionToTooltip(option);
                });
                // BlkHVMutexTabs.Setup looks each button up by this option reference.
                mutex.SetReference(option);
                mutex.SetCursor(MouseCursor.PointyHand);
                mutex.SetSounds(SoundCue.ButtonHover, SoundCue.ButtonClick);
                mutex.OnClick(() =>
                {
                    _data.Select(option);
                });
                list.Add(this, mutex);
            }
            if (includeGamepadIcons)
            {
                var icon = new BGamepadIcon(PadInput.Button(PadBtn.RightShoulder),
                                            "padding", new UnityEngine.Vector4(3, 0, 0, 15),
                                            "width", 36);
                icon.AddTo(list);
            }

            list.EscapeUp();
            // This must come after the button loop and EscapeUp, because Setup resolves every
            // option's button from the list.
            blk.Setup(list, _data);
        }
    }
}
