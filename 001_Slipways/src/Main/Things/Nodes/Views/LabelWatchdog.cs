using System.Collections.Generic;
using System.Linq;
using Meve.Extensions;
using Meve.Worlds.Elements;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.Views;
using Slipways.General.Timing;
using Slipways.Main.Empires;
using Slipways.Main.Things.Nodes.Effects;
using Slipways.Main.Things.Nodes.Lenses;
using Slipways.Main.Things.Nodes.Qualities;
using Slipways.Main.Things.Nodes.Views.Chromes;
using Slipways.Main.Things.Planets;

// Controls the updates of the level ring, level icon and node pills of a node, as well as its [node tags], the [qualities indicator],
// and the [chrome].
//
// Watches the node, the nodes it influences, and the view modes for modifications. On modifications, it schedules an update.
//
// [node tags]: ~/popups/node-tags
// [qualities indicator]: ~/popups/qualities-widget
// [chrome]: ~/popups/chrome
namespace Slipways.Main.Things.Nodes.Views {
  [Transient]
  public class LabelWatchdog : Element<INode> {
    private readonly Dictionary<NodeChrome, IChromeView> _chrome = new();
    
    private VNodeModifierLabel _qualityView;
    
    private VLevelRingN _levelRing = null;
    private VLevelIcon _levelIcon = null;
    private VNodeTag _nodeTag = null;
    private VNodePills _nodePills = null;
    
    public INode Node => ParentModel;

    protected override void OnInitialize() {
      ParentModel.ListenTo(Model.Events.AfterChanged, ScheduleUpdateForUsAndNeighbors, owner: this);
      // When the node is discarded, only neighbours are refreshed, because this watchdog's own
      // update would bail out.
      ParentModel.ListenTo(Model.Events.BeforeDiscarded, ScheduleUpdateForNeighbors, owner: this);
      
      World.EventSystem.ListenTo(EventSelector.ThingsOfType<ViewModes>(), Model.Events.AfterChanged, this, ScheduleUpdate);
    }

    public void ScheduleUpdate() {
      // No updates while the world is restoring; the scheduled update reads world state that may
      // be incomplete then.
      if (World.IsRestoring) return;
      // Passing this watchdog as scheduler lets repeated changes within the delay share one
      // scheduled update.
      Services.Get<EofService>().Schedule(PerformUpdate, delay: 10, scheduler: this);
    }

    private void ScheduleUpdateForUsAndNeighbors() {
      ScheduleUpdate();
      ScheduleUpdateForNeighbors();
    }

    private void ScheduleUpdateForNeighbors() {
      // The nodes this one influences may show values that depend on it, so their labels are
      // refreshed as well.
      foreach (var node in World.Only<Reachability>().InfluencedNodes(ParentModel))
        node.TryGetElement<LabelWatchdog>()?.ScheduleUpdate();
    }

    private void PerformUpdate() {
      // The watchdog or its node may have been discarded during the delay before this scheduled
      // update runs.
      if (WasDiscarded || ParentModel?.WasDiscarded == true) return;
      // Chrome goes first because the level views below read the display flags of the current
      // chrome views.
      UpdateChrome();
      UpdateLevelViews();
      UpdateNodeTag();
      UpdateModifierView();
    }

    private void UpdateNodeTag() {
      // A node tag is shown for levelled nodes with any needs or products, or when the industry
      // rules define an info tag.
      var visible = Node.Level >= 0 && (Node.Needs.Count > 0 || Node.Products.Count > 0);
      visible = visible || Node.Industry?.Kind.Rules.infoNodeTag != null;
      _nodeTag = SpawnOrDespawn(visible, _nodeTag);
      _nodeTag?.UpdateView();
    }

    private void UpdateLevelViews() {
      var modes = World.Only<ViewModes>().ActiveMode;
      // Combines the display flags of all chrome views, so any single chrome can override the
      // level icon or pills.
      var chromeDisplay = _chrome.Values.Aggregate(ChromeDisplay.NothingSpecial, (cd, cv) => cd | cv.DisplayProperties);
      
      // When the rules give no answer on planet levels, only planets use them.
      var usesLevels = Node.Level >= 0 && (Node.Industry.Kind.Rules.usesPlanetLevels() ?? Node is Planet) && !Node.Industry.Kind.IsHidden;
      // A node with a situation always shows the level icon, whatever the view mode or chrome.
      var icon = modes.IsLevelIconVisible && usesLevels && !chromeDisplay.HasFlag(ChromeDisplay.OverridesLevelIndicator) || Node.Situation != null;
      var pills = modes.AreNodePillsUsed && Node.Situation == null && !chromeDisplay.HasFlag(ChromeDisplay.OverridesNodePills) && modes.GetPillContents(Node).Any();
      _levelRing = SpawnOrDespawn(usesLevels, _levelRing);
      _levelIcon = SpawnOrDespawn(icon, _levelIcon);
      _nodePills = SpawnOrDespawn(pills, _nodePills);
      _levelRing?.UpdateView();
      _levelIcon?.UpdateView();
      _nodePills?.UpdateView();
    }

    private void UpdateModifierView() {
      // Picks the most visible quality; a visibility of zero or less hides the badge.
      var quality = Node.GetQualities().MaxByOrDefault(q => q.Visibility(Node));
      var visibility = quality?.Visibility(Node) ?? 0;
      _qualityView = SpawnOrDespawn(visibility > 0, _qualityView);
      _qualityView?.ShowQuality(quality);
    }
    
    private void UpdateChrome() {
      var chromeList = Node.Industry?.Kind.Rules.nodeChrome;
      // Skips all work when neither the industry rules nor cached effects supply chrome and no
      // chrome views exist yet.
      if (chromeList == null && !(Node.GetCachedEffects()?.OfType<AddChrome>().Any() is true) && _chrome.Count == 0) return; // Quick way to detect nothing being involved at all (which is, unfortunately, fairly common)
      
      // Every chrome type that no dictionary names by the end of the loop gets its view discarded.
      var remainingChrome = new List<NodeChrome>(_chrome.Keys);
      var rulesChrome = chromeList?.Invoke(Node)?.OfType<IDictionary<object, object>>() ?? Enumerable.Empty<IDictionary<object, object>>();
      // Rule chrome comes first, then AddChrome effects; if both name the same type, the view is
      // updated twice and the later dictionary is applied last.
      foreach (var chromeDict in rulesChrome.Concat(Node.GetCachedEffects().OfType<AddChrome>().SelectMany(ch => ch.ChromeList.OfType<IDictionary<object, object>>()))) {
        // Each dictionary must hold a "type" entry that casts to NodeChrome, or this throws.
        var type = (NodeChrome) chromeDict["type"];
        remainingChrome.Remove(type);
        _chrome.TryGetValue(type, out var view);
        if (view != null) view.UpdateChromeFrom(chromeDict);
        else {
          view = type.CreateView(Services.Get<ViewSystem>(), Node, chromeDict);
          _chrome[type] = view;
        }
      }
      
      foreach (var type in remainingChrome) { _chrome[type].Discard(); _chrome.Remove(type); }
    }

    /// <summary>
    /// Spawns a view when it should be visible and none exists, and discards it when it exists and
    /// should be hidden; returns the view to keep.
    /// </summary>
    private T SpawnOrDespawn<T>(bool visible, T current) where T : View {
      if (current == null && visible) return Services.Get<ViewSystem>().SpawnView<T>(Node);
      if (current != null && !visible) { current.Discard(); return null; }
      return current;
    }
  }
}
