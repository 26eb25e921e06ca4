/*
 * Button view over the CommandIssuer that undoes the last action through a click, the undo hotkey
 * or gamepad button 0. It is enabled only when the issuer allows undo and the game state allows
 * the undo action type. Its tooltip either names the action that would be undone or shows why undo
 * is unavailable.
 */
using System.Text.RegularExpressions;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.UI.Extensions.Hovers;
using Meve.Worlds.UI.Sources;
using Meve.Worlds.Views;
using Slipways.General.Buttons;
using Slipways.General.Cursors;
using Slipways.General.Gamepads;
using Slipways.General.Gamepads.Hints;
using Slipways.General.Gamepads.Inputs;
using Slipways.General.Keybindings;
using Slipways.General.Localizations;
using Slipways.General.UI;
using Slipways.General.UI.Tooltips;
using Slipways.General.UI.Views;
using Slipways.General.UserConfiguration;
using Slipways.Main.Commands;
using Slipways.Main.States;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Slipways.Main.Empires.Views
{
  public class VUndoButton : VButtonView<CommandIssuer>, IHoverableView, ITooltipped, ICursorOnHover, ISupportsPad
  {
    protected override void OnMount()
    {
      SetupGamepad();
    }

    protected override Setting<TwoSlotKeyBinding> HotKeyBinding => SettingKinds.KeyUndo;
    
    protected override bool ShouldBeEnabled => Target.IsUndoAllowed() && GameState.Current.ActionTypeAllowed("undo");

    protected override void ExecuteAction()
    {
      Target.AttemptUndo(UndoType.Manual);
      // Undo changes the world under the cursor, so hover and tooltips are worked out again right
      // away.
      World.Only<Hovering>().ForceRefresh();
      World.Only<UIDisplayTooltips>().ForceRefresh();
    }

    public UIResult Handle(UIEvent evt)
    {
      if (evt is UIEPointTo)
        return UIResult.Handled;

      return UIResult.Ignored;
    }
    
    static readonly Regex RColon = new Regex(":");

    public Tooltip GenerateTooltip()
    {
      // The value from IsUndoAllowed is used here as a condition and, when it fails, as the
      // tooltip text through ToString.
      var check = Target.IsUndoAllowed();
      if (check)
      {
        var checkpoint = Target.UndoCheckpoint;
        var text = (string)Localization.LS("menus.undo.last_action", null, checkpoint.UndoDescription);
        var key = SettingKinds.KeyUndo.Grab(World).PrimaryKey;

        // Inserts the hotkey tag before the first colon only, so "Undo: build" becomes "Undo<tag>:
        // build".
        text = RColon.Replace(text, KeyLabels.HotKeyTag(key) + ":", 1);

        return Tooltip.With(text, dir: Tooltip.Direction.Down, offset: Vector2.down * 8f);
      }
      else
      {
        // The unavailable case uses a 240-wide tooltip in the light text style.
        return Tooltip.With(check.ToString(), 240f, Tooltip.Direction.Down, Vector2.down * 8f, TextStyle.TooltipLight, 0f);
      }
    }
    
    public MouseCursor Cursor => button.interactable ? MouseCursor.PointyHand : MouseCursor.DefaultArrow;
    
    public PadAware PadLogic { get; private set; }
    
    private void SetupGamepad()
    {
      PadLogic = PadAware.Setup(this, pa =>
      {
        pa.SupportsHover();
        pa.Transform(transform);
        pa.Button(0).Hint("undo", HintPriority.Action).Do(SimulateClick);
      });
    }
  }
}
