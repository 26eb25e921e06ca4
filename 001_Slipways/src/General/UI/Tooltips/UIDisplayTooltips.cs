/*
 * Keeps a single tooltip view in step with the hovered UI element. Each hover change discards the
 * previous view and spawns a fresh one when the new hover implements ITooltipped, while
 * ForceRefresh rebuilds the view for the current hover.
 */
using Meve.Worlds.Elements;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Extensions.Hovers;
using Meve.Worlds.Views;

namespace Slipways.General.UI.Tooltips;

[Transient]
public class UIDisplayTooltips : Element<UISystem>
{
    private Hovering _hoverSystem = null!;
    private ITooltipped? _tooltipped;
    private HVTooltip? _tooltipView;

    protected override void OnInitialize()
    {
        _hoverSystem = World.Only<Hovering>();
        _hoverSystem.ListenTo(Model.Events.AfterChanged, HoverChanged, this);
    }

    private void HoverChanged()
    {
        var newHover = _hoverSystem.Hovered;
        // Repeated notifications for the same target keep the existing view.
        if (newHover == _tooltipped) return;

        if (_tooltipView != null)
        {
            _tooltipView.Discard();
            _tooltipView = null;
        }
        _tooltipped = newHover as ITooltipped;

        if (_tooltipped != null)
        {
            _tooltipView = HVTooltip.Spawn(Services.Get<ViewSystem>(),
                new HVTooltip.Settings { Source = _tooltipped });
        }
    }

    public void ForceRefresh()
    {
        _tooltipView?.Discard();
        _tooltipView = null;
        // Clearing the remembered target gets past the early return in HoverChanged, so the same
        // hover receives a new view.
        _tooltipped = null;
        HoverChanged();
    }
}
