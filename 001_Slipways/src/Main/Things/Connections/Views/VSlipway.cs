/*
 * Renders a built slipway: a line mesh between the node edges, gates at both ends, nexus
 * renderers, particle streams and an optional mark overlay. A material index, the channel plus an
 * optional custom offset, selects matching entries in lineMaterials, nexusMaterials and
 * shipMaterials. OnInitialize latches that index, builds the line and captures its reference
 * color. It then draws and subscribes to the slipway, its mark, route usage, obstruction and both
 * endpoint nodes, and finally plays the intro animation. UpdateView swaps materials only when the
 * index changes, then repositions everything and writes shader properties. Blink, intro and mark
 * handling all work on the same property block.
 */
using DG.Tweening;
using Meve.Utilities;
using Meve.Worlds.Models;
using Meve.Worlds.Views;
using Slipways.General.Animations;
using Slipways.General.Audio;
using Slipways.Main.Things.Connections.Kinds;
using Slipways.Main.Things.Obstructions;
using Slipways.Main.Things.Routes;
using Slipways.Rendering.Meshes;
using UnityEngine;

namespace Slipways.Main.Things.Connections.Views
{
	/// <summary>
	/// Visualizes a slipway between two nodes with consistent thickness.
	/// </summary>
	public class VSlipway : View<Slipway>
	{
		/// <summary>
		/// Shader property IDs written through _props by the intro and blink tweens.
		/// </summary>
		public static readonly int TransitionP        = Shader.PropertyToID("_Transition");
		public static readonly int SecondaryP         = Shader.PropertyToID("_Secondary");
		public static readonly int BaselineBrightnessP = Shader.PropertyToID("_BaselineBrightness");
		public static readonly int TotalBrightnessP    = Shader.PropertyToID("_TotalBrightness");

		public  Transform      lineHost;
		public  Transform      startGate;
		public  Transform      endGate;
		public  Renderer[]     nexusRenderers;
		public  Material[]     lineMaterials;
		public  Material[]     nexusMaterials;
		public  Material[]     shipMaterials;
		public  Material       markMaterial;
		public  ParticleSystem forwardParticles;
		public  ParticleSystem backParticles;
		private MeshRenderer   _lineRenderer;

		/// <summary>
		/// Remembers the index the current materials were picked with, so UpdateView swaps
		/// materials only when it changes.
		/// </summary>
		private Latch<int>             _displayedMaterialIndex;
		private MaterialPropertyBlock  _props;
		/// <summary>
		/// The line material's own _Color, restored whenever the slipway stops obstructing;
		/// UpdateMaterials refreshes it.
		/// </summary>
		private Color                  _referenceColor;
		private Vector3                _start;
		private Vector3                _end;
		private GameObject             _markDisplay;

		public Slipway Slipway => Target;

		public static readonly Color ObstructingColor = new Color(0.200f, 0.020f, 0.020f, 0.115f);

		/// <summary>
		/// Starts null so the first non-null mark creates a display.
		/// </summary>
		private Latch<ConnectionMark> _displayedMark = (ConnectionMark) null;

		protected override void OnInitialize()
		{
			// Latched before the line is built, so the first UpdateView sees no change and does
			// not trigger a blink.
			_displayedMaterialIndex = MaterialIndex();
			AdjustNexuses();
			var transform = GenerateLine();
			_lineRenderer  = transform.GetComponent<MeshRenderer>();
			// Read from the shared material, not from _props, so it stays the unobstructed color.
			_referenceColor = _lineRenderer.sharedMaterial.GetColor("_Color");
			_props            = new MaterialPropertyBlock();
			
			UpdateView();
			
			// Update for every change
			Slipway.ListenTo(Model.Events.AfterChanged, UpdateView, this);
			Slipway.ListenTo<ConnectionMark>(Connection.Events.MarkChanged, UpdateMark, this);
			Slipway.ListenTo(TradeRoute.Relations.ForwardUsedBy.Events.Changed, UpdateView, this);
			Slipway.ListenTo(TradeRoute.Relations.BackwardUsedBy.Events.Changed, UpdateView, this);
			Slipway.ListenTo(Obstruction.Relations.Obstructs.Events.Changed, UpdateView, this);
			Slipway.From.ListenTo(Model.Events.AfterChanged, UpdateView, this);
			Slipway.To.ListenTo(Model.Events.AfterChanged, UpdateView, this);

			// Registers AnimateBlink under the name "Blink".
			this.Animate("Blink", AnimateBlink);
			
			AnimateIn();
		}


		private Transform GenerateLine()
		{
			var matIndex = MaterialIndex();
			var lineMaterial = lineMaterials[matIndex];
			var transform = MeshGeneration.CreateGameObjectForRendering(World.Only<CommonMeshes>().SlipwayLine, lineMaterial, lineHost).transform;
			return transform;
		}


		private void AdjustNexuses()
		{
			foreach (var renderer in nexusRenderers)
			{
				renderer.sharedMaterial = nexusMaterials[MaterialIndex()];
			}
		}


		private int MaterialIndex()
		{
			const string offsetKey = "material_offset";
			// For example, channel 1 with material_offset 2 gives index 3; without the key the
			// offset is 0. All three material arrays must be long enough for every resulting
			// index.
			return Slipway.Channel + Slipway.CustomData.GetAsOr(offsetKey, 0);
		}
		
		
		private void RecalculatePositions()
		{
			var fromCenter = Slipway.From.NodeView.Center;
			var toCenter   = Slipway.To.NodeView.Center;
			var direction  = (toCenter - fromCenter).normalized;
			var fromRadius = Slipway.From.NodeView.SlipwayRadius;
			var toRadius   = Slipway.To.NodeView.SlipwayRadius;
			// The endpoints lie on each node's slipway radius, and MoveGates places the gates
			// exactly there.
			_start = fromCenter + direction * fromRadius;
			_end   = toCenter   - direction * toRadius;
		}
		
		
		private void MoveGates()
		{
			startGate.gameObject.SetActive(Slipway.From.NodeView.NeedsGates);
            endGate.gameObject.SetActive(Slipway.To.NodeView.NeedsGates);
            
            startGate.position = _start;
            startGate.rotation = Quaternions.SafeLook(_end - _start, Vector3.back);
            endGate.position = _end;
            endGate.rotation = Quaternions.SafeLook(_start - _end, Vector3.back);
		}


		private void UpdateView()
		{
			var matIndex = MaterialIndex();
			if (_displayedMaterialIndex.WasNot(matIndex))
			{
				UpdateMaterials();
			}

			RecalculatePositions();
			
			MoveGates();
			
			LineViews.TransformLineFromEndpoints(lineHost, _start, _end);
			// For a 8-unit slipway this is 4/8 = 0.5.
			_props.SetFloat("_InverseLength", 4f / Vector3.Distance(_start, _end));
			// Obstruction is shown by overriding _Color in the property block, which leaves the
			// shared material unchanged.
			_props.SetColor("_Color", Slipway.IsObstructingAnything() ? ObstructingColor : _referenceColor);
			_lineRenderer.SetPropertyBlock(_props);
			AdjustParticleSystems();
		}



/// <summary>
/// Acts only when the mark differs from the displayed one. It destroys the previous overlay
/// together with the mesh and material created for it in ShowMark, then builds a new overlay when
/// the mark is not null.
/// </summary>
public void UpdateMark(ConnectionMark mark)
		{
			if (_displayedMark.WasNot(mark))
			{
				if (_markDisplay != null)
				{
					var meshFilter = _markDisplay.GetComponent<MeshFilter>();
					var meshRenderer = _markDisplay.GetComponent<MeshRenderer>();
					var mesh = meshFilter.sharedMesh;
					var material = meshRenderer.sharedMaterial;
					Object.Destroy(mesh);
					Object.Destroy(material);
					Object.Destroy(_markDisplay);
				}

				if (mark != null)
					_markDisplay = ShowMark(mark);
			}
		}


		private GameObject ShowMark(ConnectionMark mark)
		{
			var start = _start;
			var end = _end;
			
			// The overlay uses the endpoints current at creation time.
			float length = (end - start).magnitude;
			var mesh = new Mesh();
			// The quad is 0.02 wide, and its v coordinate is multiplied by length, so a 5-unit
			// slipway spans five times the v range of a 1-unit one.
			MeshGeneration.TransformUV(
				MeshGeneration.GenerateLineQuad(mesh, 0.02f, length, true), 
				uv => Vector2.Scale(uv, new Vector2(1, length)));
            			
			var material = new Material(markMaterial);
			float speed = 0f;
			// A FlowDirection equal to From gives speed 0.5, equal to To gives -0.5, and anything
			// else leaves the overlay still.
			if (ReferenceEquals(mark.FlowDirection, Slipway.From))
				speed = 0.5f;
			if (ReferenceEquals(mark.FlowDirection, Slipway.To))
				speed = -0.5f;
			material.SetFloat("_MovementSpeed", speed);
			
			var gob = MeshGeneration.CreateGameObjectForRendering(mesh, material, transform);
			gob.transform.position = start;
			gob.transform.rotation = Quaternions.SafeLook(end - start, Vector3.back);
			return gob;
		}


		private void UpdateMaterials()
		{
			var matIndex = MaterialIndex();
			_lineRenderer.sharedMaterial = lineMaterials[matIndex];
			_referenceColor = _lineRenderer.sharedMaterial.GetColor("_Color");
			AdjustNexuses();
			AdjustParticleSystems();

			// Blinks only once the intro transition has reached 0, so a material swap during the
			// intro does not blink.
			if (_props.GetFloat(TransitionP) == 0f)
			{
				AnimateBlink();
			}
		}


		private void AnimateBlink()
		{
			var inactiveBaseline = _lineRenderer.sharedMaterial.GetFloat(BaselineBrightnessP);
			var inactiveTotal = _lineRenderer.sharedMaterial.GetFloat(TotalBrightnessP);
			
			// Kills tweens with this ID, meaning earlier blink tweens; the intro tweens carry no
			// ID and keep running.
			DOTween.Kill(this, false);

			// Brightness jumps to 12 times the material values and eases back to them over 0.3
			// seconds.
			_props.SetFloat(BaselineBrightnessP, inactiveBaseline * 12);
			_props.SetFloat(TotalBrightnessP,    inactiveTotal * 12);

			Tweening
				.DoPropertyBlock(_lineRenderer, _props, BaselineBrightnessP, inactiveBaseline, 0.3f)
				.SetEase(Ease.InOutSine)
				.SetId(this);

			Tweening
				.DoPropertyBlock(_lineRenderer, _props, TotalBrightnessP, inactiveTotal, 0.3f)
				.SetEase(Ease.InOutSine)
				.SetId(this);
		}


		private void AnimateIn()
		{
			Tweening
				.DoScaleIn(startGate, 0.3f)
				.SetEase(Tweening.OutOvershoot(0.2f));
			
			Tweening
				.DoScaleIn(endGate, 0.3f)
				.SetEase(Tweening.OutOvershoot(0.2f));

			AnimateSlipwayIn();
		}


		private void AnimateSlipwayIn()
		{
			// Transition and Secondary start at 1 and tween to 0 over 0.4 and 1.2 seconds; each
			// step re-applies the block.
			_props.SetFloat(TransitionP, 1);
			_props.SetFloat(SecondaryP, 1);
			_lineRenderer.SetPropertyBlock(_props);
			
			DOTween
				.To(() => _props.GetFloat(TransitionP), v => {
					_props.SetFloat(TransitionP, v);
					_lineRenderer.SetPropertyBlock(_props);
				}, 0f, 0.4f)
				.SetEase(Ease.OutSine);
			
			DOTween
				.To(() => _props.GetFloat(SecondaryP), v => {
					_props.SetFloat(SecondaryP, v);
					_lineRenderer.SetPropertyBlock(_props);
				}, 0f, 1.2f)
				.SetEase(Ease.OutSine);
		}


		private void AdjustParticleSystems()
		{
			SwitchParticleSystem(forwardParticles,  Slipway.UsedForward);
			SwitchParticleSystem(backParticles, Slipway.UsedBackward);

			// Ship particles use the same material index as the line and the nexuses.
			forwardParticles.GetComponent<ParticleSystemRenderer>().sharedMaterial = shipMaterials[MaterialIndex()];
			backParticles.GetComponent<ParticleSystemRenderer>().sharedMaterial    = shipMaterials[MaterialIndex()];

			// Generally, make the speed of the particle systems look better while taking edge cases into account.
			var length = Vector2.Distance(_end, _start);
			// Lifetime is planar distance over start speed, so particles last about one crossing;
			// 6 units at speed 3 gives 2 seconds.
			var duration = length / forwardParticles.main.startSpeedMultiplier;
            
			ModifyPS(main => {
				main.startLifetimeMultiplier = duration;
			}, forwardParticles, backParticles);
		}


		/// <summary>
		/// MainModule is a struct handle onto its system, so assignments made through the copy
		/// passed to modifier still change each system.
		/// </summary>
		private static void ModifyPS(System.Action<ParticleSystem.MainModule> modifier, params ParticleSystem[] systems)
		{
			foreach (var ps in systems)
			{
				modifier(ps.main);
			}
		}


		/// <summary>
		/// Play runs only when not already playing; turning off also clears particles already
		/// emitted.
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
