/*
 * Models a hole in the map as a node whose outline is a list of points relative to Position. It
 * comes in a normal form that carries a polygon obstruction and an inverted form whose inside test
 * is flipped. The outline and its projection change through ResizeTo, which rebuilds the reach,
 * the world-space polygon and, when the points change, the obstruction before raising Resized.
 * Once fully initialized, a normal hole spawns its own view, while an inverted one adds stretch
 * objects along its outline instead.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Meve.Extensions;
using Meve.Worlds.Attributes;
using Meve.Worlds.Events;
using Meve.Worlds.Persistence.Attributes;
using Slipways.Main.Indexing;
using Slipways.Main.Things.Nodes;
using IronPython.Runtime;
using Meve.Worlds.Models;
using Slipways.General.Localizations;
using Slipways.Main.Things.Obstructions;
using UnityEngine;
using PythonList = IronPython.Runtime.PythonList;
using Random = UnityEngine.Random;

namespace Slipways.Main.Things.Holes;


[SpawnsView(typeof(VGrowingHoleProjection), true, null, isMainView = false)]
public class GrowingHole : Node, IHoleModel
{
	/// <summary>
	/// Outline in local coordinates; the world-space polygon adds Position to each point.
	/// </summary>
	[Saved]
	private List<Vector2> _currentPoints = new List<Vector2>();
	public IReadOnlyList<Vector2> Points => _currentPoints;

	private List<Vector2> _projected;
	public IReadOnlyList<Vector2> ProjectedPoints => _projected;

	[Saved]
	public float Reach { get; private set; }

	[Saved] private HoleType _holeType;
	public bool IsInverted => _holeType == HoleType.Inverted;

	public enum HoleType
	{
		Normal = 0, Inverted
	}
	
	private GrowingHole() : base() { }
	
	/// <summary>
	/// Every item in currentPoints must be a Vector2, or Cast throws InvalidCastException when
	/// ToList runs.
	/// </summary>
	public GrowingHole(Vector2 position, PythonList currentPoints, HoleType type = HoleType.Normal) : base()
	{
		Position = position;
		_currentPoints = currentPoints.Cast<Vector2>().ToList();
		_holeType = type;
	}

	protected override void OnFullyInitialized()
	{
		RecreateObstruction();

		if (_holeType != HoleType.Inverted)
		{
			Services.Get<Meve.Worlds.Views.ViewSystem>().SpawnView<VGrowingHole>(this);
		}
		else
		{
			CreateInvertedStretches();
		}
	}

	private void CreateInvertedStretches()
	{
		if (_holeType != HoleType.Inverted)
			return;

		// Splits the Count-1 pairs of consecutive points into groups of 30 and passes each start
		// index and count to a stretch. For example, 62 points give max 61, so stretches start at
		// 0, 30 and 60 with counts 30, 30 and 1.
		var max = _currentPoints.Count - 1;
		var groupSize = 30;
		for (int i = 0; i < max; i+= groupSize)
		{
			var groupCount = Mathf.Min(groupSize, max-i);
			World.Add(new InvertedHoleStretch(this, i, groupCount));
		}
	}

	public CollidingPolygon Polygon => _worldSpacePolygon;
	
	public CollidingPolygon GenerateProjectedPolygon()
	{
		return new CollidingPolygon(_projected.Select(p => p + Position));
	}
	
	/// <summary>
	/// Inverted holes report points outside the outline as contained.
	/// </summary>
	public bool ContainsPoint(Vector2 point)
	{
		var inOriginal = _worldSpacePolygon.ContainsPoint(point);
		if (_holeType != HoleType.Inverted)
			return inOriginal;
		return !inOriginal;
	}

	private CollidingPolygon _worldSpacePolygon;
	
	public class SizeChange
	{
		public IReadOnlyList<Vector2> PreviousPoints { get; set; }
		public IReadOnlyList<Vector2> NewPoints { get; set; }
		public IReadOnlyList<Vector2> PreviousProjection { get; set; }
		public IReadOnlyList<Vector2> NewProjection { get; set; }
		public bool IsGrowing { get; set; }
	}

	public static class Events
	{
		public static readonly Event<SizeChange> Resized = new Event<SizeChange>("Resized");
	}

	public void ResizeTo(IList newPoints, IList newProjection, bool growing)
	{
		// Points exposes the list itself, so this snapshot of the previous outline stays intact
		// only because a new list replaces it below.
		var sizeChange = new SizeChange()
		{
			PreviousPoints = Points, PreviousProjection = ProjectedPoints, IsGrowing = growing
		};
		
		// A null newPoints keeps the same list, so the reference check below skips rebuilding the
		// obstruction; any non-null list produces a fresh list and always triggers the rebuild.
		_currentPoints = newPoints != null ? newPoints.Cast<Vector2>().ToList() : _currentPoints;
		_projected = newProjection.Cast<Vector2>().ToList();
		sizeChange.NewPoints = _currentPoints;
		sizeChange.NewProjection = _projected;

		Reach = RecalculateReach();
		_worldSpacePolygon = new CollidingPolygon(_currentPoints.Select(
			p => p + Position
		));

		if (sizeChange.NewPoints != sizeChange.PreviousPoints)
			RecreateObstruction();

		Trigger(Events.Resized, sizeChange);
	}

	private float RecalculateReach()
	{
		// Reach is the farthest projected point's distance plus 1, plus 5 more when inverted; for
		// example, a farthest point of (3, 4) gives 6, or 11 when inverted.
		var maxMagnitude = _projected.MaxBy(p => p.sqrMagnitude);
		var reach = maxMagnitude.magnitude + 1f;

		if (IsInverted)
			reach += 5;
		return reach;
	}

	private void RecreateObstruction()
	{
		// The old obstruction is discarded first so a resize never leaves two; inverted holes end
		// up with none.
		TryGetElement<TransientPolygonObstruction>()?.Discard();
			
		if (_holeType != HoleType.Inverted)
			AddElement(new TransientPolygonObstruction(_currentPoints));
	}

	public bool UseInvertedMeshesForViews => false;
	public override bool SupportsActions => false;
	public override NodeConnectivity DefaultConnectivity => NodeConnectivity.Ignores();

	public override int Seed => 0;
	public override string NodeIdentifier => "hole";
	public override string NodeType => "special.hole";
	public override string LDisplayName => Localization.L("special.hole");
	public override string LHeaderName => LDisplayName;
}
