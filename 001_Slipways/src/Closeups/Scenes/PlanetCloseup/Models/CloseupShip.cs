/*
 * Models one ship in the closeup, flown by a guide chain that a connection builds through
 * PlanRoute. The connection places the ship with SetupAt and then installs the chain with
 * StartGuide. The prewarm path samples the guide once to set velocity and heading.
 */
using Meve.Worlds.Attributes;
using Slipways.Closeups.Guiding;
using Slipways.General.Models;
using UnityEngine;

#nullable enable

namespace Slipways.Closeups.Scenes.PlanetCloseup.Models;

[SpawnsView(typeof(VGuidedShip))]
public class CloseupShip : ViewBackingModel<VGuidedShip>, IGuidedShip
{
    public IShipGuide? Guide { get; private set; }

    public void PlanRoute(IConnectionCloseup connection, bool outbound, bool prewarmed)
        => connection.GuideShip(this, outbound, prewarmed);

    public void SetupAt(Vector3 position, Quaternion orientation, Vector3 velocity)
    {
        // Writes both Rigidbody and Transform so physics and rendering agree at once; View must
        // already exist.
        View!.Rigidbody.position = Transform.position = position;
        View.Rigidbody.rotation = Transform.rotation = orientation;
        View.Rigidbody.velocity = velocity;
    }

    public void StartGuide(IShipGuide guide, bool prewarm = false)
    {
        Guide = guide;

        if (prewarm)
            PrewarmFromGuide(guide);
    }

    private void PrewarmFromGuide(IShipGuide guide)
    {
        Rigidbody      rb       = View!.Rigidbody;
        // Runs one guide update with argument 1 and keeps only the thrust direction, at 0.8 ×
        // SpeedLimit; a zero thrust normalizes to zero velocity.
        ShipGuidance guidance = guide.Update(rb, 1);

        rb.velocity    = guidance.idealThrust.normalized * View.SpeedLimit * 0.8f;
        rb.rotation    = View.transform.rotation = guidance.idealOrientation;
    }

    public CloseupShip() : base()
    {
    }

    public ShipParameters ShipParameters => ShipParams;
    /// <summary>
    /// One instance is shared by every ship, so changing a field affects all of them.
    /// </summary>
    private static readonly ShipParameters ShipParams = new()
    {
        scaling = 0.66f,
        maxSpeed = 0.5f,
    };
}
