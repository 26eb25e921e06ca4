/*
 * Contract for ship weapons: set up with services, advanced by Tick, and asked to Fire from a
 * source ship at a target, with State reporting Depleted, Cooling or Ready.
 */
using Meve.Worlds;
using Meve.Worlds.Services;

namespace Slipways.Boids.Weapons
{
	public interface IWeapon
	{
		void Initialize(ServiceRegistry services);
		WeaponState State { get; }
		void Tick(float dt);
		bool Fire(World world, VBoidShip source, VBoidShip target);
	}

	public enum WeaponState
	{
		Depleted,
		Cooling,
		Ready
	}
}
