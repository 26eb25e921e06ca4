using Meve.Extensions;
using Slipways.General.Cursors;
using static Slipways.General.G;
using Slipways.General.UI;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.Paged;
using Slipways.General.UI.Tooltips;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.Toplevel.Preps.Views;

internal class BNavigationButton : IUIBlock
{
    private PageBarButton _button;
    private bool _gamepad;

    public BNavigationButton(PageBarButton button, bool gamepadMode)
    {
        _button = button;
        _gamepad = gamepadMode;
    }

    /// <summary>
    /// Spawns the navigation button block, using the gamepad prefab variant whose name carries a
    /// "Gamepad" suffix when gamepad mode is on.
    /// </summary>
    public void AddTo(HVBlockList list)
    {
        var prefix = "BlkHVNavigationButton";
        if (_gamepad)
        {
            prefix += "Gamepad";
        }
        var button = list.ViewSystem.SpawnHeadless<BlkHVAnimButton>(null, prefix);
        button.SetText("MainText", _button.Label);
        if (_gamepad)
        {
            var iconName = $"pad_btn{_button.PadButton}";
            button.SetImage("GamepadIcon", IconResolver.Resolve(iconName), null, true, 32f);
            // The pad icon is dimmed to quarter alpha when the button is unavailable, so it
            // matches the disabled button state.
            var col = _button.Available ? Color.white : Color.white.WithAlpha(0.25f);
            button.SetImageProps("GamepadIcon", img => img.color = col);
        }
        button.SetEnabled(_button.Available);
        button.SetAction(list, _button);
        button.SetCursor(MouseCursor.PointyHand);
        button.SkipAnimations();
        // The warning tooltip is attached only to unavailable buttons; available ones get no
        // tooltip.
        if (!_button.Available)
        {
            button.SetTooltip(() => Tooltip.With(
                TextStyle.TooltipWarning.Apply(_button.Available.ToString()),
                240,
                Tooltip.Direction.Up,
                null,
                TextStyle.TooltipLight));
        }

        list.Add(this, button);
    }
}
