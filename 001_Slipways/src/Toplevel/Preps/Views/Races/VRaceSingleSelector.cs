/*
 * Lets the player pick one playable race that is not yet an active council member, from badge
 * buttons arranged on a squashed circle. OnMount builds the button list, subscribes to its
 * activations, positions the buttons and animates the host in. Hovering a button spawns a race
 * preview at the preview anchor, and leaving it discards that preview. Activating a button passes
 * the race to the UIMRaceSelection model's SelectRace and spawns an utterance view for that race.
 * Gamepad navigation scans the button list as the "race_selector" group, but only while the list
 * is still live.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using Slipways.General.Animations;
using Slipways.General.Cursors;
using Slipways.General.Gamepads;
using Slipways.General.Gamepads.Views;
using Slipways.General.Permissions;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.Main.Empires.Races;
using Slipways.Main.Empires.Races.Views;
using Slipways.Main.Scripts;
using UnityEngine;

namespace Slipways.Toplevel.Preps.Views.Races {
  [UsesPrefab("Preparation/VRaceSingleSelector")]
  public class VRaceSingleSelector : View<UIMRaceSelection>, ISupportsPadNavigation {
    public RectTransform previewAnchor = null!;
    public RectTransform buttonHost = null!;
    public CanvasGroup buttonGroup = null!;
    public RectTransform mainTransform = null!;

    private HVBlockList _list = null!;
    /// <summary>
    /// Previews are keyed by race, so the preview for a race can be found and discarded when the
    /// pointer leaves its button.
    /// </summary>
    private Dictionary<Race, HVRacePreview> _activePreviews = new();
    private Race[] _races = null!;

    /// <summary>
    /// Keys are button counts; counts without an entry, such as 0 or 7 and above, use the -1
    /// layout.
    /// </summary>
    private static readonly Dictionary<int, Arrangement> Arrangements = new() {
      [-1] = new Arrangement { angle = 0f, radius = 110f, offset = Vector2.zero, squash = 0.2f },
      [6] = new Arrangement { angle = 30f, radius = 110f, offset = Vector2.zero, squash = 0.2f },
      [5] = new Arrangement { angle = 0f, radius = 95f, offset = Vector2.zero, squash = 0.08f },
      [4] = new Arrangement { angle = 0f, radius = 85f, offset = Vector2.zero, squash = 0.2f },
      [3] = new Arrangement { angle = 0f, radius = 70f, offset = Vector2.zero, squash = 0.15f },
      [2] = new Arrangement { angle = 90f, radius = 65f, offset = Vector2.zero },
      [1] = new Arrangement { angle = 0f, radius = 0f, offset = Vector2.zero }
    };

    protected override void OnMount() {
      // Building the list enumerates GenerateBlocks, which fills _races; ArrangeButtons depends on
      // this and must run afterwards.
      _list = HVBlockList.Spawn(this, buttonHost, GenerateBlocks());
      _list.ListenToActivations(React, this);
      ArrangeButtons();
      AnimateIn();
    }

    private IEnumerable<IUIBlock> GenerateBlocks() {
      var council = Target.Council;
      // Races that are already active in the council are left out, so the number of buttons can
      // vary.
      _races = Race.AllPlayable.Where(r => !council.HasActiveMember(r)).ToArray();
      yield return new BBag("width", 300f, "height", 240f);
      foreach (var race in _races) {
        yield return new BRaceButton { Race = race, Available = Permission.Yes() };
      }
      yield return Block.End();
    }

    private void ArrangeButtons() {
      var amt = _races.Length;
      if (!Arrangements.ContainsKey(amt)) amt = -1;
      var spec = Arrangements[amt];
      var deg = spec.angle;
      // The buttons are spread evenly around the circle; with 4 races the gap is 90 degrees.
      var gap = 360f / _races.Length;
      foreach (var race in _races) {
        // With 4 races (angle 0, radius 85, squash 0.2), the first button lands at (0, 68) and the
        // second, rotated 90 degrees, at (-85, 0).
        Vector2 p = Quaternion.Euler(0f, 0f, deg) * (Vector3)Vector2.up * spec.radius;
        p = Vector2.Scale(p, new Vector2(1f, 1f - spec.squash)) + spec.offset;
        
        // The button is found by using its race as the key.
        var btn = _list.FindBlock<BlkHVBaseButton>(race);
        var rt = btn.GetComponent<RectTransform>();
        // Anchors and pivot are centred, so anchoredPosition is an offset from the centre of the
        // host.
        rt.anchorMin = rt.anchorMax = rt.pivot = Vector2.one * 0.5f;
        rt.anchoredPosition = p;
        btn.OnHover(hovered => WhenButtonHovered(race, btn, hovered));
        
        deg += gap;
      }
    }

    private void WhenButtonHovered(Race race, BlkHVBaseButton blk, bool hovered) {
      if (hovered) {
        // Each hover spawns a new preview and stores it under the race, replacing any earlier
        // entry.
        _activePreviews[race] = HVRacePreview.Spawn(ViewSystem, new HVRacePreview.Settings {
          Parent = previewAnchor,
          Race = race
        });
      } else {
        _activePreviews.TryGetValue(race, out var preview);
        // The stored preview is discarded only if one exists for the race.
        preview?.Discard();
      }
    }

    private void React(object action) {
      // Activations that are not races are ignored.
      if (action is Race race) {
        Target.SelectRace(race);
        HVUtterance.Spawn(ViewSystem, race, "This is just placeholder text for sound purposes.");
      }
    }

    public void SetupGamepadControls(PadNavGroup png, IManagesPadNavigation mpn) {
      // The list is scanned only if it has been neither discarded nor destroyed.
      if (!_list.WasDiscarded && !_list.WasDestroyed) {
        png.ScanItemsFrom(_list, "race_selector");
      }
    }

    public class BRaceButton : IUIBlock {
      public Race Race { get; set; } = null!;
      public Permission Available { get; set; } = Permission.Yes();

      public static BRaceButton From(IDictionary<object, object> dict) {
        return new BRaceButton().FillFieldsFromPythonDict(dict);
      }

      public void AddTo(HVBlockList list) {
        var blk = list.ViewSystem.SpawnHeadless<BlkHVBaseButton>(null, "Preparation/Blocks/BlkHVRaceButton");
        blk.SetImage("MainImage", Race.Assets.badge);
        // The Race object serves as the button's action, which React then receives.
        blk.SetAction(list, Race);
        blk.SetCursor(MouseCursor.PointyHand);
        list.Add(this, blk);
      }
    }

    private struct Arrangement {
      public float angle;
      public float radius;
      public Vector2 offset;
      public float squash;
    }

    private DG.Tweening.Tween AnimateIn() {
      // The host starts at zero scale and grows to full size over 0.2 s with an overshoot, while
      // the button group's alpha goes to 1 over 0.1 s.
      buttonHost.localScale = Vector3.zero;
      buttonGroup.DoAlpha(1f, 0.1f, 0f);
      return buttonHost.DOScale(Vector3.one, 0.2f).SetEase(Tweening.OutOvershoot());
    }
  }
}
