/*
 * The model holds the log entries of either a finished run record or a live game log. Once fully
 * initialized, it adds one TimelinePoint element per entry, in log order.
 */
using System.Collections.Generic;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Slipways.Main.RunResults;

namespace Slipways.Main.Gamelogs.Views {
	[Transient]
	public class UIMGameLogTimeline : Model {
		IReadOnlyList<GameLogEntry> _entries;

		public UIMGameLogTimeline(RunRecord run) {
			_entries = run.log;
		}

		public UIMGameLogTimeline(GameLog log) {
			_entries = log.Entries;
		}

		public IEnumerable<TimelinePoint> Points => Elements<TimelinePoint>();

		protected override void OnFullyInitialized() {
			foreach (var entry in _entries) {
				AddElement(new TimelinePoint(entry));
			}
		}
	}
}
