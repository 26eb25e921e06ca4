/*
 * Shows a floating "undo" banner whenever a non-silent undo starts and the undo-banners setting is
 * on. HVUndoWatcher listens for the CommandIssuer's UndoStarted event and passes the undone
 * command to HVUndoBanner.SpawnOrJoin. While the last banner is still alive, SpawnOrJoin reuses it
 * instead of stacking a new one. Setup captures the prefab's rest state once, and each ShowCommand
 * restores that state, rewrites the text, resizes the bar and restarts the tweens. If the command
 * has a location, an HVUndoBannerAnchor is placed there and the banner is stuck above it.
 */
using System;
using System.Linq;
using DG.Tweening;
using Meve.Extensions;
using Meve.Utilities;
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using Slipways.General.Animations;
using Slipways.General.Canvases;
using static Slipways.General.G;
using Slipways.General.Localizations;
using Slipways.General.UI;
using Slipways.General.UserConfiguration;
using Slipways.Main.Commands;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.Main.Empires.Views;

/// <summary>
/// Watches for undos that require banners to be spawned.
/// </summary>
[NoPrefab]
public class HVUndoWatcher : HeadlessView
{
	protected override void OnInitialize()
	{
		World.Only<CommandIssuer>()
			.ListenTo<CommandIssuer.UndoData>(CommandIssuer.Events.UndoStarted, WhenUndo, this);
	}

	private void WhenUndo(CommandIssuer.UndoData undo)
	{
		// Silent undos never produce a banner, whatever the setting says.
		if (undo.type == UndoType.Silent) return;
		if (!World.Only<UserSettings>().Get<bool>(SettingKinds.UndoBanners)) return;

		HVUndoBanner.SpawnOrJoin(ViewSystem, undo.command);
	}
}


/// <summary>
/// Notifies user that a command has been undone.
/// </summary>
[UsesPrefab("UI/HVUndoBanner")]
public class HVUndoBanner : HeadlessView
{
	/// <summary>
	/// Shared by all banners, so a burst of undos keeps updating the one banner that is still on
	/// screen.
	/// </summary>
	private static HVUndoBanner s_lastBanner;

	/// <summary>
	/// How long the banner lingers opaque
	/// </summary>
	public float lingerTime = 1f;
	/// <summary>
	/// How long it takes for the fade-away animation to take.
	/// </summary>
	public float animTime = 0.3f;
	/// <summary>
	/// How far up the text letters should jump before returning down again.
	/// </summary>
	public float jumpOffset = 5f;

	// references to prefab objects
	public RectTransform mainTransform;
	public RectTransform barTransform;
	public Image bar;
	public TextPart[] textParts;

	/// <summary>
	/// Rest values read once in Setup, before any tween fades or moves them; ShowCommand puts them
	/// back so a reused banner restarts from the prefab's look, not from mid-animation.
	/// </summary>
	private float _barAlpha;
	private Vector2[] _referencePositions;

	// command-related field
	private ICommand _command;
	/// <summary>
	/// Owned by this banner: it is discarded and replaced on every ShowCommand and stays null when
	/// the command has no location.
	/// </summary>
	private HVUndoBannerAnchor _anchor;
	private Vector2 _unstickedPosition;

	public override Transform DetermineHost() => Services.Get<CanvasService>().Layer(CanvasLayer.HUD);
	public static HVUndoBanner SpawnOrJoin(ViewSystem views, ICommand command)
	{
		// A banner stays joinable until it is discarded, which the letters' fade-out completion
		// triggers; after that a fresh banner is spawned.
		bool canSpawn = s_lastBanner != null && !s_lastBanner.WasDiscarded;
		if (canSpawn)
		{
			s_lastBanner.ShowCommand(command);
			return s_lastBanner;
		}

		HVUndoBanner banner = views.SpawnHeadless<HVUndoBanner>();
		banner.Setup(command);
		s_lastBanner = banner;
		return banner;
	}

	/// <summary>
	/// Prepares first animations according to set commands.
	/// </summary>
	private void Setup(ICommand undone)
	{
		// Read before UpdateAnchor can stick or move mainTransform, so it holds the prefab
		// position used when there is no location.
		_unstickedPosition = mainTransform.anchoredPosition;

		_barAlpha = bar.color.a;
		_referencePositions = textParts.Select(tp => tp.rt.anchoredPosition).ToArray();

		ShowCommand(undone);
	}

	private void ShowCommand(ICommand command)
	{
		// Unstick and drop the previous anchor first, so a reused banner does not stay attached to
		// the old command's location.
		Services.Get<CanvasService>().StopSticking(mainTransform);
		_anchor?.Discard();
		_anchor = null;

		_command = command;
		string str = ((string) Localization.LS("menus.undo.banner")).WithColor(UIColors.TextSubduedHighlight) + " " + _command.UndoDescription;
		str = "<smallcaps>" + str;

		// complete: false stops the running tweens where they are without firing their OnComplete,
		// which would otherwise call Discard on the banner being reused.
		DOTween.Kill(this, complete: false);
		str = Templating.ProcessString(str);

		// i walks _referencePositions in step with textParts, since Setup built that array from
		// textParts in the same order.
		int i = 0;
		bar.color = bar.color.WithAlpha(_barAlpha);
		foreach (TextPart part in textParts)
		{
			part.text.alpha = 1;
			part.text.text = str;
			part.rt.anchoredPosition = _referencePositions[i];
			i++;
		}
		// The mesh is refreshed now so the preferredWidth read next matches the new string; the
		// bar is then set to that width plus 25 units of padding.
		textParts[0].text.ForceMeshUpdate();

		barTransform.sizeDelta = new Vector2(textParts[0].text.preferredWidth + 25, barTransform.sizeDelta.y);

		// Must run after the positions are reset, because QueueAnimation takes each part's current
		// position as its rest position.
		QueueAnimation();

		UpdateAnchor();
	}

	private void UpdateAnchor()
	{
		if (_command.RelevantLocation is Vector2 loc)
		{
			_anchor = HVUndoBannerAnchor.Spawn(ViewSystem, new HVUndoBannerAnchor.Settings { Location = loc });
			// The 0.75 upward offset keeps the banner above the anchored world point rather than
			// covering it.
			Services.Get<CanvasService>().StickTogether(mainTransform, _anchor.transform, Vector3.up * 0.75f, default, true);
		}
		else
		{
			mainTransform.anchoredPosition = _unstickedPosition;
			// With no location, the banner returns to its prefab position with centred anchors.
			mainTransform.anchorMin = mainTransform.anchorMax = new Vector2(0.5f, 0.5f);
		}
	}

	/// <summary>
	/// With the defaults (linger 1, anim 0.3), the bar fades over 1.0–1.3 s. Each part drops 5
	/// units into place by 0.1 s, holds until 1.0 s, then slides by its offset until 1.3 s. The
	/// letters fade over 1.06–1.36 s and then discard the banner. Every tween uses this banner as
	/// its id so ShowCommand can kill them all at once.
	/// </summary>
	private void QueueAnimation()
	{
		// Fade-away of bar
		bar.DoAlpha(0, animTime)
			.SetDelay(lingerTime)
			.SetId(this);

		// Text animations
		foreach (var part in textParts)
		{
			// This is the rest position that ShowCommand just restored.
			Vector2 original = part.rt.anchoredPosition;

			// Initial offset
			part.rt.anchoredPosition = original + (Vector2.up * jumpOffset);

			// Jump-up
			DOTween.Sequence()
				.Append(part.rt
					.DoAnchoredMove(original, 0.1f)
					.SetEase(Ease.InOutSine))
				.AppendInterval(lingerTime - 0.1f)
				.Append(part.rt
					.DoAnchoredMove(original + part.offset, animTime)
					.SetEase(Ease.OutCirc))
				.SetId(this);

			// Main fade-away of letters
			part.text
				.DoAlpha(0, animTime)
				.SetDelay(lingerTime + (animTime * 0.2f))
				.SetId(this)
				.OnComplete(() => Discard(false));
		}
	}

	/// <summary>
	/// All parts show the same string; only their transforms and the per-part offset used in the
	/// exit slide differ.
	/// </summary>
	[Serializable]
	public struct TextPart
	{
		public TMP_Text text;
		public RectTransform rt;
		public Vector2 offset;
	}
}

[NoPrefab]
public class HVUndoBannerAnchor : HeadlessView
{
	private Settings _settings;

	public static HVUndoBannerAnchor Spawn(ViewSystem views, Settings settings)
	{
		HVUndoBannerAnchor s = views.SpawnHeadless<HVUndoBannerAnchor>();
		s.Setup(settings);
		return s;
	}

	private void Setup(Settings settings)
	{
		_settings = settings;
		transform.position = _settings.Location;
	}
	#region Classes

	public class Settings
	{
		public Vector2 Location { get; set; }
	}

	#endregion
}
