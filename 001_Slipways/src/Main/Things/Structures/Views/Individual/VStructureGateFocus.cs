/*
 * Draws a gate as a ring of arc segments around the structure. While the structure is not
 * finalized, the arcs are dimmed, and when the "ignited" custom data turns on, a tunnel spawns
 * with an ignition sound. OnMount builds the ring, applies the current state and re-applies it on
 * every model change. A looping presence sound is started through the audio queue and faded in or
 * out as the gate ignites or goes dark. For a planned structure, AdaptVisuals builds a preview
 * ring with slot markers that shows only while placement is valid.
 */
using DG.Tweening;
using Meve.Extensions;
using Meve.Worlds;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.Views;
using Slipways.General;
using Slipways.General.Animations;
using Slipways.General.Audio;
using Slipways.General.Timing;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Structures;
using Slipways.Rendering.Holograms;
using Slipways.Rendering.Meshes;
using System.Collections.Generic;
using UnityEngine;

namespace Slipways.Main.Things.Structures.Views.Individual
{
	public class VStructureGateFocus : View<Structure>, IAdaptableStructureVisuals
	{
		public Material blueprintArcMaterial;
		/// <summary>
		/// Angular gap left between neighbouring arc segments, in radians. GenerateArcMesh trims
		/// half of it from each end of every arc.
		/// </summary>
		public float slotAngle = 10 * Mathf.Deg2Rad;

		static readonly int SolidMultiplierP = Shader.PropertyToID("_SolidMultiplier");
		static readonly int GradientMultiplierP = Shader.PropertyToID("_GradientMultiplier");
		static readonly int SolidThresholdP = Shader.PropertyToID("_SolidThreshold");

		private GameObject _ringGob;
		/// <summary>
		/// One property block shared by every arc renderer. UpdateMaterials and AnimateBlink both
		/// overwrite its multipliers and push it to all renderers, and GenerateBlueprintRing
		/// replaces it with a fresh block.
		/// </summary>
		private MaterialPropertyBlock _arcProps;
		private List<MeshRenderer> _arcRenderers = new List<MeshRenderer>();
		private List<HVGateSlot> _slots = new List<HVGateSlot>();
		private HVGateTunnel _tunnel = null;
		private PlayingSound _soundPresence = null;

		protected override void OnMount()
		{
			_ringGob = GenerateBlueprintRing(Target);
			UpdateView();
			Target.ListenTo(Model.Events.AfterChanged, UpdateView, this);
			// The presence loop is started through the audio queue, so _soundPresence can still be
			// null when UpdateView first runs. This is why UpdateTunnel guards its fades with the
			// null-conditional.
			G.Audio.QueueUp(StartSound);
			AnimationEvents.Animate(this, "Ping", AnimateBlink);
		}

		private void StartSound()
		{
			bool ignited = Target.CustomData.GetAsOr("ignited", false);
			// Starts at full volume if the gate is already ignited; otherwise it stays silent
			// until UpdateTunnel fades it in.
			_soundPresence = SoundCue.FargatePresence.Trigger().Loop().Fade(ignited ? 1 : 0).EmitFrom(transform, true).Play();
		}

		public void AdaptVisuals(World world, StructureKind kind, IModel onBehalfOf)
		{
			// Only planned structures get the preview ring, which also carries slot markers. Its
			// visibility follows OperationValid and is rechecked on every move.
			if (onBehalfOf is PlannedStructure ps)
			{
				_ringGob = GenerateBlueprintRing(onBehalfOf, preview: true);
				ps.ListenTo(Positioned.Events.Moved, delegate ()
				{
					_ringGob.SetActive(ps.OperationValid());
				}, ps);
				_ringGob.SetActive(ps.OperationValid());
			}
		}

		private void UpdateView()
		{
			UpdateMaterials();
			UpdateTunnel();
		}

		private void UpdateMaterials(bool? forcePreview = null)
		{
			// A null argument means the dimmed look is read from the "finalized" flag.
			// GenerateBlueprintRing passes its own preview flag instead, so the mount-time ring is
			// built at full strength and then set from the flag by the following UpdateView.
			bool preview = forcePreview ?? !Target.CustomData.GetAsOr("finalized", false);
			_arcProps.SetFloat(SolidMultiplierP, preview ? 0.30f : 1);
			_arcProps.SetFloat(GradientMultiplierP, preview ? 0.15f : 1);
			_arcRenderers.ForEach(ar => ar.SetPropertyBlock(_arcProps));
			_slots.ForEach(s => s.SetBrightness(preview ? 0.3f : 1));
		}

		private void UpdateTunnel()
		{
			bool ignited = Target.CustomData.GetAsOr("ignited", false);
			// The tunnel reference is cleared after Discard, so a later ignition spawns a new
			// tunnel and plays the ignition sound again.
			if (ignited && _tunnel == null)
			{
				_tunnel = HVGateTunnel.Spawn(this);
				SoundCue.FargateIgnition.Trigger().EmitFrom(transform, false).Play();
				_soundPresence?.FadeTo(1, 0.5f);
			}
			else if (!ignited && _tunnel != null)
			{
				_tunnel.Discard();
				_tunnel = null;
				_soundPresence?.FadeTo(0, 0.2f);
			}
		}

		private GameObject GenerateBlueprintRing(IModel meshOwner, bool preview = false)
		{
			ViewSystem viewSystem = meshOwner.Services.Get<ViewSystem>();
			int slotCount = G.Constants.Int("sil.gate.slots");
			float slotDist = G.Constants.Float("sil.gate.radius");
			Mesh mesh = GenerateArcMesh(meshOwner);
			float rotationOffset = 90;
			// Arcs are spread evenly from a 90-degree start; with 4 slots they sit at 90, 180, 270
			// and 360 degrees.
			float rotationAdd = 360f / slotCount;
			float rotation = rotationOffset;
			GameObject ring = new GameObject("Ring");
			Transform rt = ring.transform;
			rt.SetParent(transform);
			_arcProps = new MaterialPropertyBlock();
			for (int i = 0; i < slotCount; i++)
			{
				// Every arc reuses the same mesh and differs only in its rotation.
				GameObject arc = MeshGeneration.CreateGameObjectForRendering(mesh, blueprintArcMaterial, rt);
				DVHologramBehavior.UseOriginalMaterialOn(arc);
				arc.transform.localRotation = Quaternion.Euler(0, 0, rotation);
				MeshRenderer arcRenderer = arc.GetComponent<MeshRenderer>();
				_arcRenderers.Add(arcRenderer);
				if (preview)
				{
					HVGateSlot slot = HVGateSlot.Spawn(viewSystem, rt, meshOwner);
					_slots.Add(slot);
					// Each slot marker sits at the gate radius along its arc's angle; at 90
					// degrees it lands at (0, radius).
					slot.transform.localPosition = (Quaternion.Euler(0, 0, rotation) * (Vector3.right * slotDist));
				}
				rotation += rotationAdd;
			}
			UpdateMaterials(preview);
			return ring;
		}

		private Mesh GenerateArcMesh(IModel meshOwner)
		{
			int slotCount = G.Constants.Int("sil.gate.slots");
			float slotDist = G.Constants.Float("sil.gate.radius");
			float arcAngle = Mathf.PI * 2 / slotCount;
			Mesh mesh = MeshGeneration.BorrowMesh("GateArc", (Model)meshOwner);
			// The ring runs from 0.8 of the radius out to the full radius. Each arc spans from
			// half the gap to one slot width minus half the gap; with 6 slots and a 10-degree gap,
			// that is 5 to 55 degrees.
			mesh = MeshGeneration.GenerateSubdividedRing(mesh, slotDist * 0.8f, slotDist, 2, 0.1f, 1f, true, slotAngle * 0.5f, arcAngle - slotAngle * 0.5f);
			return mesh;
		}

		private void AnimateBlink()
		{
			// The blink jumps the multipliers to 10 and 2, then every arc tweens its block back to
			// 1 over half a second.
			_arcProps.SetFloat(SolidMultiplierP, 10);
			_arcProps.SetFloat(GradientMultiplierP, 2);
			foreach (MeshRenderer ar in _arcRenderers)
			{
				ar.SetPropertyBlock(_arcProps);
				ar.DoPropertyBlock(_arcProps, new Dictionary<int, float>()
				{
					{ SolidMultiplierP, 1 },
					{ GradientMultiplierP, 1 }
				}, 0.5f).SetEase(Ease.OutSine);
			}
			foreach (HVGateSlot s in _slots)
			{
				s.AnimateBlink(10, 1);
			}
		}
	}
}
