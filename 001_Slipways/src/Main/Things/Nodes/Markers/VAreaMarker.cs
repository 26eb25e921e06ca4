/*
 * Shows an AreaMarker: on mount it moves to the marker's center, spawns an HVCircleMarker that
 * uses the marker type as its material key, and discards that circle along with the view.
 */
using Meve.Async;
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using Slipways.Main.Things.Nodes.Views;
using UnityEngine;

namespace Slipways.Main.Things.Nodes.Markers
{
	[UsesPrefab("Chrome/VAreaMarker")]
	public class VAreaMarker : View<AreaMarker>, IViewWithRadius
	{
		public Vector3 Center => Target.Center;
		/// <summary>
		/// The radius reported to other code is three quarters of the drawn radius, so 4 gives 3.
		/// </summary>
		public float ObjectRadius => Target.Radius * 0.75f;

		protected override void OnMount()
		{
			transform.localPosition = Center;
			var vs = Services.Get<Meve.Worlds.Views.ViewSystem>();
			var hv = vs.SpawnHeadless<HVCircleMarker>();
			hv.Setup(new HVCircleMarker.Settings
			{
				At = Center,
				Material = Target.MarkerType,
				Radius = Target.Radius
			});
			ListenTo(Events.AfterViewDiscarded, () => hv.Discard(), this);
		}
	}
}
