/*
 * Describes what values a setting can take and which UI blocks edit it. Each subclass builds its
 * editor block: a slider for number ranges, a combobox for fixed value lists and languages, a
 * checkbox for booleans, and two slot buttons for key bindings. Each subclass can also turn a
 * stored value into a display label. The casts to Setting<T> require the setting's value type to
 * match the scope it is paired with.
 */
using Slipways.General.Keybindings;
using Slipways.General.Localizations;

using Slipways.General.Strings;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.Comboboxes;
using Slipways.General.UI.Tooltips;
using Slipways.General.UserConfiguration.Blocks;
using Meve.Worlds;
using Meve.Enums;
using System.Linq;
using System;
using System.Collections.Generic;


namespace Slipways.General.UserConfiguration
{
    public abstract class SettingScope
    {
        /// <summary>
        /// Subclasses override CreateUIBlock to supply one block, or this method to supply several,
        /// as KeyBindingScope does.
        /// </summary>
        public virtual IEnumerable<IUIBlock> CreateUIBlocks(UserSettings allSettings, Setting setting)
        {
            yield return CreateUIBlock(allSettings, setting);
        }

        protected virtual IUIBlock CreateUIBlock(UserSettings allSettings, Setting setting)
        {
            return null;
        }

        public virtual string ValueToLabel(UserSettings allSettings, object value)
        {
            return "";
        }

        public static EnumScope<string> AvailableResolutions()
        {
            // Only resolutions of at least 1000×600 are kept, and the list order is reversed.
            // Distinct drops entries whose width×height strings repeat, such as modes differing
            // only in refresh rate.
            return new EnumScope<string>(
                UnityEngine.Screen.resolutions.Where(
                    r => r.width >= 1000 && r.height >= 600)
                .Reverse()
                .Select(r => $"{r.width}x{r.height}").Distinct()
            );
        }

        public static EnumScope<T> RichEnums<T>() where T : RichEnum
        {
            // Labels are built from the key "setting_value." plus the snake-cased enum name.
            return new EnumScope<T>(RichEnum.AllValuesOfType<T>(), re => (string) ("setting_value." + re.EnumName.ToSnake()).LS());
        }

        public class NumberRange : SettingScope
        {
            public float Minimum { get; }

            public float Maximum { get; }

            public int Steps { get; }

            /// <summary>
            /// The default formatter rounds to a whole number, so 0.5 shows as "0" or "1" rather
            /// than a fraction. PercentageFormat suits 0..1 ranges: 0.25 shows as "25%".
            /// </summary>
            public Func<float, string> ValueFormat { get; set; } = WholeNumberFormat;

            public NumberRange(float minimum, float maximum, int steps)
            {
                Minimum = minimum;
                Maximum = maximum;
                Steps = steps;
            }

            protected override IUIBlock CreateUIBlock(UserSettings allSettings, Setting setting)
            {
                return new BSettingSlider(allSettings, (Setting<float>) setting, this);
            }

            public object ConstrainValue(object desiredValue)
            {
                // The value must be a boxed float; it is clamped into Minimum..Maximum.
                return UnityEngine.Mathf.Clamp((float)desiredValue, Minimum, Maximum);
            }

            public static string WholeNumberFormat(float value)
            {
                return $"{value:F0}";
            }

            public static string PercentageFormat(float value)
            {
                return $"{(value * 100):F0}%";
            }

            public override string ValueToLabel(UserSettings settings, object value)
            {
                return ValueFormat((float) value);
            }
        }

        public class EnumScope<T> : SettingScope
        {
            private T[] _values;
            private Func<T, string> _labelFunc;

            public EnumScope(IEnumerable<T> values, Func<T, string> labelFunc = null)
            {
                _values = values.ToArray();
                // Without a label function, values are labelled with ToString.
                _labelFunc = labelFunc ?? (v => v.ToString());
            }

            protected override IUIBlock CreateUIBlock(UserSettings allSettings, Setting setting)
            {
                var setting2 = (Setting<T>) setting;
                // The combobox offers exactly the values captured at construction time.
                return new BCombobox(new SettingComboboxData<T>(allSettings, setting2, _values));
            }

            public override string ValueToLabel(UserSettings settings, object value)
            {
                return _labelFunc((T) value);
            }
        }

        public class CheckboxScope : SettingScope
        {
            protected override IUIBlock CreateUIBlock(UserSettings allSettings, Setting setting)
            {
                var setting2 = (Setting<bool>) setting;
                return new UI.Checkboxes.BSettingCheckbox(allSettings, setting2);
            }

            public override string ValueToLabel(UserSettings settings, object value)
            {
                return value.ToString();
            }
        }

        public class LanguageScope : SettingScope
        {
            protected override IUIBlock CreateUIBlock(UserSettings allSettings, Setting setting)
            {
                var languageService = allSettings.Services.Get<LanguageService>();
                // The offered languages are read each time the block is created, so they follow
                // the LanguageService's current list.
                var availableLanguages = languageService.AvailableLanguages();
                var setting2 = (Setting<string>) setting;
                var languageIDs = availableLanguages.Select(l => l.ID);
                return new BCombobox(new SettingComboboxData<string>(allSettings, setting2, languageIDs));
            }

            public override string ValueToLabel(UserSettings settings, object value)
            {
                var languageService = settings.Services.Get<LanguageService>();
                var availableLanguages = languageService.AvailableLanguages();
                var id = (string) value;
                // IDs that match no available language show "<unknown>".
                return availableLanguages.FirstOrDefault(l => l.ID == id)?.Label ?? "<unknown>";
            }
        }

        public class KeyBindingScope : SettingScope
        {
            public override IEnumerable<IUIBlock> CreateUIBlocks(UserSettings allSettings, Setting setting)
            {
                var realSetting = (Setting<TwoSlotKeyBinding>) setting;
                // The current binding is read once here, so the button texts show the keys as they
                // were when the blocks were generated.
                var keybind = allSettings.Get(realSetting);

                yield return new BHorizontal("height", -1f, "width", -1f, "padding", UnityEngine.Vector4.zero, "spacing", 4f);

                for (var slot = 0; slot < 2; slot++)
                {
                    var buttonLabel = KeyLabels.GetDisplayName(keybind.GetKey(slot));
                    // The reference is the setting ID plus the slot; for example, a setting "zoom"
                    // yields "zoom/0" and "zoom/1". The same string is passed to the change
                    // dialog.
                    var referenceName = $"{setting.ID}/{slot}";
                    yield return new BGenericButton
                    {
                        Prefab = "BlkHVKeyBindingSlot",
                        FlexibleHeight = 1,
                        FlexibleWidth = 1,
                        Action = referenceName,
                        Text = buttonLabel,
                        Callback = MakeSwitchKeyFn(allSettings, setting, slot)
                    };
                }

                yield return Block.End();
            }

            /// <summary>
            /// Each slot gets its own closure that captures the slot index. Clicking it opens
            /// HVKeyBindingChange with the clicked button's block list and that reference.
            /// </summary>
            private Action<HVBlockList> MakeSwitchKeyFn(UserSettings allSettings, Setting setting, int slot)
            {
                return blockList =>
                {
                    var vs = G.World.Services.Get<Meve.Worlds.Views.ViewSystem>();
                    var referenceName = $"{setting.ID}/{slot}";
                    HVKeyBindingChange.Spawn(vs, new HVKeyBindingChange.Settings{
                        settingModel = allSettings,
                        binding = (Setting<TwoSlotKeyBinding>) setting,
                        blockList = blockList,
                        referenceId = referenceName,
                        slot = slot
                    });
                };
            }
        }
        
        /// <summary>
        /// One shared, stateless instance serves every boolean setting.
        /// </summary>
        public static readonly CheckboxScope Checkbox = new CheckboxScope();
    }
}
