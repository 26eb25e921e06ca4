using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Meve.Async;
using Meve.Extensions;
using Meve.Worlds;
using Meve.Worlds.Attributes;
using Meve.Worlds.Events;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.Views;
using Slipways.General.Animations;
using Slipways.General.Gamepads;
using Slipways.General.Localizations;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.DumbElements;
using Slipways.General.UI.Views;
using Slipways.Main.States.Interactions;
using UnityEngine;
using UnityEngine.UI;
using LS = Slipways.General.Localizations.Localization;

namespace Slipways.General.UI.BlockLists;

/// <summary>
/// A dialog window, containing a list of blocks.
/// This is the class you'll likely want to use when you want to spawn a window without lots of common boilerplate.
/// </summary>
/// <remarks>
/// If you need to remove the window, use Discard instead of OnDismount.
/// The Discard() should then start an animation and call OnDismount() (which is also called on Discard()).
/// Either path will eventually discard the window and dismiss the modal blocker (if any)
/// </remarks>
[UsesPrefab("UI/HVDialogWindow")]
public class HVDialogWindow : HeadlessView, IUIAware, IInteractionLayerMember
{
	/// <summary>
	/// How to customize the dialog window.
	/// </summary>
	/// <remarks>
	/// If using a higher positioning detail, use that instead of setting anchors/offsets here.
	/// </remarks>
	public class Settings
	{
		public Vector2 anchor = new(0.5f, 0.5f);
		public Vector2 pivot = new(0.5f, 0.5f);
		public Vector2 offset = Vector2.zero;
		public bool handleGamepad = true;
		public UIPositioning positioning = null;
		public HVModalBlocker.Settings modal;
		public (float start, float limit)? limitScaling;
		public Action<PadNavGroup> additionalPadSetup;
	}
	
	private Settings _settings;
	
	/// <summary>
	/// The list wrapped by this dialog window. Live on a nested view, but lives as long as
	/// HVDialogWindow.
	/// </summary>
	public HVBlockList BlockList { get; private set; }
	
	public RectTransform blockContainer;

	public InteractionLayer InteractionLayer { get; private set; } = InteractionLayer.Dialogs;
	
	private RectTransform _rt;
	
	/// <summary>
	/// Spawns a new HVDialogWindow.
	/// </summary>
	/// <param name="owner">Object related to what the window should live and die with</param>
	/// <param name="blocks">The blocks to start the window off with.</param>
	/// <param name="width">The width of the dialog window</param>
	/// <param name="settings">Additional options, UI/gamepad, positioning, animation?</param>
	public static HVDialogWindow Spawn(View owner, IEnumerable<IUIBlock> blocks, float width = 640, Settings settings = null)
	{
		// Positioning values win over anchor, pivot and offset wherever they are set.
		settings ??= new Settings();

		if (settings.positioning is { } pos)
		{
			settings.anchor = pos.Anchor ?? settings.anchor;
			settings.pivot = pos.Pivot ?? settings.pivot;
			settings.offset = pos.Offset ?? settings.offset;
		}
		
		var hv = owner.ViewSystem.SpawnHeadless<HVDialogWindow>(owner.transform.parent);
		hv._settings = settings;
		if (owner is IInteractionLayerMember interactive)
		{
			hv.InteractionLayer = interactive.InteractionLayer;
		}
		var rt = hv._rt = hv.GetComponent<RectTransform>();
		// Placed directly after the owner so it draws above it.
		rt.SetSiblingIndex(owner.transform.GetSiblingIndex() + 1);
		rt.anchorMin = rt.anchorMax = settings.anchor;
		rt.pivot = settings.pivot;
		// Height 0; the actual height is expected to come from the layout.
		rt.sizeDelta = new Vector2(width, 0);

		owner.ListenTo(View.Events.AfterViewDiscarded, () => { hv.Discard(false); }, hv);

		// Add components
		hv.ReplaceBlocks(blocks);
		if (settings.modal is { } modal)
		{
			modal.moveUnder = rt;
			// The blocker uses the owner's interaction layer, or Dim when the owner has none.
			modal.interactionLayer = (owner as IInteractionLayerMember)?.InteractionLayer ?? InteractionLayer.Dialogs;
			modal.owner = hv;
			HVModalBlocker.Spawn(owner.ViewSystem, owner.transform.parent as RectTransform, modal);
		}
		// Dialog animation
		if (settings.limitScaling is { } scaling) hv._fullScale *= VCLimitCanvasScaling.CurrentAdjustment(hv.World, scaling);
		hv.AnimateIn(settings);
		return hv;
	}

	/// <summary>
	/// Discard waits for the out animation before it completes.
	/// </summary>
	protected override Pollable OnDiscard() => AnimateOut().WaitFor();
	
	/// <summary>
	/// Discards the old list and replaces it with the current
	/// </summary>
	/// <param name="blocks">The blocks to add to the new container</param>
	public void ReplaceBlocks(IEnumerable<IUIBlock> blocks)
	{
		// Old list is discarded immediately without animation, then gamepad navigation is rebuilt
		// for the new blocks.
		BlockList?.Discard(false);
		BlockList = HVBlockList.Spawn(this, blockContainer, blocks);
		BlockList.ListenTo(Block.Events.BlockActivated, DispatchAction, this);
		
		RefreshGamepad();
	}
	
	/// <summary>
	/// Subscribe to when the user triggers an action (click, buy, etc.)
	/// </summary>
	public void ListenToActions(Action<object> reaction, IListenerOwner owner)
	{
		ListenTo(Events.ActionTaken, reaction, owner);
	}
	
	public static class Events
	{
		public static readonly Event<object> ActionTaken = new("ActionTaken");
	}
	
	#region Plumbing

	private void DispatchAction(object action)
	{
		Trigger(Events.ActionTaken, action);
	}
	
	// Just to absorb missed clicks
	public UIResult Handle(UIEvent evt) => UIResult.Handled;

	#endregion

	#region Gamepad
	protected PadNavGroup _png;
	private void RefreshGamepad()
	{
		if (!_settings.handleGamepad) return;

		// Discards the old navigation group so it stops pointing at blocks from the replaced list.
		_png?.Discard();
		_png = PadNavGroup.Setup(this, png =>
		{
			png.ScanItemsFrom(BlockList, "main");

			if (BlockList.FindBlock<BlkScroller>("scroller", true) is { } scroller)
			{
				png.MoveInsideScroller(scroller, "main");
			}
			
			_settings.additionalPadSetup?.Invoke(png);
		});
	}
	#endregion

	#region Animation
	private float _fullScale = 1f;
	
	/// <summary>
	/// Bounces nicely up into position from below.
	/// </summary>
	private void AnimateIn(Settings settings)
	{
		// Killing by id stops any running in/out tween so the two never fight over scale and
		// position.
		DOTween.Kill(this);
		_rt.localScale = Vector3.zero;
		// Starts 300 units below the target offset and moves up to it over 0.2 s while scaling
		// from 0 to _fullScale.
		var pos = Tweening.DoAnchoredMove(_rt, settings.offset, 0.2f, settings.offset + Vector2.down * 300);
		pos.SetId(this);
		var scale = Tweening.DoScale(_rt, _fullScale, 0.2f);
		scale.SetId(this);
	}
	
	private Tween AnimateOut()
	{
		DOTween.Kill(this);
		// Drops 150 units and shrinks to 0; the returned scale tween is what Discard waits for.
		var pos = Tweening.DoAnchoredMove(_rt, _rt.anchoredPosition + Vector2.down * 150, 0.2f);
		pos.SetId(this);
		var scale = Tweening.DoScale(_rt, 0f, 0.2f);
		return scale.SetId(this);
	}
	#endregion
}
