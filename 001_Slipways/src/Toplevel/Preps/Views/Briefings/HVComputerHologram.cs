/*
 * Shows a hologram image on the dialog layer, optionally moved under a given parent, that slides
 * and fades in on setup and out on close. Setup applies the positioning, sets every image to the
 * chosen sprite variant, resizes the containers to that sprite's aspect ratio, scales by Size and
 * animates in. AnimateClosing and OnDiscard share the out-tween: whichever runs first creates it,
 * and discarding waits for it to finish.
 */
using DG.Tweening;
using Meve.Async;
using Meve.Worlds.Attributes;
using Meve.Worlds.Events;
using Meve.Worlds.Views;
using Slipways.General.Animations;
using Slipways.General.Canvases;
using Slipways.General.Data;
using Slipways.General.UI;
using Slipways.General.UI.Paged;
using UnityEngine;

namespace Slipways.Toplevel.Preps.Views.Briefings;

using UI = UnityEngine.UI;

[UsesPrefab("Chrome/HVComputerHologram")]
public class HVComputerHologram : 
	HeadlessView,
	IPageView,
	IView,
	IListenerOwner,
	IEventSource
{
	public RectTransform mainTransform;
	public CanvasGroup canvasGroup;
	public UI.Image[] images;
	public RectTransform[] imageContainers;
	public KeyedSprite[] spriteVariants;
	private Tweener _outTween;

	public override Transform DetermineHost() => Services.Get<CanvasService>().Layer(CanvasLayer.Dialogs);

	public static HVComputerHologram Spawn(ViewSystem views, Settings settings)
	{
		var view = views.SpawnHeadless<HVComputerHologram>();
		view.Setup(settings);
		return view;
	}
	
	private Settings _settings;

	public class Settings
	{
		public RectTransform Parent { get; set; }
		public UIPositioning Positioning { get; set; }
		public Vector2 AnimationOffset { get; set; } = Vector2.zero;
		public float Size { get; set; } = 1f;
		public string SpriteVariant { get; set; }
	}

	private void Setup(Settings settings)
	{
		_settings = settings;
		if (_settings.Parent != null)
		{
			// With worldPositionStays false the local values are kept, so the positioning applied
			// next is relative to the new parent.
			mainTransform.SetParent(_settings.Parent, false);
		}
		_settings.Positioning.ApplyTo(mainTransform);
		if (_settings.SpriteVariant is {} specificVariant)
		{
			var sprite = spriteVariants.Find(specificVariant);
			foreach (var image in images) image.sprite = sprite;
			var aspectRatio = sprite.rect.width / sprite.rect.height;
			// The height is fixed at 1435 and the width follows the sprite: a 2:1 sprite gives
			// containers of 2870 × 1435.
			foreach (var container in imageContainers) container.sizeDelta = new Vector2(1435f * aspectRatio, 1435f);
		}
		// Multiplies the prefab's scale instead of replacing it; Size 0.8 on a unit scale gives
		// 0.8.
		mainTransform.localScale *= _settings.Size;
		AnimateIn();
	}
	
	protected override Pollable OnDiscard()
	{
		// Creates the out-animation only if AnimateClosing hasn't already done so, so it is never
		// started twice.
		_outTween ??= AnimateOut();
		return _outTween.WaitFor();
	}
	
	private void AnimateIn()
	{
		// Starts at the offset plus AnimationOffset and moves to the offset, which with the
		// default zero AnimationOffset is a fade only.
		mainTransform.anchoredPosition = (_settings.Positioning.Offset ?? Vector2.zero) + _settings.AnimationOffset;
		
		mainTransform.DoAnchoredMove(_settings.Positioning.Offset ?? Vector2.zero, 0.2f).SetEase(Ease.OutSine);
		canvasGroup.alpha = 0f;
		canvasGroup.DoAlpha(1f, 0.3f).SetEase(Ease.InSine);
	}

	public float AnimateClosing(PagingDirection direction)
	{
		_outTween = AnimateOut();
		return 0f;
	}
	
	private Tweener AnimateOut()
	{
		mainTransform.DoAnchoredMove((_settings.Positioning.Offset ?? Vector2.zero) + _settings.AnimationOffset * 2f, 0.2f).SetEase(Ease.InSine);
												   
		return canvasGroup.DoAlpha(0f, 0.3f).SetEase(Ease.OutSine);
	}
}
