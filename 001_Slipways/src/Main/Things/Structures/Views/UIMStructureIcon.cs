/*
 * Holds one structure kind for a tab icon and reports whether it can be built now and which build
 * limit to show.
 */
using Meve.Worlds;
using Meve.Worlds.Attributes;
using Meve.Worlds.Elements;
using Meve.Worlds.Persistence.Attributes;
using Slipways.General.Permissions;
using Slipways.Main.Empires;
using Slipways.Main.States;
using Slipways.Main.Unlocks;

namespace Slipways.Main.Things.Structures.Views
{
	[SpawnsView(typeof(VStructureIcon))]
	[Transient]
	public class UIMStructureIcon : Element<UIMStructuresTab>
	{
		public UIMStructuresTab Owner => ParentModel;
		public StructureKind Kind { get; }

		public UIMStructureIcon (StructureKind kind) {
			Kind = kind;
		}

		/// <summary>
		/// Repeats the permission and affordability checks of StructureKind.CanBeBuilt, with
		/// remaining limited builds standing in for affordability. It also requires the game state
		/// to allow the "build/&lt;ID&gt;" action, and it has no shortcut for a world without an
		/// Empire.
		/// </summary>
		public bool CanBeBuilt () {
			var gameState = GameState.Current;

			var permission = Kind.Rules.allowedToBuild?.Invoke(Kind) ?? Permission.Yes();
			bool affordable = Kind.CurrentCost(World).IsAffordable(World.Only<Empire>());

			var buildsRemaining = World.Only<LimitedUnlocks>().Remaining(Kind.TypedID);
			bool hasLimitedBuild = buildsRemaining > 0;
			bool canAfford = affordable || hasLimitedBuild;

			bool canPlace = gameState.ActionTypeAllowed($"build/{Kind.ID}");

			return canAfford && canPlace && permission.Allowed;
		}

		/// <summary>
		/// Returns null when no limited builds remain. Other values, int.MaxValue included, pass
		/// through unchanged.
		/// </summary>
		public int? ShownLimit () {
			var remaining = Kind.BuildsRemaining(World);
			if (remaining == 0) {
				return null;
			}
			return remaining;
		}
	}
}
