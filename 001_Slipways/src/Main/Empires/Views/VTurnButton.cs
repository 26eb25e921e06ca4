using System.Collections.Generic;
using System.Linq;
using Meve.Utilities;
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
using Slipways.Main.Commands.Explicit;
using Slipways.Main.Costs;
using Slipways.Main.States;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.Main.Empires.Views
{
  /// <summary>
  /// Skip-turn button; while hovered it reports a time cost so cost displays can preview what
  /// skipping spends.
  /// </summary>
  public class VTurnButton : VButtonView<Time>, IHoverableView, ITooltipped, ICursorOnHover, ISupportsPad
  {
    private ReportsCost _reporter;
    /// <summary>
    /// A fixed cost of 100 time, used only to preview the skip on hover; the skip command itself
    /// does not use it.
    /// </summary>
    static readonly ISingleCost[] FakeCost = new ISingleCost[]
    {
      new TimeCost(100),
    };

    protected override void OnMount()
    {
      base.OnMount();
      // The reporter reads ReportedCosts lazily, so it must be told when hover changes;
      // WhenHoverChanges does that.
      _reporter = World.Add(new ReportsCost(ReportedCosts));
      ListenTo(Hovering.Events.HoverChanged, WhenHoverChanges);      
      SetupGamepad();
    }

    protected override Setting<TwoSlotKeyBinding> HotKeyBinding => SettingKinds.KeySkipTurn;
    
    protected override bool ShouldBeEnabled => GameState.Current.ActionTypeAllowed("skip_year");

    protected override void ExecuteAction()
    {
      // A skip that ShouldBePrevented blocks ends here without issuing a command.
      if (GameState.Current.ShouldBePrevented(PreventableAction.SkipYear))
      {
        return;
      }
      
      World.Only<CommandIssuer>().Issue(new SkipToNextTurn(World));
    }

    public UIResult Handle(UIEvent evt)
    {
      // Pointing at the button is consumed so the pointer does not also target the map beneath;
      // other events are ignored.
      if (evt is UIEPointTo)
        return UIResult.Handled;

      return UIResult.Ignored;
    }

    public Tooltip GenerateTooltip()
    {
      var text = "menus.skip_year.tooltip".L("Skip to next year");
      var binding = SettingKinds.KeySkipTurn.Grab(World);
      // Falls back to the second slot when the first key slot is unbound.
      var primary = binding.Key1 ?? binding.Key2;
      text += KeyLabels.HotKeyTag(primary);

      return Tooltip.With(text, direction: Tooltip.Direction.Down, offset: Vector2.down * 8f);
    }
    
    public MouseCursor Cursor => button.interactable ? MouseCursor.PointyHand : MouseCursor.DefaultArrow;
    
    private void WhenHoverChanges()
    {
      _reporter.SignalChange();
    }
    
    private IEnumerable<ISingleCost> ReportedCosts()
    {
      if (World.Only<Hovering>().IsHovered(this))
        return FakeCost;

      return Enumerable.Empty<ISingleCost>();
    }
    
    public PadAware PadLogic { get; private set; }
    
    private void SetupGamepad()
    {
      PadLogic = PadAware.Setup(this, pa =>
      {
        pa.SupportsHover();
        pa.Transform(transform);
        pa.Button(0).Hint("skip_to_next_year").Do(SimulateClick);
      });
    }
  }
}
