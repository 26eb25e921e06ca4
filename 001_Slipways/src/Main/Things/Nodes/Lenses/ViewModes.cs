using System.Linq;
using Meve.Enums;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.UI.Sources;

namespace Slipways.Main.Things.Nodes.Lenses;

/// <summary>
/// Model that represents the current lens modes that are used to change how map nodes are visualized.
/// </summary>
[Transient]
public class ViewModes : Model, IGlobalKeyHandler
{
    /// <summary>
    /// Built per session and never persisted, so every load starts in the standard view.
    /// </summary>
    public ViewMode ActiveMode { get; private set; } = ViewMode.StandardView;

    public System.Collections.Generic.IReadOnlyList<ViewMode> AvailableViews => RichEnum.AllValuesOfType<ViewMode>().ToArray();

    /// <summary>
    /// Cycles to the next lens mode that is available, and returns it.
    /// </summary>
    public ViewMode SwitchToNext()
    {
        var list = RichEnum.AllValuesOfType<ViewMode>().ToList();
        // Wraps to the first mode after the last. If the active mode is missing from the list,
        // IndexOf gives -1 and the cycle starts at the first mode.
        var idx = (list.IndexOf(ActiveMode) + 1) % list.Count;
        SwitchTo(list[idx]);
        return list[idx];
    }

    public void SwitchToStandard()
    {
        SwitchTo(ViewMode.StandardView);
    }

    public void SwitchTo(ViewMode mode)
    {
        ActiveMode = mode;
        // Notifies the model's observers so the map redraws with the new lens.
        TriggerChange();
    }

    /// <summary>
    /// The first mode whose hotkey matches wins and consumes the key; other keys pass through to
    /// other handlers.
    /// </summary>
    public UIResult Handle(UIEvent evt)
    {
        if (evt is UIEKeyDown kd)
        {
            foreach (var mode in AvailableViews)
            {
                if (mode.HotKey.Grab(World).MatchesEvent(kd))
                {
                    SwitchTo(mode);
                    return UIResult.Handled;
                }
            }
        }
        return UIResult.Ignored;
    }
}
