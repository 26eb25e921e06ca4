/*
 * Keeps open node popups on the dialog layer stacked by node height. Whenever any popup view
 * mounts, all open popups are re-sorted into sibling order.
 */
using Meve.Enums;
using Meve.Worlds.Attributes;
using Meve.Worlds.Events;
using Meve.Worlds.UI;
using Meve.Worlds.Views;
using Slipways.General.Canvases;
using Slipways.General.UI.BlockLists;
using System.Linq;
using UnityEngine;

namespace Slipways.Main.Things.Nodes.Views
{
	[UsesPrefab("UI/VNodePopupMinder")]
	public class VNodePopupMinder : View<UIMNodePopups>
	{
		public override Transform DetermineHost()
		{
			return Services.Get<CanvasService>().Layer(CanvasLayer.Dialogs);
		}

		protected override void OnMount()
		{
			World.EventSystem.ListenTo<View>(EventSelector.ThingsOfType<VNodePopup>(), View.Events.AfterViewMounted, this, RestoreZOrdering);
		}

		private void RestoreZOrdering()
		{
			// Sorting by negative y puts the highest node first; for example, nodes at y 5 and y 2
			// get sibling indices 0 and 1.
			var popupsSorted = Target.OpenPopups().OrderBy(p => -p.Node.Position.y).ToList();
			for(int i = 0; i < popupsSorted.Count; i++)
			{
				popupsSorted[i].MainView.transform.SetSiblingIndex(i);
			}
		}
	}
}
