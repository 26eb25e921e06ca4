/*
 * Enables the relay animation only when the structure's industry kind is "subspace_relay",
 * checking at mount and on every model change. With no industry, the null-conditional makes
 * IsRebuilt false.
 */
using Meve.Worlds.Models;
using Meve.Worlds.Views;
using Slipways.Main.Things.Structures;
using Slipways.Main.Things.Structures.Specific;
using UnityEngine;

namespace Slipways.Main.Things.Structures.Views.Individual
{
	public class VStructureRuinedRelay : View<Structure>
	{
		public DVRelayAnimation animationComponent;

		public bool IsRebuilt => Target.Industry?.Kind.ID == "subspace_relay";

		protected override void OnMount()
		{
			animationComponent.enabled = IsRebuilt;
			Target.ListenTo(Model.Events.AfterChanged, UpdateView, this);
		}

		private void UpdateView()
		{
			animationComponent.enabled = IsRebuilt;
		}
	}
}
