/*
 * Detailed node info panel for the planet closeup. On mount it places a modal blocker beneath
 * itself that dismisses on every event type, and each subview build gives it a fresh
 * VPlanetHeader. Dismissal quits the zoom unless screen transitions are locked.
 */
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using Slipways.General.UI.DumbElements;
using Slipways.Main.Things.Nodes.Views;
using Slipways.Main.States;
using Slipways.Main.States.Interactions;
using UnityEngine;

namespace Slipways.Main.Zooms.Planets.Views
{
	[UsesPrefab("Zoomed/VZoomedPlanetInfo")]
	public class VZoomedPlanetInfo : VDetailedNodeInfo
	{
		private VPlanetHeader _header;

		private PlanetZoom PlanetZoom => (PlanetZoom) Target;

		protected override void OnMount()
		{
			base.OnMount();

			var rt = GetComponent<RectTransform>();
			HVModalBlocker.Spawn(
				views: ViewSystem,
				parent: (RectTransform) rt.parent,
				moveUnder: rt,
				whenDismissed: QuitView,
				passthroughEvents: HVModalBlocker.EventTypes.None,
				dismissalEvents: HVModalBlocker.EventTypes.All,
				interactionLayer: InteractionLayer.CloseUp,
				owner: this);
		}
		
		protected override void SpawnSubviews(bool initial)
		{
			// Any earlier header is discarded first, so repeated builds leave exactly one header
			// and one transition for it.
			_header?.Discard(false);
			_header = ViewSystem.SpawnView<VPlanetHeader>(Target, false, true, transform);
			AddTransition(_header.GetComponent<DVUITransition>());
		}

		private bool QuitView(HVModalBlocker.EventTypes _)
		{
			// Returning false while transitions are locked leaves the zoom open.
			if (GameState.Current.ScreenTransitionsLocked())
				return false;
			
			PlanetZoom.Quit();
			return true;
		}
	}
}
