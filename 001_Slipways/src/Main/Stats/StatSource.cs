/*
 * Pairs a localized label and a priority, passed to the base class, with a function that turns a
 * world into stat blocks.
 */
using System;
using System.Collections.Generic;
using Slipways.General;
using Slipways.General.Data;
using Slipways.General.Localizations;
using Slipways.General.UI.BlockLists;
using Meve.Worlds;
using static Slipways.General.G;

namespace Slipways.Main.Stats {
	public class StatSource : PrioritizedItem {
		public LocalizedString Label { get; }
		private Func<World, IEnumerable<IUIBlock>> Generator { get; }

        public StatSource(short priority, LocalizedString label, Func<World, IEnumerable<IUIBlock>> generator) : base(priority) {
			this.Label = label;
			this.Generator = generator;
		}

		/// <summary>
		/// The guard covers only the call to Generator. For an iterator generator, the body runs
		/// later when the caller enumerates the result.
		/// </summary>
		public IEnumerable<IUIBlock> GetStatBlocks(World world) => G.Scripting.RunGuarded(() => Generator(world));
	}
}
