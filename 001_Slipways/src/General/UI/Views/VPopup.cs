using DG.Tweening;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.DumbElements;
using Meve.Async;
using Meve.Worlds.Views;
using Slipways.General.Animations;
using Slipways.General.Canvases;
using Slipways.Main.States.Interactions;
using Slipways.Main.Things.GameCameras;
using Slipways.General.UserConfiguration;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.General.UI.Views;

/// <summary>
/// The horizontal view of a vertically scrolling <see cref="BlockList"/>.
/// </summary>
public class VPopup : View<UIMPopup>
{
	/// <summary>
	/// The piece of the structure that should be animated as it's opening or closing.
	/// This is a necessary adaptation for a scrollview–its rectTransform is the viewport; the content should animate.
	/// </summary>
	public RectTransform mainTransform;

	/// <summary>
	/// The block list displaying the popup's content.
	/// </summary>
	public HVBlockList BlockList { get; private set; }

	private UIMPopup.Settings _settings;
	private HVModalBlocker _blocker;
	private Vector2 _referencePivot = new(0.5f, 0);

	/// <inheritdoc />
	public override Transform DetermineHost()
	{
		return Services.Get<CanvasService>().Layer(CanvasLayer.Dialogs);
	}

	///<inheritdoc/>
	protected override void OnMount()
	{
		BlockList = HVBlockList.Spawn(this, GetComponent<RectTransform>(), Target.Blocks);
		BlockList.ListenTo<object>(Block.Events.BlockActivated, action => Target.Perform(action), this);
		_blocker = HVModalBlocker.Spawn(ViewSystem, Services.Get<CanvasService>().Layer(CanvasLayer.Dialogs), null, 
			_ =>
			{
				Target.Dismiss();
				// Returns false after dismissing; the meaning of the returned value lives in
				// HVModalBlocker.
				return false;
			}, 
			HVModalBlocker.EventTypes.DefaultDismissal, HVModalBlocker.EventTypes.None, 
			InteractionLayer.Dialogs);
		// Takes the popup's sibling index, pushing the popup one step up, so the blocker sits
		// directly below and catches clicks outside the popup.
		_blocker.transform.SetSiblingIndex(transform.GetSiblingIndex());
		ApplySettings();
		// Sliding popups wait to animate until SlideIntoView has moved the camera.
		if (!_settings.slideIntoView) AnimateIn();
	}

	private void ApplySettings()
	{
		_settings = Target.CurrentSettings;
		if (_settings.width is { } desiredWidth)
		{
			// The fitter is freed horizontally, otherwise it would override the fixed width set
			// next.
			GetComponent<ContentSizeFitter>().horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
			GetComponent<RectTransform>().sizeDelta = new Vector2(desiredWidth, 0); //This time yes rect, because it's scrollview's parent
		}
		if (_settings.center) StickToCenter();
	}

	///<inheritdoc/>
	protected override Pollable OnDiscard()
	{
		_blocker.Dismiss();
		return Tweening.WaitFor(AnimateOut());
	}

	private void StickToCenter()
	{
		mainTransform.anchorMin = new Vector2(.5f,.5f);
		mainTransform.anchorMax = new Vector2(.5f,.5f);
		// The pivot tweens in AnimateIn return to this value, so centered popups settle around
		// their middle instead of their bottom edge.
		_referencePivot = new Vector2(.5f,.5f);
	}

	/// <summary>
	/// Moves the popup to ensure a minimum distance between it and a given other UI element. This is used to slide
	/// popups spawned at the edge of the screen to be fully displayed without covering the UI element they were opened
	/// over.
	/// </summary>
	public void SlideIntoView(Transform viewTransform)
	{
		if (!_settings.slideIntoView) return;
		// Forces layout now so the camera scroll uses the popup's real size rather than its size
		// from before this frame's rebuild.
		LayoutRebuilder.ForceRebuildLayoutImmediate(mainTransform);
		World.Only<GameCamera>().ScrollToMakeUIVisible(mainTransform, viewTransform);
		AnimateIn();
	}

	/// <summary>
	/// Animates the popup into view.
	/// </summary>
	public void AnimateIn()
	{
		DOTween.Kill(this, false);
		var rt = (RectTransform)transform;
		// Scale starts at zero and first reaches a flattened 0.7 by 0.2 before growing to full
		// size, for 0.2s in total.
		transform.localScale = Vector3.zero;
		DOTween.Sequence()
			.Append(transform.DOScale(new Vector3(.7f,.2f, 1), 0.1f))
			.Append(transform.DOScale(Vector3.one, 0.1f))
		.SetId(this);

		// Starting the pivot 0.2 higher offsets the popup downward, and the tween slides it up
		// into place over 0.3s.
		rt.pivot = _referencePivot + new Vector2(0, 0.2f);
		DOTween.To(() => rt.pivot, v => rt.pivot = v, _referencePivot, .3f)
			.SetEase(Ease.OutSine)
			.SetId(this);
	}

	/// <summary>
	/// Animates the popup out of view and destroys it afterwards.
	/// </summary>
	public Tween AnimateOut()
	{
		// Kills the intro tweens without completing them so the close animation starts from
		// wherever the popup currently is.
		DOTween.Kill(this, false);
		var rt = (RectTransform)transform;
		transform.DOScale(Vector3.zero, 0.15f)
			.SetEase(Ease.OutSine)
			.OnComplete(() => Destroy(gameObject));
		var tween2 = DOTween.To(() => rt.pivot, v => rt.pivot = v, new(.5f,-1), 0.15f);
		// Only the pivot tween is returned for waiting; both last 0.15s, and the object is
		// destroyed when the scale tween completes.
		return tween2;
	}
}
