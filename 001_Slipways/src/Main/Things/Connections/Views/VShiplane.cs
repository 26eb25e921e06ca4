/*
 * Draws a shiplane of a trade route as a bent line mesh between two nodes, with one particle
 * stream for each travel direction. OnInitialize creates the line renderer and draws once. It then
 * subscribes to the lane, to route usage in both directions and to both endpoint nodes, and fades
 * the line in. UpdateView first recomputes _start and _end, because the line transform, the bend
 * height and the particle timing all read those fields.
 */
using Meve.Worlds.Models;
using Meve.Worlds.Views;
using Slipways.General.Animations;
using Slipways.Main.Things.Connections.Kinds;
using Slipways.Main.Things.Routes;
using Slipways.Rendering.Meshes;
using UnityEngine;

namespace Slipways.Main.Things.Connections.Views
{
	/// <summary>
	/// Visualizes a <see cref="Shiplane"/> of a <see cref="TradeRoute"/> between two nodes.
	/// </summary>
	public class VShiplane : View<Shiplane>
	{
		public Transform        lineHost;
		public ParticleSystem   forwardParticles;
		public ParticleSystem   backParticles;
		public Material         laneMaterial;
		public Material         invalidMaterial;
		
		/// <summary>
		/// Created once in OnInitialize; the property block carries the per-lane bend and
		/// transition.
		/// </summary>
		private MeshRenderer         _lineRenderer;
		private MaterialPropertyBlock _lineProps;
		
		private Vector3 _start;
		private Vector3 _end;
		
		public Shiplane Lane => Target;


		protected override void OnInitialize()
		{
			_lineRenderer = MakeLine().GetComponent<MeshRenderer>();
			_lineProps    = new MaterialPropertyBlock();
			
			UpdateView();
			
			// Update for every change
			Target.ListenTo(Model.Events.AfterChanged, UpdateView, this);
			Target.ListenTo(TradeRoute.Relations.ForwardUsedBy.Events.Changed, UpdateView, this);
			Target.ListenTo(TradeRoute.Relations.BackwardUsedBy.Events.Changed, UpdateView, this);
			Target.From.ListenTo(Model.Events.AfterChanged, UpdateView, this);
			Target.To.ListenTo(Model.Events.AfterChanged, UpdateView, this);

			AnimateIn();
		}

		
		private Transform MakeLine()
		{
			return MeshGeneration.CreateGameObjectForRendering(World.Only<CommonMeshes>().ShippingLane, laneMaterial, lineHost).transform;
		}


		private void UpdateView()
		{
			RecalculatePositions();
			LineViews.TransformLineFromEndpoints(lineHost, _start, _end);
			UpdateLine();
			AdjustParticleSystems();
		}


		private void RecalculatePositions()
		{
			var fromCenter = Lane.From.NodeView.Center;
			var toCenter   = Lane.To.NodeView.Center;
			var direction  = (toCenter - fromCenter).normalized;
			// The endpoints are pulled in 30% of each node's object radius from its center; a
			// radius of 2 gives an offset of 0.6.
			var fromRadius = Lane.From.NodeView.ObjectRadius * 0.3f;
			var toRadius   = Lane.To.NodeView.ObjectRadius * 0.3f;
			_start = fromCenter + direction * fromRadius;
			_end   = toCenter   - direction * toRadius;
		}
		
		
		/// <summary>
		/// Update the line's appearance.
		/// </summary>
		private void UpdateLine()
		{
			// The bend height is sin(π/13) ≈ 0.239 times half the distance; for a lane 10 units
			// long that is about 1.2.
			var height = Mathf.Sin(Mathf.PI / 13) * Vector3.Distance(_start, _end) * 0.5f;
			_lineProps.SetVector(PropBend, Vector3.up * height);
			_lineRenderer.SetPropertyBlock(_lineProps);
		}
		
		
		/// <summary>
		/// Shader property IDs are resolved once and shared by all instances.
		/// </summary>
		private static readonly int PropBend = Shader.PropertyToID("_Bend");
		private static readonly int PropTransition = Shader.PropertyToID("_Transition");


		private void AnimateIn()
		{
			// Transition starts at 1 and tweens to 0 over 0.3 seconds.
			_lineProps.SetFloat(PropTransition, 1f);
			
			Tweening.DoPropertyBlock(_lineRenderer, _lineProps, PropTransition, 0f, 0.3f);
		}


		private void AdjustParticleSystems()
		{
			SwitchParticleSystem(forwardParticles,  Target.UsedForward);
			SwitchParticleSystem(backParticles, Target.UsedBackward);

			// Generally, make the speed of the particle systems look better while taking edge cases into account.
			var duration = Vector2.Distance(_end, _start) / forwardParticles.main.startSpeedMultiplier + 0.4f;
			foreach (var ps in new[] { forwardParticles, backParticles })
			{
				var m = ps.main;
				m.startLifetimeMultiplier = duration;

				var f = ps.forceOverLifetime;
				// The downward force shrinks as lifetime grows; for 2.4 seconds it is -0.58/2.4 ≈
				// -0.24.
				f.yMultiplier = -0.58f / duration;
			}
		}


		/// <summary>
		/// Play runs only when not already playing, so repeated updates do not restart the stream;
		/// turning off also clears particles already emitted.
		/// </summary>
		private static void SwitchParticleSystem(ParticleSystem psys, bool on)
		{
			if (on && !psys.isPlaying)
			{
				psys.Play();
			}
			else if (psys.isPlaying && !on)
			{
				psys.Stop();
				psys.Clear();
			}
		}
	}
}
