/*
 * Highlights a slipway by drawing a wide line marker between its view's two gates, and discards
 * the line when this marker is discarded.
 */
using Meve.Worlds.Elements;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.Views;
using Slipways.Main.Things.Connections.Kinds;
using Slipways.Main.Things.Connections.Views;
using Slipways.Main.Things.Nodes.Views;
using UnityEngine;

namespace Slipways.Main.Things.Nodes.Markers
{
	public class SlipwayMarker : Element<Slipway>
	{
		protected override void OnInitialize()
		{
			var vs = Services.Get<ViewSystem>();
			var hv = vs.SpawnHeadless<HVLineMarker>();
			// The slipway's VSlipway view must already exist, because the gate positions are read
			// from it once, at initialization.
			var view = ParentModel.View<VSlipway>();
			hv.Setup(new HVLineMarker.Settings
			{
				From = view.startGate.position,
				To = view.endGate.position,
				Material = "slipway_marker",
				Width = 2.6f
			});
			ListenTo(Model.Events.AfterDiscarded, () => hv.Discard(), this);
		}
	}
}
