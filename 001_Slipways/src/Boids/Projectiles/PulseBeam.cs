/*
 * Model of a fired pulse beam. It holds a fixed color, speed and damage and a countdown.
 * ElapseTime subtracts frame time and reports whether time remains. The beam is active only while
 * TimeLeft is above zero.
 */
using UnityEngine;

namespace Slipways.Boids.Projectiles
{
	public class PulseBeam : Meve.Worlds.Models.Model
	{
		public Color Color { get; }
		public float Speed { get; }
		public float Damage { get; }
		
		public float TimeLeft { get; private set; }
		public PulseBeam(float speed, float duration, float damage, Color color)
		{
			Speed = speed;
			TimeLeft = duration;
			Damage = damage;
			Color = color;
		}
		
		public bool IsActive => TimeLeft > 0;
		
		public bool ElapseTime(float dt)
		{
			TimeLeft -= dt;
			return IsActive;
		}
	}
}
