/*
 * Base class for saved models that have a 2D position. MoveTo raises the Moved event and then a
 * general change notification. Static helpers jump the world's single camera to a model, or turn a
 * position into a string key.
 */
using DG.Tweening;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.Persistence.Migration;
using Slipways.General.GameData;
using Slipways.Main.Persistence;
using Slipways.Main.Things.GameCameras;
using Slipways.Main.Things.Nodes.Views;
using Slipways.General.Strings;
using UnityEngine;

namespace Slipways.Main.Things.Nodes {
	public abstract class Positioned : Model, IPositionedModel {

		public static class Events {
			public static readonly Event<IPositionedModel> Moved = new Event<IPositionedModel>("Moved");
		}

		[Saved]
		public Vector2 Position {
			get;
			protected set;
		}

		protected Positioned() { }

		protected Positioned(Vector2 position) {
			Position = position;
		}

		public virtual void MoveTo(Vector2 position) {
			Position = position;
			Trigger(Events.Moved, this);
			TriggerChange();
		}

		public static void BringToFocus(IPositionedModel positioned) {
			positioned.World.Only<GameCamera>().JumpTo(positioned.Position);
		}

		/// <summary>
		/// Each axis is rounded down to a 1/32-unit grid and offset by 25000, so coordinates down
		/// to -781.25 stay non-negative. For example, x = 1.5 gives 48 + 25000 = 25048. Each axis
		/// is written in base 36 and the two are joined.
		/// </summary>
		public static string PositionHash(Vector2 pos) {
			int x = Mathf.FloorToInt(pos.x * 32) + 25000;
			int y = Mathf.FloorToInt(pos.y * 32) + 25000;
			return NumberBases.ToBaseXString(x, 36) + NumberBases.ToBaseXString(y, 36);
		}

		public static string PositionHash(IPositionedModel p) {
			return PositionHash(p.Position);
		}

	}

}
