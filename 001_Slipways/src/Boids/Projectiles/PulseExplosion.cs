/*
 * Model of a beam impact. On initialize it loans its view from the pool and knocks the victim
 * back, if there is one. Discarding returns that view to the pool.
 */
using Slipways.General.ViewPools;
using UnityEngine;

namespace Slipways.Boids.Projectiles
{
	public class PulseExplosion : Meve.Worlds.Models.Model
	{
		public Vector3 Location { get; }
		public VBoidShip Victim { get; }
		public Color Color { get; }
		public float Size { get; }
		const float ExplosionForce = 5.0f;
		public PulseExplosion(Vector3 location, VBoidShip victim, Color color, float size)
		{
			Location = location;
			Victim = victim;
			Color = color;
			Size = size;
		}
		
		protected override void OnInitialize()
		{
			Services.Get<ViewPool>().LoanView<VPulseExplosion>(this, true);
			if (Victim!=null)
			{
				// The impulse points from the blast to the victim and is scaled down by how much
				// the victim already moves that way. A victim moving straight away gets none. One
				// moving sideways or toward the blast gets the full 5.
				var shot = (Victim.Transform.position - Location).normalized;
				var aggravation = Mathf.Clamp01(Vector3.Dot(Victim.RigidBody.velocity.normalized, shot));
				Victim.RigidBody.AddForce(shot * (ExplosionForce * (1 - aggravation)), ForceMode.Impulse);
			}
		}
		
		protected override void OnDiscard()
		{
			((VPulseExplosion)MainView).Return();
		}
	}
}
