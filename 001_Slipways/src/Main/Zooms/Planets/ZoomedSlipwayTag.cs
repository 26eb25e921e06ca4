/*
 * Supplies the route labels for one connection shown in the planet closeup.
 */
using System.Collections.Generic;
using Meve.Worlds.Elements;
using Meve.Worlds.Persistence.Attributes;
using Slipways.Closeups.Scenes.PlanetCloseup.Models;

namespace Slipways.Main.Zooms.Planets
{
	/// <summary>
	/// Element responsible for the slipway connection route displays in a planet closeup view.
	/// </summary>
	[Transient]
	[Meve.Worlds.Attributes.SpawnsView(typeof(Views.VZoomedSlipwayTag))]
	public class ZoomedSlipwayTag : Element<ZoomedPlanet>
	{
		public IConnectionCloseup Closeup { get; }

		public ZoomedSlipwayTag(IConnectionCloseup closeup) => Closeup = closeup;

		/// <summary>
		/// For each route on the connection, yields "resource → other" when this planet produces
		/// and "other → resource" when it consumes; a route touching neither end yields nothing,
		/// and one with this planet at both ends yields both lines.
		/// </summary>
		public IEnumerable<string> RouteTags()
		{
			var ourPlanet = ParentModel.Planet;
			foreach (var route in Closeup.Connection.Routes)
			{
				if (route.Producer == ourPlanet)
				{
					var otherName = route.Consumer.LDisplayName;
					yield return route.Resource.SpriteText + " <sprite name=\"arrow\"> " + otherName;
				}

				if (route.Consumer == ourPlanet)
				{
					var otherName = route.Producer.LDisplayName;
					yield return otherName + " <sprite name=\"arrow\"> " + route.Resource.SpriteText;
				}
			}
		}
	}
}
