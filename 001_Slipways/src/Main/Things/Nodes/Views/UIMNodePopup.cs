/*
 * Models a node popup whose content comes from Settings.refreshFn. Initialization builds the
 * blocks, spawns the view of Settings.viewClass, dismisses tooltips and plays an opening sound.
 * Refresh rebuilds the blocks on demand, or closes the popup when the node is gone, has gained an
 * industry, or refreshFn returns null. Perform and Dismiss both report to the callback set by
 * OnAction, and Dismiss passes null.
 */
using System;
using System.Collections.Generic;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.Views;
using Slipways.General.Audio;
using Slipways.General.Canvases;
using Slipways.General.UI.BlockLists;
using Slipways.Main.Commands;
using Slipways.Main.Commands.Implicit;
using Slipways.Main.GameActions;
using Slipways.Main.States;
using Slipways.Main.Things.Industries;
using UnityEngine;

namespace Slipways.Main.Things.Nodes.Views {
  [Transient]
  public class UIMNodePopup : Model {
    private Action<object> _callback;
    private Settings _settings;
    
    public IReadOnlyList<IUIBlock> Blocks { get; private set; }
    public HVBlockList BlockList => ((VNodePopup) MainView).BlockList;
    public Settings CurrentSettings => _settings;
    public INode Node => _settings.node;
    
    public bool IsPinned => _settings.pinned != null;

    public UIMNodePopup(Settings settings = null) => _settings = settings ?? new Settings();

    protected override void OnInitialize() {
      Blocks = _settings.refreshFn();
      Services.Get<ViewSystem>().SpawnView(this, _settings.viewClass);
      Trigger(GameState.Events.TooltipsDismissed);
      SoundCue.PopupOpened.Trigger().Exclude("popup_open").Play();
    }

    public void StickTo(IView view, Vector3 offsetCamSpace) {
      Services.Get<CanvasService>().StickTogether(MainView.GetComponent<RectTransform>(), view.transform, offsetCamSpace, null);
    }

    public void OnAction(Action<object> callback) => _callback = callback;

    public void Refresh() {
      // Does nothing until the popup has been initialized.
      if (ModelState <= ModelState.AboutToExist) return;
      if (_settings.node.ModelState <= ModelState.AboutToExist) { Dismiss(true); return; }
      if (ModelState != ModelState.Existing) return;
      // Once the node has an industry, the popup closes and any pin on the node is removed after
      // the current command batch.
      if (Node.Industry != null) {
        Dismiss(true);
        // Casting to object compares the reference directly, bypassing any overloaded operator on
        // IndustryKind.
        if ((object) _settings.pinned != null) 
          World.Only<CommandIssuer>().IssueAfterCurrentBatch(new RemovePin(World, Node, _settings.pinned));
        return;
      }
      
      Blocks = _settings.refreshFn();
      if (Blocks == null) Dismiss(true);
      else TriggerChange();
    }

    public void Perform(object action) {
      if (WasDiscarded) return;
      _callback?.Invoke(action);
      // Colonizing with the pinned industry kind removes the pin.
      if ((object) _settings.pinned != null && action is NodeAction {Spec: ColonizeActionSpec cas} && cas.IndustryKind == _settings.pinned) {
        World.Only<CommandIssuer>().IssueAfterCurrentBatch(new RemovePin(World, Node, _settings.pinned));
      }
    }

    public void Dismiss(bool immediate = false) {
      if (immediate) ((VNodePopup) MainView).DiscardImmediately();
      // A null action tells the callback that the popup was dismissed.
      _callback?.Invoke(null);
      SoundCue.PopupClosed.Trigger().Exclude("popup_close").Play();
      Discard();
    }

    public void ReactivateForGamepad() => ((VNodePopup) MainView).ReactivateForGamepad();

    public class Settings {
      public INode node;
      public Type viewClass = typeof(VNodeColonizationPopup);
      public float? width;
      public IndustryKind pinned;
      public bool adaptToZoom;
      public Func<IReadOnlyList<IUIBlock>> refreshFn;
    }
  }
}
