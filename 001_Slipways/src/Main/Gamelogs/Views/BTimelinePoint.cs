/*
 * This UI block spawns a VTimelinePoint view for its point, using the prefab the point selects,
 * sets the view's interaction layer, and adds the view to the list.
 */
using Meve.Worlds.Views;
using Meve.Worlds.UI.Extensions.Hovers;
using Slipways.General.UI.BlockLists;
using Slipways.Main.States.Interactions;
using Slipways.Toplevel.Governing;
using UnityEngine;

namespace Slipways.Main.Gamelogs.Views {
	public class BTimelinePoint : IUIBlock {
		TimelinePoint _glti;

		public BTimelinePoint(TimelinePoint glti) {
			_glti = glti;
		}

		public void AddTo(HVBlockList list) {
			var glti = list.ViewSystem.SpawnView<VTimelinePoint>(_glti, container: null, prefabName: _glti.Prefab);
			// While a scenario is being played, the point sits on the dialog layer, and otherwise
			// it is always available.
			var iLayer = list.World.Only<IGameGovernor>().GameContext == GameContext.PlayingScenario ? InteractionLayer.Dialogs : InteractionLayer.AlwaysAvailable;
			glti.InteractionLayer = iLayer;
			list.Add(this, glti);
		}
	}
}
