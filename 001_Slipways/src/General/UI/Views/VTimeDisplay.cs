/*
 * Shows the current date in the HUD and builds its tooltip, which has a date header and a line on
 * the months left in the year. Gamepad hover is set up on mount through PadLogic.
 */
using Meve.Extensions;
using Meve.Utilities;
using Meve.Worlds;
using Meve.Worlds.Events;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.Views;
using Slipways.General.Gamepads;
using Slipways.General.Localizations;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.Tooltips;
using Slipways.General.UserConfiguration;
using Slipways.Main.Empires;
using Slipways.Main.Empires.Conds;
using Slipways.Main.Empires.Dates;
using System.Collections.Generic;
using UnityEngine;

namespace Slipways.General.UI.Views;

public class VTimeDisplay : View<Empire>, ITooltipped, ISupportsPad
{
  public RectTransform container;

  public PadAware PadLogic { get; private set; }

  protected override void OnMount()
  {
    SetupGamepad();
  }

  public UIResult Handle(UIEvent evt) => evt switch
  {
    UIEPointTo point => UIResult.Handled,
    _ => UIResult.Ignored,
  };

  public Tooltip GenerateTooltip()
  {
    List<IUIBlock> blocks = new();

    var date = World.Only<Empire>().Time.Date;
    // Numbered months are off when no UserSettings exists. Tags are stripped from the date string
    // before it enters the header.
    var useNumbers = World.Any<UserSettings>()?.Get<bool>(SettingKinds.NumberedMonths) ?? false;
    var months = RichText.StripTags(date.LDisplayString(useNumbers, showAsTimeLeft: false, turnLimit: 0));
    var title = Localization.L("menus.hud.date.header", "Current date: {1}", months);
    title = TextStyle.TooltipHeader.Apply(title);
    blocks.Add(Block.Text(title));

    int monthsLeft = date.MonthsUntilNextTurn;
    string description = Localization.L("menus.hud.date.months_until_end", "*{1}* remaining until end of year.", Localization.Plural(monthsLeft, "unit.month"));
    // Any extra date information from global conditions, joined by newlines, replaces the
    // months-remaining line instead of being added to it.
    var extraInfo = World.Only<GlobalConditions>().ExtraInformationFor("date").JoinToString("\n");
    if (!string.IsNullOrEmpty(extraInfo))
      description = extraInfo;

    blocks.Add(Block.Text(description, style: TextStyle.TooltipAside));

    // stayOnTop is left unset, so Spawn may move this tooltip to the bottom of its layer.
    return new Tooltip() { width = 270, offset = Vector3.zero, contents = blocks, direction = Tooltip.Direction.Down };
  }

  private void SetupGamepad()
  {
    PadLogic = PadAware.Setup(this, pa =>
    {
      pa.SupportsHover();
      pa.Transform(container);
    });
  }
}
