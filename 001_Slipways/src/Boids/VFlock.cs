/*
 * Runs the flock simulation once per physics step by forwarding Unity's FixedUpdate to
 * Flock.PerformUpdate.
 */
namespace Slipways.Boids {

using Slipways.Boids.Projectiles;
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;

[NoPrefab]
public class VFlock : View<Flock>
{
    void FixedUpdate()
    {
        Target.PerformUpdate();
    }
}
}
