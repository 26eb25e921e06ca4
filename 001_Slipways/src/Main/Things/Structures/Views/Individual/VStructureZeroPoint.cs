/*
 * Shows a zero-point structure as a child sun at 0.4 scale, which is discarded just before this
 * view is. Rotators spin about their local forward axis at rotationSpeed degrees per second. On
 * mount, the view scales up from zero to full size over 0.4 s.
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
using Slipways.General.Timing;
using DG.Tweening;
using Slipways.General.Animations;

namespace Slipways.Main.Things.Structures.Views.Individual {
  public class VStructureZeroPoint : View<Structure> {
	public Material mainMaterial;
	public Material coronaMaterial;
	public Transform[] rotators;
	public float rotationSpeed = 10f;

	protected override void OnMount() {
	  var sun = HVSun.Spawn(ViewSystem, transform, new HVSun.Settings {
		MainMaterial = mainMaterial,
		CoronaMaterial = coronaMaterial
	  });
	  sun.transform.localScale = Vector3.one * 0.4f;
	  ListenTo<View>(View.Events.BeforeViewDiscarded, () => sun.Discard(), this);
	  AnimateIn();
	}

	private void AnimateIn() {
	  transform.localScale = Vector3.zero;
	  // The delayed step is skipped once the view is destroyed or discarded, so it never writes to
	  // a dead transform.
	  Delayed.After(0.01f, () => {
		if (WasDestroyed || WasDiscarded) {
		  return;
		}
		transform.localScale = Vector3.one * 0.1f;
	  });
	  Tweening.DoScale(transform, 1f, 0.4f).SetEase(Ease.OutCirc);
	}

	private void Update() {
	  foreach (var rotator in rotators) {
		rotator.Rotate(Vector3.forward, rotationSpeed * Time.deltaTime, Space.Self);
	  }
	}
  }

}
