using UnityEngine;
using UnityEngine.UI;
using Meve.Extensions;
using Meve.Worlds.Models;
using Meve.Worlds.Views;
using Slipways.Main.Things.GameCameras;

namespace Slipways.General.UI.Views;

/// <summary>
/// Responsible for altering UI details depending on amount of zoom.
/// </summary>
public class VCZoomAdapter : ViewComponent<Model>
{
	/// <summary>
	/// A high value (in editor units) lets the UI size increase while there is plenty of space to show it (up to this
	/// value).
	/// </summary>
	public float lowZoom = 1.25f;

	/// <summary>
	/// A low value (in editor units) lets the UI size decrease gradually when there is less and less space to show at
	/// that size (starting at this value).
	/// </summary>
	public float highZoom = 2.2f;
	
	/// <summary>
	/// How much the UI is scaled when it is in its maximum zoom.
	/// </summary>
	public float lowSize = 1f;
	
	/// <summary>
	/// How much the UI is scaled when it is in its minimum zoom.
	/// </summary>
	public float highSize = .6f;
	
	/// <summary>
	/// UI marked as such will evaporate smoothly at this level of zoom. The evaporation is there to remove information
	/// density and improve performance when zooming out is beyond this level of zoom. UI is visible
	/// when its zoom is below this value, and not visible when higher.
	/// </summary>
	public float disappearThreshold = 1.84f;
	
	/// <summary>
	/// The Graphic whose color to gradually vanish at disappearThreshold level of zoom.
	/// </summary>
	public Graphic? disappearingGraphic;
	
	/// <summary>
	/// The CanvasGroup whose color to gradually vanish at disappearThreshold level of zoom.
	/// </summary>
	public CanvasGroup? disappearingGroup;

	/// <summary>
	/// We implement a smoothed vanishing to accompany the effect. This is  how the current opacity relates to that.
	/// </summary>
	private float _smoothedAlpha = 1f;

	/// <summary>
	/// The opacity that <see cref="_smoothedAlpha"/> keeps moving toward, set from the latest zoom.
	/// </summary>
	private float _targetAlpha = 1f;

	/// <summary>
	/// In higher (further away) layers, the elements of the UI can play bigger or smaller roles.
	/// When this component is controlled by a <see cref="VPropZoomBased"/>, the latter controls this value.
	/// </summary>
	private float _layeredScale = 1f;
	
	/// <summary>
	/// In higher (further away) layers, the elements of the UI can play bigger or smaller roles.
	/// </summary>
	public float LayeredScale
	{
		get => _layeredScale;
		set
		{
			_layeredScale = value;
			// Reapplies the scale immediately with the current zoom, so a change takes effect
			// without waiting for the next zoom event.
			UpdateZoom(World.Only<GameCamera>().EffectiveZoom);
		}
	}

	/// <inheritdoc />
	protected override void OnAttach()
	{
		var cam = World.Only<GameCamera>();
		cam.ListenTo(GameCamera.Events.ZoomChanged, UpdateZoom, this);
		UpdateZoom(cam.EffectiveZoom);
	}

	/// <summary>
	/// Continues the smoothed fade toward the target opacity between zoom events.
	/// </summary>
	private void Update()
	{
		if (Mathf.Approximately(_smoothedAlpha, _targetAlpha))
			return;
		_smoothedAlpha = Mathf.Lerp(_smoothedAlpha, _targetAlpha, 0.125f);
		if(disappearingGraphic != null)
			disappearingGraphic.color = disappearingGraphic.color.WithAlpha(_smoothedAlpha);
		if(disappearingGroup != null)
			disappearingGroup.alpha = _smoothedAlpha;
	}

	/// <summary>
	/// Calculates the zoom value to call this level.
	/// </summary>
	private void UpdateZoom(float cameraZoom)
	{
		// Outside lowZoom..highZoom the size stays fixed at lowSize or highSize.
		float levelZoomInEditorUnits = Mathf.Clamp(cameraZoom, lowZoom,highZoom);
		float lowZoomProportion = lowZoom / levelZoomInEditorUnits;
		// Maps the ratio so lowZoom gives 1 and highZoom gives 0. Defaults: zoom 2.2 gives ratio
		// 1.25/2.2 ≈ 0.568, i.e. 0, so size 0.6; zoom 1.25 gives 1, so size 1.
		float zoomScale = Mathf.InverseLerp(lowZoom / highZoom, 1f, lowZoomProportion);
		float finalScale = Mathf.Lerp(highSize, lowSize, zoomScale);
		transform.localScale = Vector3.one * _layeredScale * finalScale;

		if (disappearingGraphic || disappearingGroup)
		{
			// The target alpha is a hard step at the threshold; smoothing below makes it fade.
			float approxAlpha = cameraZoom > disappearThreshold ? 0 : 1;
			_targetAlpha = approxAlpha;
			// Moves 12.5% of the way toward the target per zoom update; Update carries the fade
			// on each frame until the target is reached.
			_smoothedAlpha = Mathf.Lerp(_smoothedAlpha, approxAlpha, 0.125f);
			
			if(disappearingGraphic != null)
				disappearingGraphic.color = disappearingGraphic.color.WithAlpha(_smoothedAlpha);
			if(disappearingGroup != null)
				disappearingGroup.alpha = _smoothedAlpha;
		}
	}
}
