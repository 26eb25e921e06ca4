/*
 * Describes user settings. An untyped base holds the ID, label, groups, scope and tooltip, and the
 * typed Setting<T> supplies the default value and an optional applier. The label and tooltip
 * localization keys derive from the snake-cased ID. Grab reads a value from the world's
 * UserSettings and falls back to the default when there is no world or no settings. SettingGroup
 * lists the five groups settings are sorted into.
 */
using System;
using Meve.Enums;
using Meve.Worlds;
using Slipways.General.Localizations;
using Slipways.General.Strings;
using Slipways.General.UI;
using Slipways.General.UI.Tooltips;
using UnityEngine;

#nullable disable

namespace Slipways.General.UserConfiguration
{
    public abstract class Setting
    {
        public string ID { get; set; }
        public LocalizedString LabelOverride { get; set; }
        /// <summary>
        /// Uses the key "setting." plus the snake-cased ID unless LabelOverride is set.
        /// </summary>
        public LocalizedString Label => LabelOverride ?? Localization.LS($"setting.{ID.ToSnake()}");
        public SettingGroup[] Groups { get; set; }
        public SettingScope Scope { get; set; }
        /// <summary>
        /// Write-only shortcut that replaces Groups with a one-element array.
        /// </summary>
        public SettingGroup Group { set => Groups = new[] { value }; }

        public abstract object GetDefaultValue();
        public abstract void Apply(World world, object value); 
        public bool IsDelayedUntilCommit { get; set; }

        /// <summary>
        /// Returns a generator, so the translation check runs each time the tooltip is built; it
        /// gives Tooltip.Empty when no ".desc" text is translated.
        /// </summary>
        public Func<Tooltip> GetTooltipGenerator() => () =>
        {
            var tipID = $"setting.{ID.ToSnake()}.desc";
            if (Localization.IsTranslated(tipID))
            {
                return Tooltip.With(TextStyle.TooltipLight.Apply(Localization.LS(tipID)), 250,
                    dir: Tooltip.Direction.RightWithTopsAligned,
                    offset: Vector2.right * 5f);
            }
            return Tooltip.Empty;
        };
    }
    public class Setting<T> : Setting
    {
        public Func<T> DefaultValue { get; set; }
        public Action<World, T> Applier { get; set; }

        /// <summary>
        /// DefaultValue must be assigned, and the result is returned boxed.
        /// </summary>
        public override object GetDefaultValue() => DefaultValue();

        /// <summary>
        /// Does nothing without an Applier; a value that is not a T makes the cast throw
        /// InvalidCastException.
        /// </summary>
        public override void Apply(World world, object value) => Applier?.Invoke(world, (T)value);

        public T Grab(World world)
        {
            // A null world makes the null-conditional yield null, so the pattern fails and the
            // default is returned.
            if (world?.Any<UserSettings>() is UserSettings settings)
            {
                return settings.Get(this);
            }
            return (T)GetDefaultValue();
        }
    }
    public class SettingGroup : RichEnum
    {
        public LocalizedString LName { get; private set; }
        protected SettingGroup(string enumName, LocalizedString name) : base(enumName)
        {
            LName = name;
        }

        public static readonly SettingGroup Video = new(nameof(Video), Localization.LS("setting.group_video"));
        public static readonly SettingGroup Audio = new(nameof(Audio), Localization.LS("setting.group_audio"));
        public static readonly SettingGroup UI = new(nameof(UI), Localization.LS("setting.group_ui"));
        public static readonly SettingGroup Controls = new(nameof(Controls), Localization.LS("setting.group_controls"));
        public static readonly SettingGroup Accessibility = new(nameof(Accessibility), Localization.LS("setting.group_accessibility"));
        public static readonly SettingGroup[] All = new[] { Video, Audio, UI, Controls, Accessibility };
    }
}
