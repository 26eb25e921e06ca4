using System.Collections.Generic;
using Meve.Extensions;
using Meve.Randomizing;
using Meve.Worlds.Views;
using UnityEngine;

namespace Slipways.General.Alignments
{
	/// <summary>
	/// Aligns with alignment targets, to pool together in space.
	/// This solution is rudimentary and probably over/misadhering to boids.
	/// </summary>
	public interface IAlignedView : IView
	{
		/// <summary>
		/// The target this view steers toward.
		/// </summary>
		AlignmentTarget AlignmentTarget { get; }
	}

	/// <summary>
	/// Holds a set of aligned views and recomputes their targets.
	/// </summary>
	public interface IAligner
	{
		void SetViewList(IEnumerable<IAlignedView> views);
		void UpdateTargets();
		IEnumerable<IAlignedView> Views { get; }
	}
}
