/*
 * Circles a potential: on initialization it spawns an HVCircleMarker at the potential's position
 * and discards it when this marker is discarded.
 */
using Meve.Worlds.Elements;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.Views;
using Slipways.Main.Things.Nodes.Views;
using Slipways.Main.Things.Potentials;
using UnityEngine;

namespace Slipways.Main.Things.Nodes.Markers
{
	[Transient]
	public class PotentialMarker : Element<Potential>
	{
		protected override void OnInitialize()
		{
			var hv = Services.Get<ViewSystem>().SpawnHeadless<HVCircleMarker>();
			// The radius is half the orb size plus 0.3, so an OrbSize of 2 gives 1.3; the
			// transition time keeps its 0.2 default.
			hv.Setup(new HVCircleMarker.Settings
			{
				At = ParentModel.Position,
				Material = "node_marker",
				Radius = (ParentModel.Size.OrbSize * 0.5f) + 0.3f,
			});
			ListenTo(Model.Events.AfterDiscarded, () => hv.Discard(), this);
		}
	}
}
