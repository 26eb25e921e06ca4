using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Meve.Utilities;
using Meve.Worlds.Attributes;
using Meve.Worlds.UI.Events;
using Meve.Worlds.Views;
using Slipways.General.Gamepads;
using Slipways.General.Gamepads.Inputs;
using Slipways.General.Localizations;
using Slipways.General.UI;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.Huds;
using Slipways.Main.Commands;
using Slipways.Main.Empires.HUDs;
using Slipways.Main.Empires.Triggers;
using Slipways.Toplevel.Governing;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.Main.Technologies.Views;

[UsesPrefab("Tabs/VTechSelector")]
public class VTechSelector : View<UIMTechnologyTab>
{
  public CanvasGroup group;
  public RectTransform container;

  private HVBlockList _list;
  private VTechPreview _previewView;
  private PadNavGroup _png;
  
  protected override void OnMount()
  {
    Refresh();
    LayoutRebuilder.ForceRebuildLayoutImmediate(container);
    AnimateIn();

    World
      .Only<Triggering>()
      .RespondTo(Empires.Triggers.Trigger.WorldStateChanged, (_ => Target.Discard()), this, 500);
  }

  public void Bind(VTechPreview preview)
  {
    _previewView = preview;
    _previewView.ListenTo(VTechPreview.Events.ContentsChanged, RefreshGamepad, this);
  }

  private void Refresh()
  {
    _list?.Discard();
    _list = HVBlockList.Spawn(this, container, GenerateBlocks());
    _list.ListenTo<object>(Block.Events.BlockActivated, RespondTo, this);
    // Navigation is rebuilt every time the list is respawned, since the old pad items belonged to
    // the discarded blocks.
    RefreshGamepad(); 
  }

  private IEnumerable<IUIBlock> GenerateBlocks()
  {
    var technology = Target.Tech;
    
    List<IUIBlock> blocks = new List<IUIBlock>();
    
    LocalizedString header = Localization.LS("tech_selector.header", "Technology");
    blocks.Add(new BWindow(
      header, 
      "variant", BWindow.Big,
      "padding", new Vector4(4, 10, 10, 10),
      "spacing", 1));
    blocks.Add(new BScroller(520, 
      "spacing", 2,
      "reference", "scroller"));
    
    var teches =
      technology.AllUnlocked
        .Concat(technology.AllInvented)
        .OrderBy(t => (t.IsUpgrade ? 1000 : 0) + t.CurrentCost.Amount)
        .GroupBy(t => t.EffectiveTier)
        .OrderBy(t => t.Key);
      
    
    foreach (var level in teches)
    {
      var index = level.Key;
      
      blocks.Add(new BTechLevelSeparator());
      
      TechLevelInfo info = technology.InfoForLevel(index);
      blocks.Add(new BTechLevel(index, level, info));
    }
    
    // The closing separator and the range highlight come after the last tier.
    blocks.Add(new BTechLevelSeparator());
    blocks.Add(new BTechRangeHighlight());

    blocks.Add(Block.End());
    
    return blocks;
  }
  
  void AnimateIn()
  {
    TabAnimations.PopUpWindowIn(GetComponent<RectTransform>(), group, this);
  }

  void RespondTo(object action)
  {
    if (action is KnownTech tech)
    {
      Target.SelectTech(tech);
    } 
    else if (action is BTechRangeHighlight.ScrollTo scroll)
    {
      var sclr = _list.FindBlock<BlkScroller>("scroller");
      var vHeight = sclr.scrollRect.viewport.rect.height;
      var cHeight = LayoutUtility.GetPreferredHeight(sclr.scrollRect.content);
      // yPosition is added to the content height, so it is expected to be a negative offset from
      // the top. The result is mapped over the scroll range, which runs from half the viewport
      // height to content height minus half the viewport height.
      var middle = cHeight + scroll.yPosition;
      var normalized = Mathf.InverseLerp(vHeight * 0.5f, cHeight - vHeight * 0.5f, middle);
      sclr.scrollRect.verticalNormalizedPosition = normalized;
    }
  }

  private void RefreshGamepad()
  {
    // The old nav group is discarded so buttons and rules are not registered twice.
    _png?.Discard();
    var tabHud = World.Only<UIMTabHUD>();
    _png = PadNavGroup.Setup(this, group =>
    {
      group.ScanItemsFrom(_list, "main", addSlider: false);
      group.MoveInsideScroller(_list.FindBlock<BlkScroller>("scroller"), "main", 0f);
        
      // Preview items can be reached only while the panel is open, and the invent button becomes
      // the default focus.
      if (_previewView?.IsOpen ?? false)
      {
        var (lists, def) = _previewView.GamepadNavigableElements();
        foreach (var list in lists)
        {
          group.ScanItemsFrom(list, "preview", addSlider: false);
        }
        group.SetDefault(def);
      }

      group.NavigationRule(LeftGoesBackToSelectedTech);

      group
        .Button(PadBtn.Secondary)
        .Hint("close", Slipways.General.Gamepads.Hints.HintPriority.Cancel)
        .Do(() => Target.Discard());
        
      group
        .Button(PadBtn.RightShoulder)
        .Do(() =>
        {
          // The status tab's page is reset to 0 before that tab opens.
          World.Only<IGameGovernor>().CustomData.Set("status_tab", 0);
          tabHud.Open(3);
        });
        
      group
        .Button(PadBtn.LeftShoulder)
        .Do(() =>
        {
          tabHud.Open(1);
        });
    });
  }
  
  private IPadAware LeftGoesBackToSelectedTech(IPadAware from, IReadOnlyList<IPadAware> candidates, Vector2 direction)
  {
    if (direction != Vector2.left) return null;
    
    // Pressing left from the invent button goes back to the selector entry for the tech being
    // previewed; all other moves use default navigation.
    if (from.Owner is BlkHVBaseButton button && button.Action.Equals("invent"))
    {
      var selectedTech = _previewView.CurrentlyShowing;
      if (selectedTech == null) return null;

      return candidates.FirstOrDefault(pa => (
          pa.Owner as BlkHVNTechButton
        )?.Action == selectedTech);
    }

    return null;
  }
}
