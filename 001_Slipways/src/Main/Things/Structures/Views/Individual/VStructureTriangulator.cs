/*
 * Turns the triangulator's parts to follow the angle shown by the node's VDirectionDisc once the
 * level reaches activationLevel. The level is rechecked on every model change, and a switch to
 * active plays a power-up cue.
 */
using UnityEngine;
using Meve.Utilities;
using Meve.Worlds;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.Views;
using Meve.Randomizing;
using Meve.Async;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Explosions;
using Slipways.General.UI;
using Slipways.Rendering.Holograms;
using Slipways.Main.Things.Nodes.Views.Chromes;
using Slipways.General.Audio;
using Slipways.Closeups.Scenes.PlanetCloseup.Models;
using Slipways.Main.Things.Structures.Views;
using TMPro;
using Slipways.General.Maths;

namespace Slipways.Main.Things.Structures.Views.Individual {
  public class VStructureTriangulator : View<Structure> {
	public int activationLevel = 1;
	public Transform[] turningParts;
	public float angleOffset;
	private Latch<bool> _active = false;
	private float _angle;
	private VDirectionDisc _chrome;

	protected override void OnMount() {
	  Target.ListenTo<Model>(Model.Events.AfterChanged, UpdateView, this);
	  UpdateView();
	}

	private void UpdateView() {
	  bool shouldBeActive = Target.Level >= activationLevel;
	  // Enabling, disabling and the cue happen only when WasNot returns true for the new value.
	  if (_active.WasNot(shouldBeActive)) {
		enabled = shouldBeActive;
		if (shouldBeActive) {
		  SoundCue.StructurePowerUp.Trigger().PlayDelayed(0.05f);
		}
	  }
	}

	private void Update() {
	  // A discarded disc is dropped, so the next active frame looks up the current one.
	  if (_chrome != null && _chrome.ViewState == ViewState.Discarded) {
		_chrome = null;
	  }
	  if (!_active.Value) {
		return;
	  }
	  if (_chrome == null) {
		_chrome = Target.View<VDirectionDisc>();
	  }
	  // With no disc, the target angle is 0. Parts rotate about Y by angleOffset minus the
	  // smoothed angle.
	  _angle = Lerps.DtLerp(_angle, _chrome?.DisplayedAngle ?? 0f, 0.7f);
	  var rotation = Quaternion.Euler(0, angleOffset - _angle, 0);
	  foreach (Transform turningPart in turningParts) {
		turningPart.localRotation = rotation;
	  }
	}
  }

}
