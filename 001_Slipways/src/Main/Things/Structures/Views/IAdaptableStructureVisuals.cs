using Meve.Worlds;
using Meve.Worlds.Models;

namespace Slipways.Main.Things.Structures.Views {
	/// <summary>
	/// structures that will adapt their visuals based on a given structure kind
	/// </summary>
	public interface IAdaptableStructureVisuals
	{
		/// <summary>
		/// should adapt apart of the visuals for the given kind
		/// </summary>
		/// <param name="kind">the structure kind to adapt to</param>
		/// <param name="onBehalfOf">a model that can be used to get a random seed/number</param>
		void AdaptVisuals(World world, StructureKind kind, IModel onBehalfOf);
	}
}
