/*
 * Spawns a flying-resource animation along each newly established trade route, once
 * AttachListeners has subscribed to the trade-route trigger.
 */
using System.Collections.Generic;
using Meve.Worlds.Attributes;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.Views;
using Slipways.Main.Empires.Triggers;
using Slipways.Main.Things.Routes;

namespace Slipways.Main.Things.Indicators;

[Transient]
public class UIMTradeAnimations : Model
{
	public void AttachListeners()
	{
		World.Only<Triggering>().RespondTo(global::Slipways.Main.Empires.Triggers.Trigger.TradeRouteEstablished, WhenRouteEstablished, this, 500);
	}
	
	private void WhenRouteEstablished(Dictionary<string, object> triggerData)
	{
		// Trigger data must hold a TradeRoute under "route"; a missing key or a value of another
		// type throws here.
		var route = (TradeRoute)triggerData["route"];
		HVFlyingResource.Spawn(Services.Get<ViewSystem>(), new HVFlyingResource.Settings()
		{
			source = route.ExportedProduct,
			destination = route.FulfilledNeed,
			path = route.Steps,
			resource = route.Resource
		});
	}
}
