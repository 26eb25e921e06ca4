/*
 * Lights the vault with the emission color indexed by the structure's level. OnMount sets it at
 * once, and each later level change tweens the property block to the new color over 0.5 s.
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
using DG.Tweening;
using Slipways.General.Animations;

namespace Slipways.Main.Things.Structures.Views.Individual {
  public class VStructureVault : View<Structure> {
	public static readonly int EmissionColorP = Shader.PropertyToID("_EmissionColor");
	[ColorUsage(true, true)]
	public Color[] emissionColors;
	public MeshRenderer vaultRenderer;
	private Latch<int> _shownLevel = 0;
	private MaterialPropertyBlock _props;

	protected override void OnMount() {
	  _props = new MaterialPropertyBlock();
	  // Target.Level indexes emissionColors directly, so the array needs an entry for every level
	  // the structure can reach.
	  _props.SetVector(EmissionColorP, emissionColors[Target.Level]);
	  vaultRenderer.SetPropertyBlock(_props);
	  Target.ListenTo<Model>(Model.Events.AfterChanged, UpdateView, this);
	  UpdateView();
	}

	private void UpdateView() {
	  if (_shownLevel.WasNot(Target.Level)) {
		AnimateLight(emissionColors[Target.Level]);
	  }
	}

	private void AnimateLight(Color c) {
	  // Kills DOTween tweens whose target is this view before starting the fade.
	  DG.Tweening.DOTween.Kill(this);
	  Tweening.DoPropertyBlock(vaultRenderer, _props, EmissionColorP, c, 0.5f, 0);
	}
  }

}
