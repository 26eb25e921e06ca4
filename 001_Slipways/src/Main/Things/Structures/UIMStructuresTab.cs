/*
 * Builds the structure tab's icon list. Once the world is fully initialized, it adds one
 * UIMStructureIcon per kind available for building and signals a single change.
 */
using Meve.Worlds;
using Meve.Worlds.Attributes;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Slipways.General.GameData;
using Slipways.Main.Things.Structures.Views;
using Slipways.Main.Unlocks;
using System.Collections.Generic;
using System.Linq;

namespace Slipways.Main.Things.Structures
{
	[SpawnsView(typeof(VStructuresTab))]
	[Transient]
	public class UIMStructuresTab : Model
	{
		protected override void OnInitialize () {
			_unlocks = World.Only<UnlockRegistry>();
			_limited = World.Only<LimitedUnlocks>();
			// Icons are added once, after full initialization, and are not rebuilt here when
			// unlocks change.
			ListenTo(Events.AfterFullyInitialized, () => {
				foreach (var structure in GetAvailableStructures()) {
					AddElement(new UIMStructureIcon(structure));
				}
				TriggerChange();
			}, this);
		}

		public IEnumerable<StructureKind> GetAvailableStructures () {
			return
				from s in StructureKind.All.Values
				where IsAvailableForBuilding(s)
				select s;
		}

		/// <summary>
		/// A kind qualifies when it is unlocked or has limited builds present, and only if its
		/// availableForBuilding rule is absent or returns true.
		/// </summary>
		private bool IsAvailableForBuilding (StructureKind kind) {
			if (!_unlocks.IsUnlocked(kind.TypedID) && !_limited.IsPresent(kind.TypedID)) {
				return false;
			}
			return kind.Rules.availableForBuilding == null || kind.Rules.availableForBuilding(kind);
		}

		private UnlockRegistry _unlocks = null;
		private LimitedUnlocks _limited = null;
	}
}
