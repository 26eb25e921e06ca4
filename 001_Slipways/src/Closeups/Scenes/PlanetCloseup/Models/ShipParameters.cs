/*
 * Holds a ship's scale factor and top speed, both defaulting to 1.
 */
namespace Slipways.Closeups.Scenes.PlanetCloseup.Models;

public class ShipParameters
{
    public float scaling = 1f;
    public float maxSpeed = 1f;
}
