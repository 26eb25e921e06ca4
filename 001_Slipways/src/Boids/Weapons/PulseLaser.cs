/*
 * Charge-based laser: shots regenerate at 1/1.2 per second up to 4, so a drained gun needs 1.2 s
 * to hold one again. Fire leads the target by the beam's travel time, adds random scatter, spawns
 * a pulse beam and pushes the shooter back. Spending the last whole charge sets Cooling, which
 * Flock treats as the signal to disengage; Tick returns the gun to Ready.
 */
namespace Slipways.Boids.Weapons {

using General.ViewPools;
using Projectiles;
using Meve.Worlds;
using Meve.Worlds.Services;
using UnityEngine;

public class PulseLaser : IWeapon
{
    const float Scatter = 0.75f;

    public float ProjectileSpeed { get; } = 16;
    public int MaxShots { get; } = 4;
    public float ChargeSpeed { get; } = 1 / 1.2f;
    public float CooldownTime { get; } = 0.15f;

    public float RecoilForce { get; } = 1;

    public WeaponState State { get; private set; } = WeaponState.Ready;

    ViewPool ViewPool { get; set; }

    public float ChargedShots { get; private set; }
    public float Cooldown { get; private set; }

    public void Initialize(ServiceRegistry services)
    {
        ViewPool = services.Get<ViewPool>();
        ChargedShots = MaxShots;
    }

    public void Tick(float dt)
    {
        Cooldown -= dt;
        ChargedShots = Mathf.Min(ChargedShots + ChargeSpeed * dt, MaxShots);

        // Cooling ends once the cooldown has run out and a whole shot is charged; a full charge
        // sets Ready regardless.
        if (State == WeaponState.Cooling && Cooldown <= 0 && ChargedShots >= 1) {
            State = WeaponState.Ready;
        }

        // Exact float comparison holds because Mathf.Min caps ChargedShots at exactly MaxShots.
        if (ChargedShots == MaxShots) {
            State = WeaponState.Ready;
        }
    }

    public bool Fire(World world, VBoidShip source, VBoidShip target)
    {
        if (State != WeaponState.Ready) {
            return false;
        }

        var gunPos = source.gunPosition.position;

        var refPos = target.Transform.position;
        var toFiredAt = refPos - gunPos;
        // Travel time uses the distance before leading; the target's velocity over that time then
        // gives the lead point.
        var time = toFiredAt.magnitude / ProjectileSpeed;

        refPos += target.RigidBody.velocity * time;
        refPos += Random.insideUnitSphere * Scatter;

        Debug.DrawLine(gunPos, refPos, Color.red);

        // Refuses to fire, spending no charge, when the gun's forward axis is more than about 41
        // degrees (dot below 0.75) from the target direction.
        if (Vector3.Dot(source.gunPosition.rotation * Vector3.forward, toFiredAt.normalized) < Scatter) {
            return false;
        }

        var beam = world.Add(new PulseBeam(16, 1, 1, source.Team.LaserColor));
        ViewPool.LoanView<VPulseBeam>(beam, false).Shoot(source.gunPosition, refPos);

        // The recoil impulse points from the aim point back through the gun.
        source.RigidBody.AddForce((gunPos - refPos).normalized * RecoilForce, ForceMode.Impulse);

        ChargedShots -= 1;
        Cooldown = CooldownTime;
        State = ChargedShots < 1 ? WeaponState.Cooling : WeaponState.Ready;
        return true;
    }
}
}
