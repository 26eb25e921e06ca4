/*
 * Base class for shelf buttons. Each subclass supplies an ID, an icon, availability flags and a
 * click reaction. The shared tooltip looks up localized text under "ui.button.<ButtonID>.tooltip"
 * and, when a hotkey setting exists, appends a tag for that setting's primary key.
 */
using Meve.Worlds.Elements;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.UI.Events;
using Slipways.General.Keybindings;
using Slipways.General.Localizations;
using Slipways.General.UI;
using Slipways.General.UI.Tooltips;
using Slipways.General.UserConfiguration;
using UnityEngine;

namespace Slipways.Main.Shelves;

[Transient]
public abstract class ShelfButton : Element<UIMShelf>
{
    public abstract string ButtonID { get; }
    public abstract string Icon { get; }

    public abstract bool IsAvailable { get; }
    public abstract bool IsEnabled { get; }

    public virtual float IconSize => 50;

    public virtual bool HasSecondaryAction => false;
    public abstract void Reaction(UIEMouseDown evt);

    public virtual void SecondaryReaction(UIEMouseDown evt) { }

    /// <summary>
    /// Null means the button has no hotkey: VShelf skips it when matching key presses, and its
    /// tooltip gets no key tag.
    /// </summary>
    public virtual Setting<TwoSlotKeyBinding>? HotKey => null;
    public virtual Tooltip GenerateTooltip()
    {
        string text = (string) Localization.LS($"ui.button.{ButtonID}.tooltip");
        if (HotKey is not null)
        {
            var whatHotkey = HotKey.Grab(World).PrimaryKey;
            text += KeyLabels.HotKeyTag(whatHotkey);
        }
        return Tooltip.With(text, dir: Tooltip.Direction.Up, style: TextStyle.TooltipLight);
    }
}
