/*
 * Shows short text that pops up and fades out above a node or a world position on the HUD canvas.
 * The view follows an invisible dummy object placed at the spot; it scales in, rises, waits, fades
 * and discards itself, and the dummy is destroyed when it goes. Pops over the same node are
 * tracked so each new one rises higher than those still showing.
 */
using System.Collections.Generic;
using DG.Tweening;
using Meve.Collections;
using Meve.Extensions;
using Meve.Worlds.Attributes;
using Meve.Worlds.Models;
using Meve.Worlds.Views;
using TMPro;
using UnityEngine;
using Slipways.General;
using Slipways.General.Animations;
using Slipways.General.Canvases;
using Slipways.General.Templates;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Nodes.Products;

namespace Slipways.Main.Things.Indicators;

[UsesPrefab("UI/HVPoppingInfo")]
public class HVPoppingInfo : HeadlessView
{
	public TMP_Text textField;
	public float popHeight = 35;
	public float offsetHeight = 20;

	private GameObject _dummy;
	private INode _source;

	/// <summary>
	/// Active pops per source node, used to stack them; position-based pops are not registered.
	/// </summary>
	private static MultiMap<INode, HVPoppingInfo> s_activePops = new MultiMap<INode, HVPoppingInfo>();

	public static HVPoppingInfo Spawn(INode source)
	{
		var pops = source.Services.Get<ViewSystem>().SpawnHeadless<HVPoppingInfo>();
		pops._source = source;
		// Animate runs inside Setup before the Add below, so the new pop counts only earlier ones:
		// the first rises popHeight, the second popHeight plus offsetHeight.
		pops.Setup(PlaceDummy(source.Position), source.NodeView.ObjectRadius * Vector3.up);
		s_activePops.Add(source, pops);
		return pops;
	}

	public static HVPoppingInfo Spawn(ViewSystem views, Vector2 position)
	{
		var pops = views.SpawnHeadless<HVPoppingInfo>();
		pops.Setup(PlaceDummy(position), Vector3.up * 0.2f);
		return pops;
	}

	/// <summary>
	/// Text can be set after Spawn, since the animation only moves and fades the field.
	/// </summary>
	public void Show(string text)
	{
		textField.text = G.Templating.ProcessString(text);
	}
	
	public void Show(int delta, Resource resource)
	{
		textField.text = ResourceText.Delta(resource, delta);
	}

	public override Transform DetermineHost() => Services.Get<CanvasService>().Layer(CanvasLayer.HUD);

	/// <summary>
	/// Creates a world-space anchor that the HUD rect is kept stuck to, shifted by the camera
	/// offset.
	/// </summary>
	private static GameObject PlaceDummy(Vector2 pos) => new GameObject("Dummy") { transform = { position = pos }};

	private void Setup(GameObject dummy, Vector3 camOffset)
	{
		_dummy = dummy;
		var rect = GetComponent<RectTransform>();
		Services.Get<CanvasService>().StickTogether(rect, dummy.transform, camOffset);
		Animate();
	}

	protected override Meve.Async.Pollable OnDiscard()
	{
		Destroy(_dummy);
		if (_source != null)
			s_activePops.Remove(_source, this);
		return null;
	}

	public void Animate()
	{
		var imgRect = textField.GetComponent<RectTransform>();
		imgRect.DoScaleIn(0.2f, 0);
		float offset = _source != null ? s_activePops.GetValues(_source, true).Count * offsetHeight : 0;
		// Timeline: a 0.4-second rise with overshoot, a 0.4-second hold, then a fade and Discard.
		var sequence = DOTween.Sequence()
			.Append(imgRect
				.DoAnchoredMove(imgRect.anchoredPosition + Vector2.up * (popHeight + offset), 0.4f)
				.SetEase(Tweening.OutOvershoot(0.2f)))
			.AppendInterval(0.4f)
			.Append(textField.DoAlpha(0))
			.AppendCallback(() => Discard());
	}
}
