using System.Collections.Generic;
using System.Linq;
using Meve.Worlds.Elements;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.Views;
using Slipways.General.Timing;
using Slipways.Main.Empires;
using Slipways.Main.Things.Nodes.Views.Chromes;
using Slipways.Main.Things.Potentials;

namespace Slipways.Main.Things.Nodes.Views {
  [Transient]
  public class PotentialChromeWatchdog : Element<Potential> {
    private readonly Dictionary<NodeChrome, IChromeView> _chrome = new();

    public Potential Potential => ParentModel;

    protected override void OnInitialize() {
      ParentModel.ListenTo(Model.Events.AfterChanged, UpdateViews, owner: this);
      // Runs once on creation so chrome appears without waiting for the first model change.
      UpdateViews();
    }
    
    public void UpdateViews() {
      // Skipped during restore; a delayed update with this watchdog as scheduler lets changes
      // within the delay share one sync.
      if (World.IsRestoring) return;
      Services.Get<EofService>().Schedule(ScheduledUpdate, delay: 10, scheduler: this);
    }

    public void ScheduledUpdate() {
      UpdateChrome();
    }
    
    private void UpdateChrome() {
      var chromeList = Potential.ScriptObject?.potentialChrome;
      var rulesChrome = chromeList?.Invoke(Potential)?.OfType<IDictionary<object, object>>() ?? Enumerable.Empty<IDictionary<object, object>>();
      // SyncChrome creates, updates and discards views in _chrome to match the dictionaries from
      // the script's potentialChrome.
      NodeChrome.SyncChrome(Services.Get<ViewSystem>(), Potential, _chrome, rulesChrome);
    }

    private T SpawnOrDespawn<T>(bool visible, T current) where T : View {
      if (current == null && visible) return Services.Get<ViewSystem>().SpawnView<T>(Potential);
      if (current != null && !visible) { current.Discard(); return null; }
      return current;
    }
  }
}
