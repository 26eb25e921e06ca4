using System;
using DG.Tweening;
using Meve.Extensions;
using Meve.Utilities;
using Meve.Worlds.Models;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Extensions.Hovers;
using Meve.Worlds.Views;
using Slipways.General.Animations;
using Slipways.General.Templates;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.General.UI.Views;

/// <summary>
/// A description box that shows up below the item being hovered over, and may optionally gain and lose further
/// information. In other words, an <see cref="IUIAware"/> identified by <see cref="_hovering"/> is mapped to the
/// object the view <see cref="Logic"/> is attached to.
/// </summary>
public class VCHoverDescription : ViewComponent<Model>
{
	/// <summary>
	/// The logic that determines how the Hovering's content is translated to the content added.
	/// </summary>
	public HoverDescriptionLogic Logic { get; private set; }

	/// <summary>
	/// A baseline nineslice image powering the view.
	/// </summary>
	public Image bgImage;

	/// <summary>
	/// A second baseline image, faded in and out together with the background.
	/// </summary>
	public Image maskImage;
	
	/// <summary>
	/// The main text attached to the given item.
	/// </summary>
	public TextMeshProUGUI tooltipText;

	/// <summary>
	/// A secondary text attached to the given item, shown when auxiliary information is available.
	/// </summary>
	public TextMeshProUGUI subText;
	private Hovering _hovering;
	private Templater _templater;

	/// <summary>
	/// Setups the description box, creating a connection between the hovered component and the two box lines.
	/// </summary>
	/// <param name="logic">The logic that determines how the Hovering's content is translated to the content added.
	/// </param>
	public void Setup(HoverDescriptionLogic logic)
	{
		// Logic must be assigned before UpdateView runs below, since UpdateView calls into it.
		Logic = logic;
		_templater = Services.Get<Templating>().Templater();
		_templater.Configure("HighlightColor", new Color(.9f,.85f,.95f));
		_hovering = World.Only<Hovering>();
		_hovering.ListenTo(Model.Events.AfterChanged, UpdateView, this);
		// Starting state is set before the first UpdateView so a first AnimateIn fades and slides
		// up from fully transparent and 80 units below.
		AnimateStartingState();
		UpdateView();
	}

	/// <summary>
	/// Remembers the last shown/hidden decision so the in/out animations run only on a change, not
	/// on every hover update.
	/// </summary>
	private Latch<bool> _boxVisible = false;

	private void UpdateView()
	{
		var target = _hovering.Hovered;
		bool showIt = target is not null && Logic.ShownWhen(target);
		// Text is still refreshed below on every update while shown, even when the visibility did
		// not change.
		if (_boxVisible.WasNot(showIt))
		{
			if (showIt) AnimateIn();
			else AnimateOut();
		}
		if(!showIt) return;
		string[] mainInfo = Logic.ViewToMainInfo(target);
		_templater.InjectValues(tooltipText, mainInfo);
		if (subText != null)
		{
			// ViewToAuxInfo is optional; a null function or a null result both hide the secondary
			// text.
			string[]? auxInfo = Logic.ViewToAuxInfo?.Invoke(target);
			if(auxInfo != null)
			{
				_templater.InjectValues(subText, auxInfo);
				subText.enabled = true;
			}
			else subText.enabled = false;
		}
	}

	private void AnimateStartingState()
	{
		bgImage.color = new Color(1,1,1,0);
		if (maskImage != null) maskImage.color = maskImage.color.WithAlpha(0);
		tooltipText.color = new Color(1,1,1,0);
		// Copies the already transparent main text color, so both texts start at white with zero
		// alpha.
		if(subText != null) subText.color = tooltipText.color;
		bgImage.GetComponent<RectTransform>().anchoredPosition = Vector2.down * 80;
	}

	private void AnimateIn()
	{
		// Completing the previous tweens first means a quick in/out toggle starts from the end
		// state of the last animation rather than a half-faded one.
		DOTween.Kill(this, true);
		bgImage.DoAlpha(1).SetId(this);
		maskImage?.DoAlpha(1).SetId(this);
		tooltipText.DoAlpha(1).SetId(this);
		subText?.DoAlpha(1).SetId(this);
		bgImage.DoScale(1, .1f).SetId(this);
		tooltipText.DoScale(1, .1f).SetId(this);
		bgImage.DoAnchoredMove(Vector2.zero, .1f).SetEase(Ease.OutCubic).SetId(this);
	}

	private void AnimateOut()
	{
		// Text fades out faster (0.15s) than it shrinks (0.2s), so it is gone before the box
		// finishes collapsing.
		DOTween.Kill(this, true);
		bgImage.DoAlpha(0).SetId(this);
		maskImage?.DoAlpha(0).SetId(this);
		tooltipText.DoAlpha(0, .15f).SetId(this);
		subText?.DoAlpha(0, .15f).SetId(this);
		bgImage.DoScale(0, .2f).SetId(this);
		tooltipText.DoScale(0, .2f).SetId(this);
		bgImage.DoAnchoredMove(Vector2.down * 80, .1f).SetEase(Ease.InCubic).SetId(this);
	}


}

/// <summary>
/// Creates the relation between a Hover and the Description box.
/// </summary>
// ReSharper disable InconsistentNaming
public class HoverDescriptionLogic
// ReSharper restore InconsistentNaming
{
	/// <summary>
	/// A function that checks whether an item is eligible for description display.
	/// </summary>
	public Func<IUIAware, bool> ShownWhen { get; set; }

	/// <summary>
	/// Converts the Hovered object into a string array to use as template parameters.
	/// </summary>
	public Func<IUIAware, string[]> ViewToMainInfo { get; set; }
	
	/// <summary>
	/// Converts the Hovered object into a string array to use as template parameters.
	/// </summary>
	public Func<IUIAware, string[]>? ViewToAuxInfo { get; set; }
}
