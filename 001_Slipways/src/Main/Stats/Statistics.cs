/*
 * Keeps the stat sources registered for a game governor in a SortedSet. Sources therefore
 * enumerates them in the order their comparison defines, not the order they were added.
 */
using System.Collections;
using System.Collections.Generic;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.Views;
using Meve.Worlds.Elements;
using Slipways.Main.Empires;
using Meve.Worlds.UI;
using Slipways.Toplevel.Governing;
using Meve.Worlds.Views.Systems;
using Slipways.General.UI;

namespace Slipways.Main.Stats {
	public class Statistics : Element<IGameGovernor> {
		public IEnumerable<StatSource> Sources => _sources;

		private SortedSet<StatSource> _sources = new SortedSet<StatSource>();

		protected override void OnInitialize() { }

		/// <summary>
		/// A source that compares equal to one already held is not stored, and the false result
		/// from SortedSet.Add is ignored.
		/// </summary>
		public void Add(StatSource source) {
			_sources.Add(source);
		}
	}
}
