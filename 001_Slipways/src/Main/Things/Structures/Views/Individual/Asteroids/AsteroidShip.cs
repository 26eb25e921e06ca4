/*
 * A transient model for a ship flying from an asteroid node to a target node. SetupView places the
 * ship's view at the source, facing the target. OnInitialize picks an end point near the target
 * and builds the guide that Guide exposes to steer it there. RealtimePassed discards the ship once
 * its view is within 1.5 units of that point.
 */
using UnityEngine;
using Meve.Utilities;
using Meve.Worlds;
using Meve.Worlds.Attributes;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.Views;
using Meve.Randomizing;
using Meve.Async;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Explosions;
using Slipways.General.UI;
using Slipways.Rendering.Holograms;
using Slipways.Main.Things.Nodes.Views.Chromes;
using Slipways.General.Audio;
using Slipways.Closeups.Scenes.PlanetCloseup.Models;
using Slipways.Main.Things.Structures.Views;
using TMPro;
using Slipways.General.Maths;
using Slipways.General.Timing;
using Slipways.Closeups.Guiding;
using Slipways.General.Billboards;

namespace Slipways.Main.Things.Structures.Views.Individual.Asteroids {
  [SpawnsView(typeof(VGuidedShip), true, prefabOverride = "VAsteroidShip")]
  [Transient]
  public class AsteroidShip : Model, IGuidedShip, IRealtimeDependent {
	public INode Source { get; private set; }
	public INode Target { get; private set; }
	private IShipGuide _guide;
	/// <summary>
	/// One parameter set, shared by every AsteroidShip.
	/// </summary>
	private static readonly ShipParameters ShipParams = new ShipParameters();
	public IShipGuide Guide => _guide;
	private Vector3 _finalPosition;

	public AsteroidShip(INode asteroid, INode target) {
	  Source = asteroid;
	  Target = target;
	}

	protected override void OnInitialize() {
	  new WaypointGuide(
		Vector3.Lerp(Source.Position, Target.NodeView.Center, 0.45f), 
		0.5f,
		8f,
		0.2f,
		1f,
		Vector3.back);
	  var viewDiff = (Target.NodeView.Center - Source.NodeView.Center).normalized;
	  // The cross product is perpendicular to the approach direction, and its length is the sine
	  // of the angle to the random vector, somewhere from 0 to 1. So the end point lies within
	  // SlipwayRadius of the target's center: a random vector at right angles gives the full
	  // radius, while a nearly parallel one lands almost at the center.
	  var offsetUnit = Vector3.Cross(UnityEngine.Random.onUnitSphere, viewDiff);
	  _finalPosition = Target.NodeView.Center + offsetUnit * Target.NodeView.SlipwayRadius;
	  var finalGuide = new WaypointGuide(
		_finalPosition,
		Target.NodeView.SlipwayRadius * 1.5f,
		5f,
		0.2f,
		1f,
		offsetUnit);
	  _guide = finalGuide;
	}

	public void RealtimePassed(float dt) {
	  // This is checked against the main view's position on every realtime tick, so that view must
	  // exist by the first tick.
	  if ((MainView.transform.position - _finalPosition).magnitude < 1.5f) {
		Discard();
	  }
	}
	
	public void SetupView(View view) {
	  view.transform.position = Source.Position;
	  view.transform.rotation = Quaternions.SafeLook(Target.Position - Source.Position, Vector3.back);
	}
	public ShipParameters ShipParameters => ShipParams;
  }
}
