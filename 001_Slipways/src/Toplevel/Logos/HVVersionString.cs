/*
 * Shows the current version string near a corner of the HUD canvas layer and fades it in and out.
 * Spawn builds the view with default Settings, and Setup writes the text, applies the positioning
 * and starts it transparent. Show and Hide fade alpha over 0.3 seconds and flip IsHidden. Each
 * returns early when the view is already in the requested state.
 */
using DG.Tweening;
using Meve.Worlds.Attributes;
using Meve.Worlds.Events;
using Meve.Worlds.Views;
using Slipways.General.Animations;
using Slipways.General.Builds;
using Slipways.General.Canvases;
using Slipways.General.UI;
using Slipways.General.UI.Paged.Decorations;
using Slipways.General.UI.Views;
using TMPro;
using UnityEngine;

namespace Slipways.Toplevel.Logos;

[UsesPrefab("UI/HVVersionString")]
public class HVVersionString : 
	HeadlessView, 
	IPageDecoration,
	IView,
	IListenerOwner,
	IEventSource
{
	public CanvasGroup canvasGroup;
	public TMP_Text versionText;

	public bool IsHidden { get; private set; } = true;

	public class Settings
	{
		/// <summary>
		/// The defaults put the anchor at 98% across and 2% up, with pivot (1, 0), which makes the
		/// text's bottom-right corner the point that is placed there.
		/// </summary>
		public UIPositioning Positioning = new UIPositioning()
		{
			Anchor = new Vector2(0.98f, 0.02f),
			Pivot = new Vector2(1f, 0f)
		};
		public float size = 1f;
	}

	public static HVVersionString Spawn(ViewSystem views)
	{
		var view = views.SpawnHeadless<HVVersionString>();
		view.Setup(new Settings());
		return view;
	}

	public override Transform DetermineHost() => Services.Get<CanvasService>().Layer(CanvasLayer.HUD);

	private Settings _settings;
	private void Setup(Settings settings)
	{
		_settings = settings;
		versionText.text = VersionText();
		var thisTransform = GetComponent<RectTransform>();
		_settings.Positioning.ApplyTo(thisTransform);
		canvasGroup.alpha = 0f;
	}
	
	private string VersionText() => VersionString.Current;

	public bool AutoHide => true;
	public void Show(params object[] settings)
	{
		if (!IsHidden) return;
		
		canvasGroup.DoAlpha(1f, 0.3f).SetId(this);
		IsHidden = false;
	}

	public void Hide()
	{
		if (IsHidden) return;
		
		canvasGroup.DoAlpha(0f, 0.3f).SetId(this);
		IsHidden = true;
	}

	public void Change(params object[] settings)
	{
	}
}
