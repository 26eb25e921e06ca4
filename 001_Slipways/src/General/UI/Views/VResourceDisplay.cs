/*
 * Shows one resource's amount and income in the HUD and builds that resource's tooltip. On mount,
 * and whenever any VPropValue changes its displayed value, the text container is recentred with a
 * short tween. The tooltip combines the Stock reserve, per-category flows, lines returned by
 * scripted global conditions and the resource's description. Gamepad hover goes through PadLogic,
 * which HVTooltip uses to generate the tooltip under gamepad input.
 */
using DG.Tweening;
using Meve.Extensions;
using Meve.Worlds;
using Meve.Worlds.Events;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.Views;
using Slipways.General.Animations;
using Slipways.General.GameData;
using Slipways.General.Gamepads;
using Slipways.General.Localizations;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.Tooltips;
using Slipways.Main.Empires;
using Slipways.Main.Empires.Conds;
using Slipways.Main.Empires.Flows;
using Slipways.Main.Things.Nodes;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using Slipways.Main.Things.Nodes.Products;

namespace Slipways.General.UI.Views;

public class VResourceDisplay : View<Empire>, ITooltipped, ISupportsPad
{
  public RectTransform container;
  public TextMeshProUGUI amountText;
  public TextMeshProUGUI incomeText;

  public string resource;

  public PadAware PadLogic { get; private set; }
  private float _referenceCenterX;

  protected override void OnMount()
  {
    World.EventSystem.ListenTo<VPropValue>(EventSelector.ThingsOfType<VPropValue>(), VPropValue.Events.DisplayedValueChanged, this, AnimateToCenter);
    // Every recentring is computed from the container's x at mount.
    _referenceCenterX = container.anchoredPosition.x;
    AnimateToCenter();
    SetupGamepad();
  }

  private void AnimateToCenter()
  {
    // Kills this view's running tween first, so quick value changes do not stack moves.
    DOTween.Kill(this);

    // Marking the layouts dirty makes the preferred widths below reflect the new text.
    amountText.SetLayoutDirty();
    incomeText.SetLayoutDirty();

    float amountWidth = amountText.GetPreferredValues().x;
    float incomeWidth = incomeText.GetPreferredValues().x;
    // With amount 60, income 20 and reference 100, the target is 20 + 100 + 4 = 124, reached in
    // 0.2 s. Differences under 0.005 start no tween.
    float need = ((amountWidth - incomeWidth) * 0.5f) + _referenceCenterX + 4;
    if (Mathf.Abs(container.anchoredPosition.x - need) > 0.005f)
      container.DoAnchoredMove(new Vector2(need, 0), 0.2f).SetEase(Ease.OutCubic).SetId(this);
  }

  /// <summary>
  /// Pointing at the display is handled; every other event is ignored.
  /// </summary>
  public UIResult Handle(UIEvent evt) => evt switch
  {
    UIEPointTo point => UIResult.Handled,
    _ => UIResult.Ignored,
  };

  public Tooltip GenerateTooltip()
  {
    var blocks = new List<IUIBlock>();

    var stock = World.Only<Stock>();
    var res = StackedDataDriven<Resource>.All[resource];

    // Resource & reserve
    string title = $"{res.LName}: {stock.Reserve(res)}{res.Suffix}{res.SpriteText}";
    var modifierChange = stock.ModifierChanges[res];
    // A nonzero modifier change is appended to the header as a per-year note.
    if (modifierChange != 0)
    {
      string change = $"({modifierChange}{res.Suffix}{Localization.LS("cost.suffix.per_year")})";
      title += TextStyle.TooltipLightComment.Apply(change);
    }
    title = TextStyle.TooltipHeader.Apply(title);
    blocks.Add(Block.Text(title));

    // Groups shown flows of this resource by type ordinal, largest first within a type: flows 50
    // and 30 of ordinal 2 give keys 199950 and 199970. The grouping holds while flows stay under
    // 100,000.
    var flows = stock.TotalFlowsByCategory.Where(pair => pair.Key.Item2 == res)
      .Where(pair => pair.Key.Item1.FlowType.IsShown)
      .OrderBy(pair => (pair.Key.Item1.FlowType.EnumOrdinal * 100_000) - pair.Value);

    var includedFlows = false;
    foreach (var pair in flows)
    {
      var category = pair.Key.Item1;
      var totalFlow = pair.Value;

      if (totalFlow == 0)
        continue;

      includedFlows = true;

      // Column of the thing
      var label = TextStyle.TooltipColumns.Apply(category.LName.CapitalizeFirst());

      // Column of the flow
      var flowText = category.Format(pair.Key.Item2, totalFlow);
      flowText = TextStyle.TooltipColumns.Apply(flowText);

      var columns = new BColumns().Height(17f).AutoAdjustHeight(15, 2).Column(160, 0, label).Column(90, 1, flowText);
      blocks.Add(columns);
    }

    // Per-resource information
    var methodName = "resource_info_" + resource;
    List<string> strings = new();
    // Each global condition supporting resource_info_<resource> runs under the scripting guard,
    // and every returned item becomes a text line.
    foreach (var condition in World.Only<GlobalConditions>().Supporting(methodName))
    {
      var list = G.Scripting.RunGuarded(() => condition.GetMethod<Func<IList>>(methodName)(), null);
      strings.AddRange(list.Cast<object>().Select(s => s.ToString()));
    }

    var hasExtraResInfo = strings.Count > 0;
    foreach (var str in strings)
    {
      blocks.Add(Block.Text(str, default, default, TextStyle.TooltipText));
    }

    // The spacer follows the flow rows only when no script lines sit between them and the
    // description.
    if (includedFlows && !hasExtraResInfo)
      blocks.Add(Block.Space(5));

    // Flavor
    string flavor = TextStyle.TooltipAside.Apply(res.LDescription);
    blocks.Add(Block.Text(flavor));

    // stayOnTop stops HVTooltip.Spawn from moving this tooltip to the bottom of its layer.
    return new Tooltip() { width = 270, offset = Vector3.zero, contents = blocks, direction = Tooltip.Direction.Down, stayOnTop = true };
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
