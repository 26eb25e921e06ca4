/*
 * A spinning logo decoration on the postprocessed canvas layer that slides and fades in when shown
 * and back out when hidden. Spawn creates the headless view and runs Setup, which pins it to a
 * screen anchor, scales it and leaves it transparent at the animation offset. Show then tweens it
 * to zero anchored position and full alpha, and Hide tweens it back. Update turns the rings every
 * frame whether the logo is visible or not. Show and Hide share the IsHidden flag and tag their
 * tweens with this view, so each call kills the previous tweens first.
 */
using DG.Tweening;
using Meve.Worlds.Attributes;
using Meve.Worlds.Events;
using Meve.Worlds.Views;
using Slipways.General.Animations;
using Slipways.General.Canvases;
using Slipways.General.UI;
using Slipways.General.UI.Paged.Decorations;
using Slipways.General.UI.Views;
using TMPro;
using UnityEngine;

namespace Slipways.Toplevel.Logos;

[UsesPrefab("UI/HVSlipwaysLogo")]
public class HVSlipwaysLogo : 
	HeadlessView, 
	IPageDecoration,
	IView,
	IListenerOwner,
	IEventSource
{
	public CanvasGroup canvasGroup;
	public RectTransform[] rotatingRings;
	public TMP_Text versionText;
	public float spinSpeed = 5f;
	public float baseScale = 0.6f;
	public Vector2 animationOffset = new Vector2(0, 50);

	public float Alpha
	{
		get => canvasGroup.alpha;
		set => canvasGroup.alpha = value;
	}

	public bool IsHidden { get; private set; } = true;

	public class Settings
	{
		public Vector2 screenPosition = new Vector2(0.5f, 0.5f);
		public float size = 1f;
	}

	public static HVSlipwaysLogo Spawn(ViewSystem views, Settings settings)
	{
		var view = views.SpawnHeadless<HVSlipwaysLogo>();
		view.Setup(settings);
		return view;
	}

	public override Transform DetermineHost() => Services.Get<CanvasService>().Layer(CanvasLayer.Postprocessed);

	private Settings _settings;
	private void Setup(Settings settings)
	{
		_settings = settings;
		versionText.text = VersionText();
		var thisTransform = GetComponent<RectTransform>();
		// Setting min and max to the same point pins the logo to a fractional screen position; the
		// default (0.5, 0.5) is the centre.
		thisTransform.anchorMin = thisTransform.anchorMax = _settings.screenPosition;
		// Example: baseScale 0.6 with size 1 gives a scale of 0.6, which is then multiplied by the
		// canvas scaling adjustment.
		thisTransform.localScale = Vector3.one * (baseScale * _settings.size);
		thisTransform.localScale *= GetComponent<VCLimitCanvasScaling>().GetAdjustment();
		
		canvasGroup.alpha = 0f;
		thisTransform.anchoredPosition = animationOffset;
	}

	private string VersionText() => "";

	private void Update()
	{
		foreach (var ring in rotatingRings)
		{
			ring.Rotate(Vector3.back, Time.deltaTime * spinSpeed);
		}
	}

	public bool AutoHide => true;
	public void Show(params object[] settings)
	{
		// Returns early when already visible, so repeated calls don't restart the animation.
		if (!IsHidden) return;
		
		var thisTransform = GetComponent<RectTransform>();
		// Scale is computed again here as well as in Setup, so the scaling adjustment is read
		// fresh each time the logo appears.
		thisTransform.localScale = Vector3.one * (baseScale * _settings.size);
		thisTransform.localScale *= GetComponent<VCLimitCanvasScaling>().GetAdjustment();
		
		// Kills the tweens tagged with this view, so a Hide that is still running doesn't fight
		// the new move and fade.
		DOTween.Kill(this);
		thisTransform.DoAnchoredMove(Vector2.zero, 1f).SetId(this);
		canvasGroup.DoAlpha(1f, 1f).SetId(this);
		IsHidden = false;
	}

	public void Hide()
	{
		if (IsHidden) return;
		
		DOTween.Kill(this);
		GetComponent<RectTransform>().DoAnchoredMove(animationOffset, 0.3f).SetId(this);
		canvasGroup.DoAlpha(0f, 0.5f).SetId(this);
		IsHidden = true;
	}

	public void Change(params object[] settings)
	{
	}
}
