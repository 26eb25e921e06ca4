/*
 * Draws the slipway the player is still planning. It shows a ray from the start point to the end
 * point, a looping drag sound at the end marker, and two holographic gates at the node edges.
 * OnInitialize builds the ray and the hologram material and subscribes to the plan's changes.
 * OnMount starts the sound and draws once, and every later change re-runs UpdateView. UpdateView
 * recolors the ray and gates by channel, or by validity when the operation is invalid, and then
 * calls MoveGates. MoveGates places the gates, and it handles a plan whose end node is still null.
 */
using Meve.Utilities;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.Views;
using Slipways.General;
using Slipways.General.Audio;
using Slipways.Main.Things.Connections.Kinds;
using Slipways.Rendering.Holograms;
using UnityEngine;

namespace Slipways.Main.Things.Connections.Views
{
	/// <summary>
	/// A slipway that the player is planning on putting down.
	/// </summary>
	public class VPlannedSlipway : View<PlannedConnection>
	{
		public Material   hologramMaterial;
		public Material[] rayMaterials;
		/// <summary>
		/// Indexed by the channel from Slipway.ImpliedChannel, like rayMaterials, so both arrays
		/// need an entry for every channel that call can return.
		/// </summary>
		public Color[]    hologramColors;
		public Transform  endMarker;
		public Transform  startGate;
		public Transform  endGate;

		private HVPlanningRay  _ray;
		private Hologramizer   _hologramizer;


		public PlannedConnection Plan => Target;


		protected override void OnInitialize()
		{
			// The ray starts with rayMaterials[0]; the first UpdateView swaps in the material for
			// the actual channel.
			_ray = ViewSystem.SpawnHeadless<HVPlanningRay>().Setup(this, 0.1f, rayMaterials[0]);
			
			_hologramizer = new Hologramizer(hologramMaterial);
			_hologramizer.Apply(startGate);
			_hologramizer.Apply(endGate);
			
			Plan.ListenTo(Meve.Worlds.Models.Model.Events.AfterChanged, UpdateView, this);
		}

		
		protected override void OnMount()
		{
			// The drag cue loops, is emitted from endMarker so it follows the cursor end, and is
			// tied to this view through DieWith.
			G.Audio.Play(SoundRequest.For(SoundCue.SlipwayDragging).DieWith(this).Loop().EmitFrom(endMarker, false).Linger(0.3f));
			UpdateView();
		}


		private void UpdateView()
		{
			var channel = Slipway.ImpliedChannel(Plan.StartNode, Plan.EndNode);

			_ray.Reconfigure(Plan.StartPoint, Plan.EndPoint, true, Plan.OperationValid(), rayMaterials[channel]);
			endMarker.position = Plan.EndPoint;
			
			// Invalidity overrides the channel color, so the gates take the ray's invalidColor
			// instead of hologramColors[channel].
			if (!Plan.OperationValid())
				_hologramizer.SetColor(_ray.invalidColor);
			else
				_hologramizer.SetColor(hologramColors[channel]);
			
			MoveGates();
		}


		private void MoveGates()
		{
			var start    = Plan.StartNode.NodeView.Center;
			// With no end node, the raw EndPoint is used with radius 0, so the end gate sits
			// exactly at the dragged point.
			var end      = Plan.EndNode?.NodeView.Center ?? Plan.EndPoint;
			var direction = (end - start).normalized;
			var startRad = Plan.StartNode.NodeView.SlipwayRadius;
			var endRad   = Plan.EndNode?.NodeView.SlipwayRadius ?? 0f;
            
			var startPosition = start + direction * startRad;
			var endPosition = end - direction * endRad;

			var forward = endPosition - startPosition;
			// When both gate positions coincide, forward is zero; Vector3.right gives the gates a
			// defined orientation instead of a zero look direction.
			if (forward == Vector3.zero)
				forward = Vector3.right;
            
			startGate.gameObject.SetActive(Plan.StartNode.NodeView.NeedsGates);
            // A plan without an end node always shows its end gate.
            endGate.gameObject.SetActive(Plan.EndNode?.NodeView.NeedsGates ?? true);
            
			startGate.position = startPosition;
			startGate.rotation = Quaternions.SafeLook(forward, Vector3.back);
			endGate.position   = endPosition;
			// The end gate looks along -forward, so it faces back toward the start gate.
			endGate.rotation   = Quaternions.SafeLook(-forward, Vector3.back);
		}
	}
}
