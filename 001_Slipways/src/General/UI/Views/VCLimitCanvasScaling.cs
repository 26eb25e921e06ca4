using UnityEngine;
using Meve.Worlds;
using Meve.Worlds.Models;
using Meve.Worlds.Views;
using Slipways.General.UserConfiguration;

namespace Slipways.General.UI.Views;

/// <summary>
/// A helper component that resizes UI when user has requested an increased or decreased general UI scale outside
/// the usually viable range of 1x...2x. Both minimum and maximum size limits apply to the current general UI scale.
/// </summary>
public class VCLimitCanvasScaling : ViewComponent<IModel> 
{
	/// <summary>
	/// The user perceived size of one unit of world space once UI scaling is applied.
	/// Keep in mind that the canvas the view is on may have its own scaling that also needs to be applied, and would
	/// have already been shrunk by the general UI scale.
	/// </summary>
	public float minimumScale;
	
	/// <summary>
	/// The user perceived size of one unit of world space once UI scaling is applied.
	/// Keep in mind that the canvas the view is on may have its own scaling that also needs to be applied, and would
	/// have already been shrunk by the general UI scale.
	/// </summary>
	public float maximumScale = 10f;

	/// <inheritdoc />
	protected override void OnAttach()
	{
		// Multiplies rather than assigns, so any scale already set on the transform is kept and
		// the limit is applied on top of it.
		transform.localScale *= GetAdjustment();
	}

	/// <summary>
	/// Computes the scalar adjustment to keep the perceived scaling between the limits, or 1 if current scaling
	/// is between the limits.
	/// </summary>
	/// <returns>The adjustment required to be applies to <see cref="Transform.localScale"/></returns>
	public float GetAdjustment() => CurrentAdjustment(World, ( minimumScale, maximumScale ));

	/// <summary>
	/// Computes the scalar adjustment to keep the perceived scaling between the limits, or 1 if current scaling
	/// is between the limits.
	/// </summary>
	public static float CurrentAdjustment(World world, (float minUiScale, float maxUiScale) limits)
	{
		var (minimumScale, maximumScale) = limits;
		var uiScale = world.Only<UserSettings>().Get<float>(SettingKinds.UIScale);
		float adjustment = 1;
		if (uiScale < minimumScale)
		{
			// Example: uiScale 0.5 with minimumScale 0.75 gives 1.5, bringing the perceived size
			// back up to the minimum.
			adjustment = minimumScale / uiScale;
		}
		else if (uiScale > maximumScale)
		{
			// Example: uiScale 3 with maximumScale 2 gives about 0.667.
			adjustment = maximumScale / uiScale;
		}
		// Adjustments within half a percent of 1 are dropped to 1, so near-limit settings leave
		// the scale untouched.
		return Mathf.Abs(adjustment - 1) > 0.005f ? adjustment : 1;
	}
}
