using System.Collections.Generic;
using System.Linq;
using Meve.Worlds.UI;
using static Slipways.General.G;
using Slipways.General.Gamepads;
using Slipways.General.Gamepads.Emulation;
using Slipways.General.Gamepads.Hints;
using Slipways.General.UI;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.Tooltips;
using Slipways.Main.Things.Connections;
using Slipways.Main.Things.Nodes.Products;
using UnityEngine;

namespace Slipways.Main.Things.Nodes.Views {
  /// <summary>
  /// A collection of helper methods for node view classes.
  /// </summary>
  public static class NodeViews {
    
    public const string NodeTooltipHeaderOnly = "<align=center>[s:TooltipHeader]{1}[/s]";
    public const string NodeTooltipTemplate = "<align=center>[s:TooltipHeader]{1}[/s]\n[s:TooltipAside]{2}[/s]";
    
    /// <summary>
    /// Combines and formats a<br/>
    /// "large text" + "small text" combination that is generally used for node tooltips and standard node visuals.
    /// </summary>
    /// <param name="nodeView">The [node view](slipways://popups/script-api/reference/slipways.main.things.nodes.views.inodeview) that this tooltip is attached to or is part of.</param>
    /// <param name="main">The main ("large") text.</param>
    /// <param name="additional">The secondary ("small") text.</param>
    /// <param name="width">The [tooltip](slipways://popups/script-api/reference/slipways.general.ui.tooltips.tooltip)'s width. Use -1 for auto.</param>
    /// <returns>A [tooltip](slipways://popups/script-api/reference/slipways.general.ui.tooltips.tooltip) object.</returns>
    public static Tooltip NodeTooltip(IViewWithRadius nodeView, string main, string additional, int width = -1) {

      // A secondary text holding this marker suppresses the tooltip entirely.
      if (additional != null && additional.Contains("<hide this tooltip>")) return Tooltip.Empty;
      
      var content = Templating.FillTemplate(NodeTooltipTemplate, main, additional);
      return new Tooltip {
        contents = new List<IUIBlock> {
          Block.Text(content, padding: new Vector2(5, 2))
        },
        offset = Vector2.up * (nodeView.ObjectRadius * 1.2f), width = width, maxWidth = Mathf.Max(width, 400), direction = Tooltip.Direction.Up, delay = 0.3f
      };
    }
    
    /// <summary>
    /// Combines and formats a<br/>
    /// "large text" + "block list" combination that is generally used for node tooltips and standard node visuals.
    /// </summary>
    /// <param name="nodeView">The [node view](slipways://popups/script-api/reference/slipways.main.things.nodes.views.inodeview) that this tooltip is attached to or is part of.</param>
    /// <param name="main">The main ("large") text.</param>
    /// <param name="additionalBlocks">The secondary content blocks.</param>
    /// <param name="width">The [tooltip](slipways://popups/script-api/reference/slipways.general.ui.tooltips.tooltip)'s width. Use -1 for auto.</param>
    /// <returns>A [tooltip](slipways://popups/script-api/reference/slipways.general.ui.tooltips.tooltip) object.</returns>
    public static Tooltip NodeTooltip(IViewWithRadius nodeView, string main, IEnumerable<IUIBlock> additionalBlocks, int width = -1) {
      var content = Templating.FillTemplate(NodeTooltipHeaderOnly, main);
      // The padding/spacing container is placed first, before the header text and the additional
      // blocks.
      var blocks = new List<IUIBlock> { new BGenericContainer("padding", Vector4.zero, "spacing", 2f), Block.Text(content, padding: new Vector2(5, 2)) };
      blocks.AddRange(additionalBlocks);
      return new Tooltip {
        contents = blocks,
        offset = Vector2.up * (nodeView.ObjectRadius * 1.2f), width = width, maxWidth = Mathf.Max(width, 400), direction = Tooltip.Direction.Up, delay = 0.3f
      };
    }
    
    /// <summary>
    /// <para>Sets a [node view](slipways://popups/script-api/reference/slipways.main.things.nodes.views.inodeview) up to support gamepad control extensively (but not entirely).</para>
    /// <para>The chrome of most node views doesn't support the gamepad yet, but this method adds the following controls, along with their respective hint labels:<br/>
    /// *__A__: Accepts an action. The node's highest-priority action is automatically selected ([Branch](slipways://popups/script-api/reference/slipways.main.things.connections.branch) > [Colonize](slipways://popups/script-api/reference/slipways.main.actions.rules.colonizeaction) > [Acquire](slipways://popups/script-api/reference/slipways.main.actions.rules.acquireaction) > [Manage](slipways://popups/script-api/reference/slipways.main.things.industries.manageaction)/none).<br/>
    /// *__X__: Shows all actions that are available at the node, and allows choosing between them.<br/>
    /// *__B__: Cancels (disconnects) an ongoing connection, and disconnects the node. Sometimes, this triggers an extra node pop up.<br/>
    /// *__LT__: Shows or hides over-node connection displays. This is useful at only-marginally-zoomed views to see the connections anyway.
    /// </para>
    /// </summary>
    /// <param name="mainView">The node view to apply the extensions to.</param>
    /// <param name="pa">The node view's [PadAware](slipways://popups/script-api/reference/slipways.general.gamepads.padaware) object.</param>
    public static void SetupNodeViewGamepadSupport(INodeView mainView, PadAware pa) {
      var world = mainView.World;
      var node = mainView.Node;
      pa.SupportsHover();
      var uinc = world.Only<UINodeClicking>();
      // The A button goes to node clicking first, and only falls back to the view's own handler
      // when clicking ignores it.
      pa.Button(0).SmartHint(UINodeClicking.AcceptButtonSmartHint(node)).Handle(evt => {
        var result = uinc.HandleGamepadButton(mainView.Node, evt);
        // ReSharper disable once CoVariantArrayConversion
        return result == UIResult.Ignored ? mainView.Handle(evt) : result;
      });
      pa.Button(2).SmartHint(UINodeClicking.SecondaryButtonSmartHint(node)).Handle(evt => uinc.HandleGamepadButton(mainView.Node, evt));
      pa.Button(1).SmartHint(UINodeClicking.BackButtonSmartHint(node)).Handle(evt => uinc.HandleGamepadButton(mainView.Node, evt));
      // LT uses ButtonUpDown so the connections show while it is held and hide on release.
      pa.ButtonUpDown(4).Hint("show_connections", HintPriority.Help).Handle(evt => world.Only<CommonControls>().HandleGamepad(evt));
      // The hint and the action apply the same check, so a hint for assigning resources appears
      // only when the action would do something.
      pa.Button(3).SmartHint(pi => {
        if (mainView.Node.Products.Any(p => p.Offers.Any()))
          pi.Hint("assign_resources_manually", HintPriority.Contextual3);
      }).Do(evt => {
        if (mainView.Node.Products.Any(p => p.Offers.Any()))
          world.Add(new PadProductGrabbing(mainView.Node));
      });
    }
  }
}
