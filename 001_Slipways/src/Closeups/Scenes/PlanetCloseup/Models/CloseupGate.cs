/*
 * Places a gate for one end of a slipway beside the planet in the closeup scene, and scripts how
 * ships fly between the planet and that gate. The constructor sets the gate's pose from the
 * slipway geometry, and OnInitialize spawns a view chosen by channel. GuideShip picks one of four
 * routines by direction and prewarm state. Each routine places the ship, or leaves that to the
 * arrival guide, then chains IShipGuide legs into a SegmentedGuide and hands it to
 * CloseupShip.StartGuide. Random spots on a sphere of radius OrbitHeight around the planet,
 * oriented by the main camera, give each ship its own start or landing point.
 */
using System.Collections.Generic;
using DG.Tweening;
using Meve.BuiltinServices;
using Meve.Extensions;
using Meve.Randomizing;
using Meve.Utilities;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.Views;
using Slipways.Closeups.Gates;
using Slipways.Closeups.Guiding;
using Slipways.General.Animations;
using Slipways.General.Audio;
using Slipways.General.Models;
using Slipways.Main.States;
using Slipways.Main.Things.Connections;
using Slipways.Main.Things.Connections.Kinds;
using Slipways.Main.Things.Nodes;
using UnityEngine;
using Random = UnityEngine.Random;

#nullable enable

namespace Slipways.Closeups.Scenes.PlanetCloseup.Models;

public class CloseupGate : ViewBackingModel<VCloseupGate>, IStateSource, IConnectionCloseup
{
    /// <summary>
    /// Radius of the sphere around the origin planet on which ships start, land and orbit; the spot
    /// helpers receive it as their radius.
    /// </summary>
    private const float OrbitHeight = 0.55f;
    private const float GoalScale   = 0.5f;

    /// <summary>
    /// Maps slipway channel to view prefab name; OnInitialize indexes it directly, so any channel
    /// other than 0 or 1 throws KeyNotFoundException.
    /// </summary>
    private static readonly Dictionary<int, string> ViewPrefabs = new()
    {
        { 0, "VCloseupGate" },
        { 1, "VCloseupGateInfra" },
    };

    public Slipway Slipway { get; private set; }
    public INode Origin { get; private set; }

    public int Channel => Slipway.Channel;

    public IConnection Connection => Slipway;

    public CloseupGate(Slipway slipway, INode origin) : base()
    {
        Slipway = slipway;
        Origin  = origin;

        // Offset from this planet to the slipway's far end. The gate sits 0.85 units along it and
        // looks back along -diff, so a far end at (10, 0) puts the gate at origin + (0.85, 0).
        Vector2 diff = slipway.OtherEnd(origin).Position - origin.Position;
        Vector3 initialPosition = origin.Position + diff.normalized * 0.85f;

        InitialPosition = initialPosition;
        InitialRotation = Quaternions.SafeLook(-diff, Vector3.up);
    }

    protected override void OnInitialize()
    {
        Services.Get<ViewSystem>().SpawnView<VCloseupGate>(this, prefabName: ViewPrefabs[Channel]);
    }

    /// <summary>
    /// Fires the "Punch" animation event; VCloseupGate subscribes to it and forwards it to its
    /// visuals.
    /// </summary>
    public void Punch()
    {
        AnimationEvents.TriggerAnimation(this, "Punch");
    }

    public GameStateOverrides DesiredGameState()
    {
        return GameStateOverrides.Make(10)
            .Audio(Services, "CloseupView");
    }

    public Vector3 WorldspaceDirection => Transform.TransformDirection(new Vector3(0, 0, -1));

    public float ShipFrequency           => 0.5f;
    public bool  WantsDoubleTrafficIfBidirectional => true;

    /// <summary>
    /// Chooses a routine from the (outbound, prewarmed) pair; all four pairs are keys, so the
    /// lookup always succeeds. The dictionary is rebuilt on every call.
    /// </summary>
    public void GuideShip(CloseupShip ship, bool outbound, bool prewarmed)
            => new Dictionary<(bool, bool), System.Action<CloseupShip>> {
                { (true, false), GuideForDeparture },
                { (true, true), GuideForDeparturePrewarm },
                { (false, false), GuideForArrival },
                { (false, true), GuideForArrivalPrewarm },
            }[(outbound, prewarmed)](ship);

    /// <summary>
    /// The ship starts at rest on the far-side landing sphere. It orbits to the MidwayOrbitPoint of
    /// start and orbitMid, then to orbitMid, the orbit point facing the gate. Two waypoints follow,
    /// then the departure guide. For a gate 0.85 from the planet, the middle waypoint sits
    /// Lerp(0.55, 0.85, 0.3) = 0.64 out.
    /// </summary>
    private void GuideForDeparture(CloseupShip ship)
    {
        Vector3 originPos = Origin.Position;

        Vector3 start = RandomLandingSpot(OrbitHeight);
        ship.SetupAt(start, Quaternion.identity, Vector3.zero);
        Vector3 gate = Position;

        Vector3 diff      = gate - originPos;
        float   dist      = diff.magnitude;
        Vector3 midPoint  = originPos + diff.normalized * Mathf.Lerp(OrbitHeight, dist, 0.3f);
        Vector3 orbitMid  = originPos + diff.normalized * OrbitHeight;
        Vector3 midOrbit  = MidwayOrbitPoint(orbitMid, start, OrbitHeight);

        OrbitToGuide outbound0 = new(originPos, midOrbit, 0.15f, 1, false);
        OrbitToGuide outbound1 = new(originPos, orbitMid, 0.15f);
        WaypointGuide outbound2 = new(midPoint, 0.125f, ship.View.SpeedLimit, 0.6f, 0.25f);
        WaypointGuide outbound3 = new(gate, 0.1f, ship.View.SpeedLimit, 0.2f, 0.75f);
        GateDepartureGuide outbound = new(this, ship.View.visuals);

        IShipGuide[] guides =
        [
            outbound0,
            outbound1,
            outbound2,
            outbound3,
            outbound
        ];

        ship.StartGuide(new SegmentedGuide(guides));
    }

    /// <summary>
    /// The ship starts on the camera-facing side and skips the first orbit leg. StartGuide(…, true)
    /// then sets velocity and heading from the first remaining leg, so the ship appears already
    /// under way.
    /// </summary>
    private void GuideForDeparturePrewarm(CloseupShip ship)
    {
        Vector3 originPos = Origin.Position;

        Vector3 start = RandomFrontSpot(OrbitHeight);
        ship.SetupAt(start, Quaternion.identity, Vector3.zero);
        Vector3 gate = Position;

        Vector3 diff     = gate - originPos;
        float   dist     = diff.magnitude;
        Vector3 midPoint = originPos + diff.normalized * Mathf.Lerp(OrbitHeight, dist, 0.3f);
        Vector3 orbitMid = originPos + diff.normalized * OrbitHeight;

        OrbitToGuide outbound1 = new(originPos, orbitMid, 0.15f);
        WaypointGuide outbound2 = new(midPoint, 0.125f, ship.View.SpeedLimit, 0.6f, 0.25f);
        WaypointGuide outbound3 = new(gate, 0.1f, ship.View.SpeedLimit, 0.2f, 0.75f);
        GateDepartureGuide outbound = new(this, ship.View.visuals);

        IShipGuide[] guides =
        [
            outbound1,
            outbound2,
            outbound3,
            outbound
        ];

        ship.StartGuide(new SegmentedGuide(guides), true);
    }

    /// <summary>
    /// The gate arrival guide runs first, then hard braking, then two orbit legs that end on a
    /// random landing spot. SetupAt is not called here; arrive.InitializeShip runs only after
    /// StartGuide has installed the chain.
    /// </summary>
    private void GuideForArrival(CloseupShip ship)
    {
        Vector3 originPos = Origin.Position;

        Vector3 spot = RandomLandingSpot(OrbitHeight);

        Vector3 midOrbit    = MidwayOrbitPoint(spot, Position, OrbitHeight);
        GateArrivalGuide arrive = new(this, ship.View.visuals, ship.View.SpeedLimit, GoalScale);
        HardBrakingGuide brake  = new(ship.View.SpeedLimit * 0.6f, 2.25f);
        OrbitToGuide home0  = new(originPos, midOrbit, 0.15f);
        OrbitToGuide home1 = new(originPos, spot, 0.15f);

        IShipGuide[] guides =
        [
            arrive,
            brake,
            home0,
            home1
        ];

        ship.StartGuide(new SegmentedGuide(guides));
        arrive.InitializeShip(ship);
    }

    /// <summary>
    /// Only the last orbit leg remains. The ship starts at a camera-facing spot, with velocity and
    /// heading set by the prewarm step.
    /// </summary>
    private void GuideForArrivalPrewarm(CloseupShip ship)
    {
        Vector3 originPos = Origin.Position;

        Vector3 spot  = RandomLandingSpot(OrbitHeight);
        Vector3 start = RandomFrontSpot(OrbitHeight);

        OrbitToGuide home1 = new(originPos, spot, 0.15f);

        IShipGuide[] guides =
        [
            home1
        ];

        ship.SetupAt(start, Quaternion.identity, Vector3.zero);
        ship.StartGuide(new SegmentedGuide(guides), true);
    }

    /// <summary>
    /// Returns a random point at OrbitHeight on the camera's side of the planet. A random unit
    /// direction has its z stretched by 1.5 and forced non-positive, so in camera space it points
    /// toward the viewer. For example, (0, 0, 0.5) becomes (0, 0, -0.75), normalizes to (0, 0, -1)
    /// and yields origin minus camera forward × 0.55.
    /// </summary>
    private Vector3 RandomFrontSpot(float OrbitHeight)
    {
        Vector3 originPos = Origin.Position;

        Camera camera = Services.Get<CameraService>().Camera;

        Vector3 spot = Random.insideUnitSphere.normalized;
        spot.z *= 1.5f;
        if (spot.z > 0)
            spot.z *= -1;
        spot = camera.transform.TransformDirection(spot.normalized);

        return originPos + spot * OrbitHeight;
    }

    /// <summary>
    /// Returns a point at OrbitHeight within a cone around the camera's forward axis, on the
    /// planet's far side. Because x and y lie in [-0.8, 0.8] against z = 1, the direction stays
    /// within about 48° of that axis; (0, 0, 1) yields origin + camera forward × 0.55.
    /// </summary>
    private Vector3 RandomLandingSpot(float OrbitHeight)
    {
        Vector3 originPos = Origin.Position;

        Vector3 spot = new Vector3(
            Randomness.Float(-0.8f, 0.8f),
            Randomness.Float(-0.8f, 0.8f),
            1
        ).normalized;

        Camera camera = Services.Get<CameraService>().Camera;
        return originPos + camera.transform.TransformDirection(spot * OrbitHeight);
    }

    /// <summary>
    /// Returns the point at OrbitHeight in the direction opposite the sum of the two offsets from
    /// the planet. The tiny Vector3.back term keeps that direction defined when the offsets cancel.
    /// Offsets are not normalized, so the farther point weighs more: (0.55, 0, 0) and (0, 0.85, 0)
    /// give about (-0.30, -0.46, -0.01) from the center.
    /// </summary>
    private Vector3 MidwayOrbitPoint(Vector3 point1, Vector3 point2, float OrbitHeight)
    {
        Vector3 center = Origin.Position;

        point1 -= center;
        point2 -= center;

        Vector3 normal = (-(point1 + point2) + (Vector3.back * 0.01f))
            .normalized * OrbitHeight;

        return center + normal;
    }
}
