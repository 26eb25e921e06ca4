/*
 * Pooled debris piece thrown from a destroyed ship. Setup adopts a mesh piece under this object
 * and recolors it with debrisMaterial. It then kicks the body with a random impulse and spin. Over
 * one second of life, Update curves the path sideways, shrinks the piece at the end and can spawn
 * fire puffs from the pool. When life runs out, it returns itself to the pool.
 */
using System.Linq;
using Meve.Randomizing;
using Slipways.General.ViewPools;
using UnityEngine;

namespace Slipways.Boids.Projectiles
{
	public class DVDebris : MonoBehaviour, IPoolable
	{
		public Material debrisMaterial;
		private Rigidbody _rb;
		private VBoidShip _source;
		private Vector3 _skew;
		private float _life;
		private bool _showFireTrail;
		const float ProgressionSpeed = 1;
		
		/// <summary>
		/// A null piece sends this object straight back to the pool, with nothing else set up.
		/// </summary>
		public void Setup(VBoidShip source, Transform debrisPiece, Vector3 explosionCenter, bool fireTrail = true)
		{
			if (debrisPiece == null)
			{
				this.Return();
				return;
			}
			_source = source;
			_rb = GetComponent<Rigidbody>();
			_showFireTrail = fireTrail;
			
			// Clears pieces left over from an earlier loan before adopting the new one.
			foreach (Transform child in transform)
			{
				Destroy(child.gameObject);
			}
			transform.localScale = Vector3.one * 100;
			transform.position = debrisPiece.position;
			// Reparents while keeping the world position, then zeroes the local position so the
			// piece sits at this object's origin.
			debrisPiece.SetParent(transform, true);
			debrisPiece.localPosition = Vector3.zero;
			var mr = debrisPiece.GetComponent<MeshRenderer>();
			// Fills every material slot of the piece with debrisMaterial, keeping the slot count.
			mr.sharedMaterials = Enumerable.Repeat(debrisMaterial, mr.sharedMaterials.Length).ToArray();

			Eject(source.RigidBody, transform.position + Random.insideUnitSphere);
			_life = 1;
		}
		
		/// <summary>
		/// Applies an impulse of up to ProgressionSpeed in a random direction and a random torque.
		/// It stores a unit vector perpendicular to that impulse, which Update uses to bend the
		/// path.
		/// </summary>
		public void Eject(Rigidbody source, Vector3 explosionCenter)
		{
			var randomMovement = Random.insideUnitSphere * ProgressionSpeed;
			_rb.AddForce(randomMovement, ForceMode.Impulse);
			_rb.AddRelativeTorque(Random.insideUnitSphere * 360);
			_skew = Vector3.Cross(randomMovement, Random.insideUnitSphere).normalized;
		}

		private void Update()
		{
			// With ProgressionSpeed 1, _life falls from 1 to 0 over one second.
			_life -= Time.deltaTime * ProgressionSpeed;
			
			if (_life <= 0)
			{
				this.Return();
				return;
			}
			
			// On every other frame while more than 30% of life is left, it loans an explosion puff
			// at the piece, sized by remaining life and tinted with the source team's explosion
			// color. It reaches the pool through the source ship's services.
			if (_showFireTrail && Time.frameCount % 2 == 0 && _life > 0.3f)
			{
				var loc = transform.position + new Vector3(0, 0, 0.1f);
				var size = Randomness.Float(1, 1.2f) * _life;
				var evolSpeed = Randomness.Float(1.3f, 2);
				_source.Services.Get<ViewPool>()
				       .Loan<DVShipExplosion>()
				       .Setup(loc, _source.Team.ExplosionColor, size, evolSpeed);
			}
			
			// A sideways push proportional to current speed, making the piece curve.
			_rb.AddForce(_skew * _rb.velocity.magnitude * 0.3f);
			
			// Vector3 lerp clamps t, so the scale stays at 120 while _life ≥ 0.2. It then shrinks
			// linearly to 0, for example to 60 at _life 0.1.
			transform.localScale = Vector3.one * Mathf.Lerp(0, 120, _life * 5);
		}

		public ViewPool Pool { get; set; }
		GameObject IPoolable.gameObject => gameObject;
	}
}
