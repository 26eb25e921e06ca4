/*
 * Spins the turning parts about their local forward axis at turningSpeed degrees per second once
 * the level reaches activationLevel. The level is rechecked after every model change.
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

namespace Slipways.Main.Things.Structures.Views.Individual {
  public class VStructureTradeHub : View<Structure> {
	public int activationLevel = 1;
	public Transform[] turningParts;
	public float turningSpeed = 20f;
	private bool _active;

	protected override void OnMount() {
	  Target.ListenTo<Model>(Model.Events.AfterChanged, UpdateView, this);
	  UpdateView();
	}

	private void UpdateView() {
	  // With activationLevel 1, level 0 keeps the parts still, and level 1 or higher starts them.
	  _active = Target.Level >= activationLevel;
	  // Disabling the component means Update is not called at all below the activation level.
	  enabled = _active;
	}

	private void Update() {
	  if (_active) {
		foreach (Transform turningPart in turningParts) {
		  turningPart.Rotate(Vector3.forward, Time.deltaTime * turningSpeed, Space.Self);
		}
	  }
	}
  }

}
