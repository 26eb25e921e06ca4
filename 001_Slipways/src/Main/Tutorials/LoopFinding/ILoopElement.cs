using Slipways.Main.Things.Connections;
using Slipways.Main.Things.Industries;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Planets;
using UnityEngine;

namespace Slipways.Main.Tutorials.LoopFinding {
	/// <summary>
	/// Any element that can be used for tutorial puzzles - planet or not, with or without a pair
	/// </summary>
	public interface ILoopElement
	{
		/// <summary>
		/// the position of the element
		/// </summary>
		Vector2 Position { get; }
		/// <summary>
		/// figure out what kind of planet this is.  We need a function, because maybe we don't know what kind of planet
		/// a planet is until e.g. it is initially built.
		/// </summary>
		PlanetKind GetPlanetKind();
		/// <summary>
		/// figure out what industry this is.  We need a function, because maybe we don't know what industry a planet is
		/// until e.g. it is initially built.
		/// </summary>
		IndustryKind GetPlanetIndustry();
		/// <summary>
		/// check if the element connects to another element by the given connection kind
		/// </summary>
		bool ConnectsTo(IConnectionKind kind, ILoopElement other);
	}
}
