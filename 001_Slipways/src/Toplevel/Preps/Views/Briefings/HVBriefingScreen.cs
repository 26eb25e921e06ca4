/*
 * A paged briefing screen on the dialog layer that lays the briefing contents out in a scroller,
 * types the main text in, and slides and fades in from an offset. Spawn runs Setup, which
 * positions and sizes the panel, builds the block list, starts the typing coroutine and plays the
 * in-animation. When the page is left, AnimateClosing starts the out-animation and keeps its tween
 * so that OnDiscard can make discarding wait for it. Gamepad navigation is bound to the block
 * referenced as "scroller".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Meve.Async;
using Meve.Worlds.Attributes;
using Meve.Worlds.Events;
using Meve.Worlds.Views;
using Slipways.General;
using Slipways.General.Animations;
using Slipways.General.Canvases;
using Slipways.General.Gamepads;
using Slipways.General.Gamepads.Views;
using Slipways.General.Timing;
using Slipways.General.UI;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.Paged;
using Slipways.Main.Empires.Races.NewViews;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.Toplevel.Preps.Views.Briefings;

[UsesPrefab("Preparation/HVBriefingScreen")]
public class HVBriefingScreen : 
	HeadlessView,
	IPageView,
	IView,
	IListenerOwner,
	IEventSource,
	ISupportsPadNavigation
{
	public RectTransform mainTransform;
	public RectTransform contentHost;
	public CanvasGroup canvasGroup;
	public float textSpeed = 50f;
	public Vector2 animationOffset = new Vector2(100f, 0f);
	/// <summary>
	/// Colour pairs keyed by item type, passed to BriefingBlocks.Generate; VBriefingWindow reads
	/// them from this component too.
	/// </summary>
	public ItemType[] itemTypes;
	
	[Serializable]
	public struct ItemType
	{
		public string key;
		public Color bg;
		public Color fg;
	}

	private Settings _settings;
	private HVBlockList _blockList;
	private Tween _outTween;

	public override Transform DetermineHost() => Services.Get<CanvasService>().Layer(CanvasLayer.Dialogs);

	public static HVBriefingScreen Spawn(ViewSystem views, Settings settings)
	{
		var view = views.SpawnHeadless<HVBriefingScreen>();
		view.Setup(settings);
		return view;
	}
	
	public class Settings
	{
		public IList Contents { get; set; }
		public UIPositioning Positioning { get; set; }
		public float Width { get; set; } = 400f;
	}

	private void Setup(Settings settings)
	{
		_settings = settings;
		_settings.Positioning.ApplyTo(mainTransform);
		mainTransform.sizeDelta = new Vector2(_settings.Width, 0f);
		
		_blockList = HVBlockList.Spawn(this, contentHost, GenerateBlocks());
		
		
		// Expects the generated blocks to include one referenced as "main_text"; AnimateOut looks
		// it up by the same key.
		var mainText = _blockList.FindBlock<BlkText>("main_text").contents;
		StartCoroutine(TextAnimation.TypeTextIn(mainText, textSpeed, 130, 0.08f));
		
		AnimateIn();

		// Runs about 0.01 s after setup; the guard skips it if the view was destroyed or discarded
		// in the meantime.
		Delayed.After(0.01f, () =>
		{
			if (WasDestroyed || WasDiscarded) return;
			contentHost.RemoveLayoutComponents();
		});
	}

	private IEnumerable<IUIBlock> GenerateBlocks()
	{
		var uiScale = General.UserConfiguration.SettingKinds.UIScale.Grab(World);
		// The height is divided by the UI scale setting: 740 at scale 1, 370 at scale 2.
		yield return new BScroller(740f / uiScale, 
			"padding", new Vector4(0f, 10f, 0f, 0f),
			"reference", "scroller");
		foreach (var block in BriefingBlocks.Generate(_settings.Contents, itemTypes, smaller: false))
		{
			yield return block;
		}
		// Closes the scroller opened above, so all briefing blocks are placed inside it.
		yield return Block.End();
	}
	
	protected override Pollable OnDiscard()
	{
		if (_outTween != null)
		{
			// _outTween is null when AnimateClosing was never called, and then discarding doesn't
			// wait for any tween.
			return _outTween.WaitFor();
		}
		return null;
	}

	public void SetupGamepadControls(PadNavGroup png, IManagesPadNavigation mpn)
	{
		png.MoveInsideScroller(_blockList.FindBlock<BlkScroller>("scroller"), "main");
	}
		
	public float AnimateClosing(PagingDirection direction)
	{
		_outTween = AnimateOut();
		// Returns 0.1 when paging forward and 0.05 otherwise, while the fade itself runs for 0.2
		// s.
		return direction == PagingDirection.Forward ? 0.1f : 0.05f;
	}
	
	public Tween AnimateIn()
	{
		canvasGroup.alpha = 0f;
		// Starts displaced by animationOffset (100 px to the right by default) from the configured
		// offset and slides back over 0.2 s; a null offset counts as zero.
		mainTransform.anchoredPosition = (_settings.Positioning.Offset ?? Vector2.zero) + animationOffset;
		mainTransform.DoAnchoredMove(_settings.Positioning.Offset ?? Vector2.zero, 0.2f).SetEase(Ease.OutSine);
		return canvasGroup.DoAlpha(1f, 0.2f);
	}
	
	public Tween AnimateOut()
	{
		var mainText = _blockList.FindBlock<BlkText>("main_text").contents;
		mainText.text = mainText.text.Replace("<alpha=#00>", ""); // After the out-animation has started we don't care about the types,(cuz we're hiding)
		
		// Moves on to twice the offset, so the panel leaves in the same direction it came from.
		mainTransform.DoAnchoredMove((_settings.Positioning.Offset ?? Vector2.zero) + animationOffset * 2f, 0.2f).SetEase(Ease.InSine);
		return canvasGroup.DoAlpha(0f, 0.2f);
	}
}
