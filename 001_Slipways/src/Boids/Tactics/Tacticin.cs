/*
 * Tactic choices and the per-ship data that goes with one: the tactic, an enemy ship and an attack
 * vector. Count comes last, so its value equals the number of tactics before it.
 */
using UnityEngine;

namespace Slipways.Boids.Tactics
{
	public enum Tactic
	{
		Disengage,
		ChaseEnemy,
		Count
	}

	public struct TacticalData
	{
		public Tactic tactic;
		public VBoidShip targetedEnemy;
		public Vector3 attackVector;
	}
}
