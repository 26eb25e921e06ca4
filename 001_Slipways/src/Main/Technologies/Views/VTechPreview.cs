/*
 * Shows the details of the tech selected on the technology tab: heading, level, cost, upgrade
 * links, effects, invent button and problems, each in its own block list. Model changes call
 * UpdateView, which rebuilds through Show only when the selected tech differs from the one shown.
 * Show discards the old lists, spawns new ones and raises ContentsChanged so listeners can rescan
 * navigable elements. The first Show slides the panel in from off-screen, and later ones give it a
 * short bump. Activations from link and invent blocks come back to RespondTo as a KnownTech or the
 * "invent" string.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Meve.Extensions;
using Meve.Utilities;
using Meve.Worlds.Attributes;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.Views;
using Slipways.General;
using Slipways.General.Animations;
using Slipways.General.Gamepads;
using Slipways.General.Localizations;
using Slipways.General.UI;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.Tooltips;
using Slipways.Main.States;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using MouseCursor = Slipways.General.Cursors.MouseCursor;

namespace Slipways.Main.Technologies.Views;

[UsesPrefab("Tabs/VTechPreview")]
public class VTechPreview : View<UIMTechnologyTab>, IUIAware
{
  public static class Events
  {
    public static readonly Event<VTechPreview> ContentsChanged = new Event<VTechPreview>("ContentsChanged");
  }
  
  public RectTransform container;
  public RectTransform detailsContainer;
  public RectTransform effectsContainer;
  public RectTransform buttonContainer;
  public RectTransform problemContainer;
  public RectTransform problemBg;
  public TMP_Text headingText;

  private HVBlockList _details = null;
  private HVBlockList _effects = null;
  private HVBlockList _buttons = null;
  private HVBlockList _problems = null;
  /// <summary>
  /// Stays false until the first Show, which uses it to pick AnimateIn over Bump.
  /// </summary>
  private Latch<bool> _opened = (Latch<bool>) false;
  /// <summary>
  /// Holds the tech last passed to Show; it is null until something is selected.
  /// </summary>
  private Latch<KnownTech> _showing = (Latch<KnownTech>) (KnownTech)null;

  public KnownTech CurrentlyShowing => _showing.Value;
  public bool IsOpen => _opened.Value;

  protected override void OnMount()
  {
    // Rebuilding first makes rect.width current, so the panel starts hidden exactly its own width
    // to the left.
    LayoutRebuilder.ForceRebuildLayoutImmediate(container);
    container.anchoredPosition = Vector2.left * container.rect.width;
    
    Target.ListenTo<Meve.Worlds.Models.Model>(Meve.Worlds.Models.Model.Events.AfterChanged, UpdateView, this);
  }

  /// <summary>
  /// Visible width of the panel: 0 while it is hidden at minus its width, and 295 for a 300-wide
  /// panel resting at -5 after AnimateIn.
  /// </summary>
  public float EffectiveWidth => container.rect.width + container.anchoredPosition.x;

  public UIResult Handle(UIEvent evt) => UIResult.Handled;
  
  private void UpdateView()
  {
    // Show reads _showing.Value afterwards, so the latch must hold the new selection once WasNot
    // reports a change.
    if (_showing.WasNot(Target.SelectedTech))
    {
      Show(_showing.Value);
    }
  }

  void Show(KnownTech tech)
  {
    // Only the first Show flips the latch and slides the panel in; later calls bump the already
    // open panel.
    if (_opened.WasNot(true))
    {
      AnimateIn();
    }
    else
    {
      Bump();
    }
    
    // Old lists are discarded first, without animation, so the new ones replace them in the same
    // containers.
    _details?.Discard(animated: false);
    _effects?.Discard(animated: false);
    _buttons?.Discard(animated: false);
    _problems?.Discard(animated: false);

    headingText.text = General.G.Templating.ProcessString(TitleText(tech));
    
    _details = HVBlockList.Spawn(this, detailsContainer, GenerateDetails(tech));
    _effects = HVBlockList.Spawn(this, effectsContainer, GenerateEffectStuff(tech));
    _buttons = HVBlockList.Spawn(this, buttonContainer, GenerateButton(tech));
    _problems = HVBlockList.Spawn(this, problemContainer, GenerateProblems(tech));
    // Only details (tech links) and buttons (invent) produce actions; effects and problems are
    // display only.
    _details.ListenToActivations(RespondTo, this);
    _buttons.ListenToActivations(RespondTo, this);

    // An invented tech has nothing left to invent, so the button and the problem background are
    // hidden.
    problemBg.gameObject.SetActive(!tech.IsInvented);
    buttonContainer.gameObject.SetActive(!tech.IsInvented);
    
    // VTechSelector listens for this to rebuild gamepad navigation around the newly spawned lists.
    Trigger(Events.ContentsChanged, this);
  }

  void RespondTo(object action)
  {
    // "invent" is the action set by BInventTechButton; a KnownTech comes from a BTechLink.
    if (action is "invent")
    {
      Target.InventSelected();
    }
    else if (action is KnownTech tech)
    {
      Target.SelectTech(tech);
    }
  }

  string TitleText(KnownTech tech)
  {
    string title = tech.LName;
    // An upgrade gets a second line marking it, and the whole title is uppercased after that line
    // is added.
    if (tech.IsUpgrade)
    {
      title += "\n" + Localization.LS("tech.detail.upgrade_of", "[s:TechSubHeader]upgrade[/s]");
    }
    title = RichText.Uppercase(title);
    return title;
  }

  IEnumerable<IUIBlock> GenerateButton(KnownTech tech)
  {
    yield return new BInventTechButton(tech);
  }

  IEnumerable<IUIBlock> GenerateProblems(KnownTech tech)
  {
    // Reasons are shown even when invention is allowed, but then in a comment style instead of the
    // problem style; with no reasons, no block is yielded at all.
    var permission = tech.CanBeInvented(true);
    var problems = permission.Reasons?.JoinToString("\n");
    if (!string.IsNullOrEmpty(problems))
    {
      var style = permission ? TextStyle.TechAvailabilityComments : TextStyle.TechProblems;
      var block = new BText(problems, null, null, null, style);
      block.SetAlignment(TextAlignmentOptions.Center);
      yield return block;
    }
  }
  
  IEnumerable<IUIBlock> GenerateEffectStuff(KnownTech tech)
  {
    List<IUIBlock> blocks = new List<IUIBlock>();
    blocks.AddRange(TechEffects(tech));
    return blocks;
  }

  IEnumerable<IUIBlock> TechEffects(KnownTech tech)
  {
    var effects = tech.Kind.LEffectsDescription;
    yield return Block.Text(effects);
  }
  
  IEnumerable<IUIBlock> GenerateDetails(KnownTech tech)
  {
    List<IUIBlock> blocks = new List<IUIBlock>();
    blocks.AddRange(LevelRangeDetails(tech));
    blocks.AddRange(CostDetails(tech));
    blocks.AddRange(UpgradeDetails(tech));
    blocks.AddRange(DownstreamTechDetails(tech));
    blocks.AddRange(AvailabilityDetails(tech));
    return blocks;
  }

  IEnumerable<IUIBlock> LevelRangeDetails(KnownTech tech)
  {
    // An invented tech shows only an "already invented" header; others show their base level plus
    // any reasons returned by CanInvent with no extra conditions.
    if (tech.IsInvented)
    {
      yield return Block.PlainWindow();
      yield return DetailHeader(Localization.LS("tech.detail.invented", ":check:<space=1em>Already invented"), "");
    }
    else
    {
      var levelsText = Localization.LS("tech.detail.levels.header", "Available on:");
      var levelsValue = Localization.LS("tech.detail.levels.value", "level {1}", tech.BaseTier);
      yield return Block.PlainWindow();
      yield return DetailHeader(levelsText, levelsValue);
      var validity = World.Only<TechSystem>().CanInvent(tech, InventabilityConditions.None);
      if (!validity && validity.Reasons?.Count > 0)
      {
        var problem = validity.Reasons.JoinToString("\n");
        yield return Block.Text(problem, style: TextStyle.TechDetail);
      }
    }
  }
  
  IEnumerable<IUIBlock> CostDetails(KnownTech tech)
  {
    // The hide_costs tag drops the whole cost section, including its window.
    if (tech.Tags.Contains("hide_costs")) yield break;

    // When the cost is discounted, the current cost is followed by the base amount in comment
    // style: a current cost of 8 against a base of 10 shows the description of 8, then (10).
    var differentFromBase = tech.CurrentCost.CompareTo(tech.BaseCost) != 0;
    string costItself = differentFromBase
      ? $"{tech.CurrentCost.Description()}[s:Comment]({tech.BaseCost.Amount})[/s]"
      : tech.CurrentCost.Description();
    
    LocalizedString costText = Localization.LS("tech.detail.cost.header", "Cost:");
    string discounts = null;
    // Each discount reason becomes its own sentence on a separate line; without discounts, no text
    // block follows the header.
    if (tech.GetDiscounts().Any()) {
      discounts = tech.GetDiscounts().Select(d => Localization.MakeSentence(d.Reason)).JoinToString("\n");
    }

    yield return new BWindow(null);
    yield return DetailHeader(costText, costItself);
    if (discounts != null)
    {
      yield return Block.Text(discounts, style: TextStyle.TechDetail);
    }
  }

  IEnumerable<IUIBlock> UpgradeDetails(KnownTech tech)
  {
    if (tech.IsUpgrade)
    {
      yield return new BWindow(null, "spacing", 2f);
      yield return DetailHeader(Localization.LS("tech.detail.upgrade_for.header", "Upgrade for:"), "");
      yield return Block.Space(6);
      
      TechSystem technology = World.Only<TechSystem>();
      // Only techs whose status is above Unknown are linked, so fewer links than UpgradeFor
      // entries may appear.
      foreach (var kind in tech.Kind.UpgradeFor)
      {
        if (technology.Status(kind) > TechStatus.Unknown)
        {
          yield return new BTechLink(technology.Tech(kind));
        }
      }
    }
  }

  IEnumerable<IUIBlock> DownstreamTechDetails(KnownTech tech)
  {
    TechSystem technology = World.Only<TechSystem>();
    if (tech.HasUpgrades)
    {
      yield return new BWindow(null, "spacing", 2f);
      yield return DetailHeader(Localization.LS("tech.detail.upgrades.header", "Upgrades:"), "");
      yield return Block.Space(6);
      
      // Upgrades are ordered by a key built from the base tier followed by the localized name.
      foreach (var kind in tech.Upgrades.OrderBy(t => t.BaseTier + t.LName))
      {
        var upgrade = technology.Tech(kind);
        yield return new BTechLink(upgrade);
      }
    }
  }

  IEnumerable<IUIBlock> AvailabilityDetails(KnownTech tech)
  {
    // Race availability is shown only for root techs, and is skipped when the races yield no
    // names.
    if (!tech.IsRoot) yield break;

    string availability = Localization.L("tech.detail.available_to", "Available to:");
    var races = tech.Kind.Races;
    var raceString = races.Select(r => r.LReference).JoinToString(", ");
    if (raceString == "") yield break;

    yield return new BWindow(null);
    yield return DetailHeader(availability, "");
    yield return Block.Text(raceString, style: TextStyle.TechDetail);
  }

  /// <summary>
  /// The left label is wrapped in asterisks and followed by the value; headers without a value pass
  /// an empty right side.
  /// </summary>
  IUIBlock DetailHeader(string left, string right)
  {
    return Block.Text($"*{left}* {right}", 0);
  }
  
  void AnimateIn()
  {
    // Kills any running tween with this id so that AnimateIn and Bump never move the container at
    // the same time.
    DOTween.Kill(this);
    container
      .DoAnchoredMove(Vector2.left * 5, 0.3f)
      .SetEase(Tweening.OutOvershoot(0.01f))
      .SetId(this);
  }
  
  void Bump()
  {
    DOTween.Kill(this);
    // Snaps the panel 60 units left and eases it back to -5, giving a visible jolt when the shown
    // tech changes.
    container.anchoredPosition = Vector2.left * 60;
    container
      .DoAnchoredMove(Vector2.left * 5, 0.2f)
      .SetEase(Tweening.OutOvershoot(0.05f))
      .SetId(this);
  }

  /// <summary>
  /// VTechSelector scans both lists for pad navigation and makes the invent button's pad logic the
  /// default focus.
  /// </summary>
  public (HVBlockList[], IPadAware) GamepadNavigableElements()
  {
    var invent = _buttons.FindBlock<BlkHVBaseButton>("invent");
    return (new [] { _buttons, _details }, invent.PadLogic );
  }
}

/// <summary>
/// Invent button block, enabled only when the tech passes CanBeInvented(true) and the current game
/// state allows the action "invent/" followed by the tech's kind.
/// </summary>
public class BInventTechButton : IUIBlock
{
  private KnownTech _tech;

  public BInventTechButton(KnownTech tech)
  {
    _tech = tech;
  }
  
  public void AddTo(HVBlockList list)
  {
    var button = list
      .ViewSystem
      .SpawnHeadless<BlkHVBaseButton>(null, "BlkHVBigRightButton");
    
    button.SetText("MainText", RichText.Uppercase(Localization.LS("tech.detail.invent_button", "Invent")));

    var validity = _tech.CanBeInvented(true);
    var allowed = GameState.Current.ActionTypeAllowed($"invent/{_tech.Kind}");
    button.SetEnabled(validity && allowed);
    // "invent" is the action that VTechPreview.RespondTo and the selector's left-navigation rule
    // look for.
    button.SetAction(list, "invent");
    
    button.SetTransparent(false);
    button.SetCursor(MouseCursor.PointyHand);
    list.Add(this, button);
  }
}

/// <summary>
/// Clickable link whose action is the KnownTech itself, so activating it selects that tech.
/// </summary>
public class BTechLink : IUIBlock
{
  private KnownTech _tech;

  public BTechLink(KnownTech tech)
  {
    _tech = tech;
  }

  public void AddTo(HVBlockList list)
  {
    var button = list
      .ViewSystem
      .SpawnHeadless<BlkHVTechButton>(null, "BlkHVTechButtonLink");
    
    button.SetText("MainText", _tech.LName);
    
    var resource = _tech.Source.SourceIcon;
    // The source icon appears only for an uninvented tech that has one; otherwise the image is
    // hidden while the Source element stays shown.
    if (resource != null && !_tech.IsInvented)
    {
      button.SetImage("Source", resource, size: Vector2.one * 42);
    }
    else
    {
      button.HideImage("Source");
      button.Show("Source");
    }

    // An uninvented tech that cannot be invented yet is darkened and shows a padlock with its base
    // tier; an invented one is greened and checked instead.
    if (!_tech.IsInvented && !_tech.World.Only<TechSystem>().CanInvent(_tech, InventabilityConditions.None))
    {
      button.SetText("Padlock", _tech.BaseTier.ToString());
      button.Show("Darkening");
    }

    if (_tech.IsInvented)
    {
      button.Show("Greening");
      button.Show("Checkmark");
    }

    button.SetAction(list, _tech);
    button.SetCursor(MouseCursor.PointyHand);
    button.SetTooltip(() => Tooltip.With(
      TechTooltips.Known(_tech),
      400,
      Tooltip.Direction.Up, Vector3.up * 5));
    
    list.Add(this, button);
  }
}
