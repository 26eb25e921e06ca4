using System;
using System.Collections.Generic;
using System.Linq;
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using Slipways.General;
using Slipways.General.Audio;
using Slipways.General.Canvases;
using Slipways.General.Cursors;
using Slipways.General.Gamepads;
using Slipways.General.Gamepads.Views;
using Slipways.General.UI;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.Tooltips;
using Slipways.Main.Scripts;
using UnityEngine;

namespace Slipways.Toplevel.Preps.Views.Galaxies;

[UsesPrefab("Preparation/HVButtonFooter")]
public class HVButtonFooter : HeadlessView, ISupportsPadNavigation {
  public RectTransform blockContainer;
  private Settings _settings = null!;

  public class Settings {
    public List<Button> Buttons { get; set; } = null!;

    public static Settings From(IDictionary<object, object> dict) {
      var o = new Settings();
      // The buttons entry arrives from Python as a plain list; entries that are not dictionaries
      // are dropped.
      return o.FillFieldsFromPythonDict(dict, optionalFields:new() {
        ["buttons"] = o => ((System.Collections.IList)o).OfType<IDictionary<object, object>>().Select(Button.From).ToList()
      });
    }
  }

  public class Button {
    public Action Callback { get; set; } = null!;
    public string? Icon { get; set; } = null;
    public string? Tooltip { get; set; } = null;

    public static Button From(IDictionary<object, object> dict) {
      return new Button().FillFieldsFromPythonDict(dict);
    }
  }

  private HVBlockList BlockList {
    get; 
    set;
  }
  
  public override Transform DetermineHost() {
    // The footer lives on the dialog canvas layer rather than under whoever spawned it.
    return Services.Get<CanvasService>().Layer(CanvasLayer.Dialogs);
  }
  
  public static HVButtonFooter Spawn(ViewSystem views, Settings settings) {
    var v = views.SpawnHeadless<HVButtonFooter>();
    v.Setup(settings);
    return v;
  }
  
  private void Setup(Settings settings) {
    _settings = settings;
    BlockList = HVBlockList.Spawn(this, blockContainer, GenerateBlocks());
  }
  
  private IEnumerable<IUIBlock> GenerateBlocks() {
    // Outer container, then a horizontal row; each is closed by one of the two Block.End calls
    // below.
    yield return new BGenericContainer("spacing", 0);
    // A negative spacing lets the round buttons overlap slightly.
    yield return new BHorizontal("padding", Vector4.zero, "spacing", -2f);
    foreach (var buttonSpec in _settings.Buttons) {
      var button = new BGenericButton {
        Prefab = "BlkHVRoundSmallButton",
        Icon = buttonSpec.Icon,
        IconSize = new Vector2(43f, 48f),
        Size = new Vector2(62f, 65f),
        Callback = _ => G.Scripting.RunGuarded(buttonSpec.Callback)
      };
      // Buttons without tooltip text get no tooltip at all.
      if (buttonSpec.Tooltip != null) {
        button.Tooltip = () => Tooltip.With(
          buttonSpec.Tooltip, 
          topOffset: -1,
          direction: Tooltip.Direction.Up,
          style: TextStyle.TooltipLight
        );
      }
      yield return button;
    }
    yield return Block.End();
    // A negative space pulls following content up over the shadow's footprint.
    yield return Block.Space(-4f); // Box shadow occupying space...
    yield return Block.End();
  }
  
  public void SetupGamepadControls(PadNavGroup png, IManagesPadNavigation mpn) {
    png.ScanItemsFrom(BlockList, "main");
  }
}
