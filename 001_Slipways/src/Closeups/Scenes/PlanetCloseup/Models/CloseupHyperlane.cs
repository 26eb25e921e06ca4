/*
 * Places a hyperlane end beside the planet in the closeup scene and scripts how ships leave along
 * it and arrive from it. The constructor puts it 0.85 units toward the lane's far end, and
 * OnInitialize spawns a VCloseupHyperlane view. GuideShip sends departures to two routines and
 * both arrival cases to one routine with a prewarm flag. Paths are built in the lane's own frame
 * through Transform.TransformDirection, where local -Z runs outward from the planet and a y lift
 * bends the path upward. Each route is a SegmentedGuide whose starting pose is set with SetupAt.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Meve.BuiltinServices;
using Meve.Extensions;
using Meve.Randomizing;
using Meve.Utilities;
using Meve.Worlds.Views;
using Slipways.Closeups.Guiding;
using Slipways.General.Models;
using Slipways.Main.States;
using Slipways.Main.Things.Connections;
using Slipways.Main.Things.Connections.Kinds;
using Slipways.Main.Things.Nodes;
using UnityEngine;

#pragma warning disable CS0169 // Field is never used
#pragma warning disable CS0414 // Field is never used
#nullable enable

namespace Slipways.Closeups.Scenes.PlanetCloseup.Models;

public class CloseupHyperlane : ViewBackingModel<VCloseupGate>, IStateSource, IConnectionCloseup
{
    private const float OrbitHeight = 0.55f;
    private const float GoalScale   = 0.5f;

    /// <summary>
    /// Y lift of the departure lane: laneArrival uses local (0, 0.3, -1). The value is also reused
    /// as the first orbit leg's goalDistance and as the upper bound of the prewarm start fraction.
    /// </summary>
    private const float LaneBendLift        = 0.3f;
    /// <summary>
    /// Steeper lift where arriving ships enter the scene, along local (0, 0.37, -1) scaled by 2.5.
    /// </summary>
    private const float LaneBendArrivalLift = 0.37f;

    /// <summary>
    /// Lift of orbitEnd, the point near the hyperlane where inbound hyperdrive ends, at local (0,
    /// 0.6, -1) × 0.4. Also reused as the arrival chain's oppositionPrevention.
    /// </summary>
    private const float LaneBendEarlyLift = 0.6f;
    public Shiplane Lane { get; private set; }
    public INode Origin { get; private set; }

    public IConnection Connection => Lane;

    public CloseupHyperlane(Shiplane lane, INode origin) : base()
    {
        Lane   = lane;
        Origin = origin;

        Vector2 diff            = lane.OtherEnd(origin).Position - origin.Position;
        Vector3 initialPosition = origin.Position + diff.normalized * 0.85f;

        InitialPosition = initialPosition;
        // Unlike the slipway gate, the up hint here is Vector3.back rather than Vector3.up.
        InitialRotation = Quaternions.SafeLook(-diff, Vector3.back);
    }

    protected override void OnInitialize()
    {
        Services.Get<ViewSystem>().SpawnView<VCloseupHyperlane>(this);
    }

    public GameStateOverrides DesiredGameState()
    {
        return GameStateOverrides.Make(10)
            .Audio(Services, "CloseupView");
    }

    public float ShipFrequency           => 0.75f;
    public bool  WantsDoubleTrafficIfBidirectional => false;

    public Vector3 WorldspaceDirection =>
        Transform.TransformDirection(new Vector3(0f, 0.27f, -1f));

    /// <summary>
    /// Looks up the routine for (outbound, prewarmed); the two arrival entries share
    /// GuideForArrival and differ only in its prewarm flag.
    /// </summary>
    public void GuideShip(CloseupShip ship, bool outbound, bool prewarmed)
    {
        System.Action<CloseupShip>? guide = new Dictionary<(bool, bool), System.Action<CloseupShip>> {
                { (true, false), GuideForDeparture },
                { (true, true), GuideForDeparturePrewarm },
                { (false, false), s => GuideForArrival(s, false) },
                { (false, true), s => GuideForArrival(s, true) },
            }.GetOrDefault((outbound, prewarmed));

        if (guide != null)
        {
            guide(ship);
            return;
        }

        ship.Discard();
    }

    /// <summary>
    /// The ship starts at rest at a random far-side landing spot and orbits to orbitEnd, on the
    /// lane side of the planet. It then flies to laneEntry, 0.65 outward from the hyperlane, and
    /// hyperdrives toward laneArrival, 20 units out.
    /// </summary>
    private void GuideForDeparture(CloseupShip ship)
    {
        Vector3 originPos = Origin.Position;

        // Up vector for both flying legs, the reverse of the planet view's forward; MainView must
        // be non-null.
        Vector3 preDeparture    = -((Origin.MainView!).transform.forward);
        Vector3 landingSpot = RandomLandingSpot();
        // Lane-frame shift of (0.12, 0.2, 0), added to every target so departing ships run beside
        // and above the lane axis.
        Vector3 laneOffset      = Transform.TransformDirection(new Vector3(0.12f, 0.2f, 0f));

        // Lies 1.05 × OrbitHeight = 0.5775 from the planet along the lane's local back direction,
        // plus the lane offset.
        Vector3 orbitEnd =
            originPos +
            Transform.TransformDirection(Vector3.back).normalized * OrbitHeight * 1.05f +
            laneOffset;

        Vector3 laneEntry =
            Position +
            Transform.TransformDirection(new Vector3(0, 0, -1)) * 0.65f +
            laneOffset;

        // Far target at local (0, 0.3, -1) × 20 = (0, 6, -20), about 20.9 units from the
        // hyperlane.
        Vector3 laneArrival =
            Position +
            Transform.TransformDirection(new Vector3(0, LaneBendLift, -1)) * 20 +
            laneOffset;

        OrbitToGuide outbound0 = new(
            originPos,
            orbitEnd,
            goalDistance: LaneBendLift,
            blendRange: 1,
            strictHeight: true);

        WaypointGuide outbound1 = new(
            laneEntry,
            0.25f,
            ship.View.SpeedLimit * 1.5f,
            overshootPrevention: 0,
            blendingRange: 0.5f,
            up: preDeparture
        );
        
        HyperdriveGuideLeave outbound2 = new(
            laneArrival,
            0.25f,
            ship.View.SpeedLimit * 4f,
            overshootPrevention: 0,
            blendingRange: 0.5f,
            up: preDeparture,
            hyperStart: 2f,
            hyperEnd: 6f,
            hyperAccelerationLength: 0.07f
        );

        IShipGuide[] outboundGuides =
        [
            outbound0,
            outbound1,
            outbound2
        ];

        SegmentedGuide arrival = new(
            outboundGuides, blendingStrength: 1, thrustLimit: 1, oppositionPrevention: 1);

        // The ship faces down the lane (laneEntry to laneArrival) from the start, even though its
        // first leg is an orbit.
        ship.SetupAt(
            landingSpot,
            Quaternion.LookRotation(
                laneArrival - laneEntry,
                Vector3.up
            ), Vector3.zero);

        ship.StartGuide(arrival);
    }

    private void GuideForDeparturePrewarm(CloseupShip ship)
    {
        Vector3 originPos = Origin.Position;

        Vector3 preDeparture    = -((Origin.MainView!).transform.forward);
        // Picks 0 or 2 leading legs to skip, by testing one random float against 0.5.
        int     prewarmOffset   = Randomness.Float(0, 1) >= 0.5f ? 2 : 0;
        Vector3 landingSpot = RandomLandingSpot();
        Vector3 laneOffset  = Transform.TransformDirection(new Vector3(0.12f, 0.2f, 0f));
        
        Vector3 orbitEnd =
            originPos +
            Transform.TransformDirection(Vector3.back).normalized * OrbitHeight * 1.05f +
            laneOffset;

        // Sits 0.85 outward here, versus 0.65 in GuideForDeparture.
        Vector3 laneEntry =
            Position +
            Transform.TransformDirection(new Vector3(0, 0, -1)) * 0.85f +
            laneOffset;

        Vector3 laneArrival =
            Position +
            Transform.TransformDirection(new Vector3(0, LaneBendLift, -1)) * 20 +
            laneOffset;

        OrbitToGuide outbound0 = new(
            originPos,
            orbitEnd,
            goalDistance: LaneBendLift,
            blendRange: 1,
            strictHeight: true);

        WaypointGuide outbound1 = new(
            laneEntry,
            0.25f,
            ship.View.SpeedLimit * 1.5f,
            overshootPrevention: 0,
            blendingRange: 0.5f,
            up: preDeparture
        );
        
        HyperdriveGuideLeave outbound2 = new(
            laneArrival,
            0.25f,
            ship.View.SpeedLimit * 4f,
            overshootPrevention: 0,
            blendingRange: 0.5f,
            up: preDeparture,
            hyperStart: 2f,
            hyperEnd: 6f,
            hyperAccelerationLength: 0.07f
        );

        IShipGuide[] outboundGuides =
        [
            outbound0,
            outbound1,
            outbound2
        ];

        // With offset 2 only the hyperdrive leg is left; with 0 all three legs run.
        outboundGuides = outboundGuides.Skip(prewarmOffset).ToArray();

        // Offset 0 starts the ship on the orbit sphere between the landing spot and orbitEnd. With
        // lp = 0.5 it takes their midpoint's direction from the planet, pushed out to 0.55.
        if (prewarmOffset == 0)
        {
            float lp = Randomness.Float(0.10f, 0.8f);
            Vector3 d     = Vector3.Lerp(landingSpot, orbitEnd, lp) - originPos;
            landingSpot = originPos + d.normalized * OrbitHeight;
            ship.SetupAt(
                landingSpot,
                Quaternion.LookRotation(
                    laneArrival - laneEntry, 
                    Vector3.up
                ), Vector3.zero);
        } else if (prewarmOffset == 2)
        {
            // Offset 2 starts the ship on the line from orbitEnd to laneArrival at a fraction from
            // 0.02 to 0.3, jittered within 0.05. Since laneArrival is about 20 units out, lp = 0.1
            // lands roughly 2 units along the lane.
            float   lp       = Randomness.Float(0.02f, LaneBendLift);
            Vector3 lo       = Randomness.PointInsideUnitSphere() * 0.05f;
            Vector3 landSpot = Vector3.LerpUnclamped(orbitEnd, laneArrival, lp) + lo;
            ship.SetupAt(
                landSpot,
                Quaternion.LookRotation(
                    laneArrival - laneEntry,
                    Vector3.up
                ), Vector3.zero);
        }

        // StartGuide gets no prewarm flag here, so the ship begins at zero velocity wherever it
        // was placed.
        SegmentedGuide arrival = new(
            outboundGuides, blendingStrength: 1, thrustLimit: 1, oppositionPrevention: 1);

        ship.StartGuide(arrival);
    }

    /// <summary>
    /// The ship appears on the lane moving at 4 × SpeedLimit toward orbitEnd, where it drops out of
    /// hyperdrive. It then brakes, passes a waypoint by the hyperlane and orbits down to a random
    /// landing spot. With prewarm set, the ship starts closer rather than being prewarmed through
    /// StartGuide.
    /// </summary>
    private void GuideForArrival(CloseupShip ship, bool prewarm)
    {
        Vector3 originPos = Origin.Position;

        Vector3 preDeparture = -((Origin.MainView!).transform.forward);
        
        // Per-ship jitter, squeezed to ±0.2 across and ±0.7 vertically in the lane frame, then
        // shifted by local (-1.2, 0.2, 0). It is only ever used scaled by 0.08, so ships spread
        // around a point about 0.1 to the lane's left.
        Vector3 offsetLane =
            Vector3.Scale(Randomness.PointInsideUnitSphere(), new Vector3(0.2f, 0.7f, 1f));
        Vector3 offsetWorld = Transform.TransformDirection(
            offsetLane + Vector3.left * 1.2f + Vector3.up * 0.2f);
        // Waypoint placed between 0.2 toward the planet and 0.1 outward along the lane from the
        // hyperlane, plus the jitter.
        Vector3 midPoint =
            Position +
            Transform.TransformDirection(Vector3.back) * Randomness.Float(-0.2f, 0.1f) +
            offsetWorld * 0.08f;

        Vector3 orbitEnd = Position +
            Transform.TransformDirection(new Vector3(0, LaneBendEarlyLift, -1)) * 0.4f;

        // Equals 1 normally. For prewarm it is a factor in [0.05, 0.85] that pulls the start in;
        // 0.4 gives laneEntry at 2.5 × 0.4 = 1 × (0, 0.37, -1) in lane space.
        float prewarmMod = prewarm
            ? Randomness.Float(0.05f, 0.85f)
            : 1;

        Vector3 laneEntry =
            Position +
            Transform.TransformDirection(new Vector3(0, LaneBendArrivalLift, -1)) * 2.5f * prewarmMod;

        Vector3 landingSpot      = RandomLandingSpot();
        
        // Hyperdrive leg to the jittered orbitEnd. Its deceleration length 0.07 / prewarmMod grows
        // as the start moves closer and is clamped to 1: 0.07 normally, 0.14 at 0.5, and 1 at
        // 0.05.
        HyperdriveGuideArrive inbound0 = new(
            orbitEnd + offsetWorld * 0.08f,
            0.125f,
            ship.View.SpeedLimit * 4f, 
            overshootPrevention: 0,
            blendingRange: 0.5f,
            up: preDeparture,
            hyperStart: 3f,
            hyperEnd: 0,
            hyperDecelerationLength: Mathf.Clamp01(0.07f / prewarmMod)
        );

        HardBrakingGuide   inbound1 = new(ship.View.SpeedLimit * 1f, 1f);
        WaypointGuide      inbound2 = new(
            midPoint,
            0.1f,
            ship.View.SpeedLimit * 1.5f,
            0.4f,
            1.5f,
            up: preDeparture);
        OrbitToGuide arrive0 = new(originPos, landingSpot, 0.15f, blendRange: 1, strictHeight: true);

        IShipGuide[] inboundGuides =
        [
            inbound0,
            inbound1,
            inbound2,
            arrive0
        ];
        
        // Adds the same jitter as inbound0's target, so the start-to-target line stays parallel to
        // laneEntry→orbitEnd.
        Vector3 startFinalPosition = laneEntry + (offsetWorld * 0.08f);

        SegmentedGuide arrival = new(
            inboundGuides, 1, thrustLimit: 1, oppositionPrevention: LaneBendEarlyLift);
        // Points along that line and matches inbound0's speed cap of 4 × SpeedLimit, so the ship
        // enters already at full hyperdrive speed.
        Vector3 arrivalInitialVelocity = (orbitEnd - laneEntry).normalized 
                                         * (ship.View.SpeedLimit * 4f);
        
        ship.SetupAt(
            startFinalPosition,
            Quaternion.LookRotation(
                orbitEnd - laneEntry, 
                Vector3.up
            ), arrivalInitialVelocity);
        
        ship.StartGuide(arrival);
    }

    /// <summary>
    /// Same far-side cone as the slipway gate uses: x and y in [-0.8, 0.8] against z = 1 in camera
    /// space, at OrbitHeight.
    /// </summary>
    private Vector3 RandomLandingSpot()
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

    private Vector3 MidwayOrbitPoint(Vector3 point1, Vector3 point2)
    {
        Vector3 center = Origin.Position;

        point1 -= center;
        point2 -= center;

        Vector3 normal = (-(point1.normalized + point2.normalized) +
                          (Vector3.back * 0.01f)).normalized *
                         OrbitHeight;

        return center + normal;
    }
}
