/*
 * Spawns a thin HVLineMarker between two anchors when initialized and discards it together with
 * the model. Each anchor may be a positioned model or a boxed Vector2. Positions are read once, so
 * the line does not follow later moves.
 */
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.Views;
using UnityEngine;

namespace Slipways.Main.Things.Nodes.Markers
{
	/// <summary>
	/// A line between two anchors to emphasize their relationship.
	/// </summary>
	[Transient]
	public class TutorialLineMarker : Model
	{
		public object From { get; }
		public object To { get; }
		public string Material { get; }

		public TutorialLineMarker(object from, object to, string material = null)
		{
			From = from;
			To = to;
			// A null material selects the "tutorial_line" key.
			Material = material ?? "tutorial_line";
		}

		protected override void OnInitialize()
		{
			var vs = Services.Get<ViewSystem>();
			var hv = vs.SpawnHeadless<HVLineMarker>();
			// An anchor that is neither an IPositionedModel nor a Vector2, including null, makes
			// the unboxing cast throw.
			hv.Setup(new HVLineMarker.Settings
			{
				From = (From as IPositionedModel)?.Position ?? (Vector2)From,
				To = (To as IPositionedModel)?.Position ?? (Vector2)To,
				Material = Material,
				Width = 0.1f,
				SlipwayMaterialMode = false
			});
			ListenTo(Events.AfterDiscarded, () => hv.Discard(), this);
		}
	}
}
