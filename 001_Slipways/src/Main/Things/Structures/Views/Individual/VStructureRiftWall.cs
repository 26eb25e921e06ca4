/*
 * Draws a rift wall as several parallel rays stretched between the two models listed under "ends",
 * each swaying sideways, and colours them by obstruction and strengthening state. The rays are
 * built once, on the first mount or model change where "ends" is present; after that, changes only
 * recolour them. Endpoints are taken relative to the structure's own position, and each ray is
 * offset along Vector3.back by one entry of lineHeights. Update moves both ends of every ray each
 * frame.
 */
using Meve.Extensions;
using Meve.Worlds.Models;
using Meve.Worlds.Views;
using Slipways.Main.Things.Connections.Views;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Obstructions;
using Slipways.Main.Things.Structures;
using Slipways.Rendering.Meshes;
using System.Collections;
using System.Linq;
using UnityEngine;

namespace Slipways.Main.Things.Structures.Views.Individual
{
	public class VStructureRiftWall : View<Structure>
	{
		public readonly static int ColorP = Shader.PropertyToID("_Color");

		/// <summary>
		/// Per-ray state that lets Update recompute swayed endpoints from the rest positions each
		/// frame instead of adding to the previous frame's positions.
		/// </summary>
		private struct WallRay
		{
			public Transform lineTransform;
			public MaterialPropertyBlock props;
			public MeshRenderer meshRenderer;
			public Vector3 start;
			public Vector3 end;
			public float swaySpeed;
			public float timeOffsetStart;
			public float timeOffsetEnd;
			public Vector3 swayDir;
		}

		public Transform lineHost;
		public Material lineMaterial;
		[ColorUsage(true, true)]
		public Color normalColor;
		[ColorUsage(true, true)]
		public Color obstructingColor;
		[ColorUsage(true, true)]
		public Color strengthenedColor;
		public float[] lineHeights;
		public float swayStrength = 0.1f;

		private WallRay[] _rays;

		protected override void OnMount()
		{
			Target.ListenTo(Model.Events.AfterChanged, InitializeView, this);
			Target.ListenTo(Obstruction.Events.OwnedObstructionsChangedStatus, UpdateColors, this);
			InitializeView();
		}

		private void InitializeView()
		{
			// Once rays exist, a model change only refreshes colours; the geometry and sway phases
			// are not rebuilt.
			if (_rays != null)
			{
				UpdateColors();
				return;
			}
			IList ends = Target.CustomData.GetAsOr<IList>("ends", null);
			// Without "ends" the view stays empty and _rays stays null, so Update and UpdateColors
			// do nothing until a later change supplies them.
			if (ends == null) return;
			Vector3 start = (Vector3)((ends[0] as IPositionedModel).Position - Target.Position);
			Vector3 end = (Vector3)((ends[1] as IPositionedModel).Position - Target.Position);

			// One ray is built per lineHeights entry. The end's sway phase is the start's plus π,
			// give or take 0.5, so the two ends swing roughly opposite ways and the ray tilts.
			// swayDir is the wall direction turned 90 degrees in the XY plane.
			_rays = lineHeights.Select(height =>
			{
				Vector3 offsetY = Vector3.back * height;
				(Transform lt, MeshRenderer mr, MaterialPropertyBlock mp) = GenerateLine(start + offsetY, end + offsetY);
				float offsetS = Random.Range(0, Mathf.PI * 2);
				return new WallRay()
				{
					lineTransform = lt,
					meshRenderer = mr,
					props = mp,
					start = start + offsetY,
					end = end + offsetY,
					swaySpeed = Random.Range(1f, 1.5f),
					timeOffsetStart = offsetS,
					timeOffsetEnd = offsetS + Mathf.PI + Random.Range(-0.5f, 0.5f),
					swayDir = (Vector3)((Vector2)(end - start)).Rotate90Right().normalized,
				};
			}).ToArray();
			UpdateColors();
		}

		private (Transform, MeshRenderer, MaterialPropertyBlock) GenerateLine(Vector3 start, Vector3 end)
		{
			GameObject gob = MeshGeneration.CreateGameObjectForRendering(World.Only<CommonMeshes>().WallRay, lineMaterial, lineHost);
			Transform tr = gob.transform;
			LineViews.TransformLineFromEndpoints(tr, start, end, 1);
			MaterialPropertyBlock props = new MaterialPropertyBlock();
			// Each ray gets a random shader time offset, so rays sharing the material do not
			// animate in step.
			props.SetFloat("_TimeOffset", Random.Range(0f, 30f));
			MeshRenderer mr = gob.GetComponent<MeshRenderer>();
			mr.SetPropertyBlock(props);
			return (tr, mr, props);
		}

		private void UpdateColors()
		{
			bool obstructing = Target.Elements<IObstruction>().Any(o => Obstruction.IsObstructingAnything(o));
			bool strengthened = Target.CustomData.GetAsOr("strengthened", false);
			// Obstruction takes priority over strengthening, which takes priority over the normal
			// colour.
			Color baseColor = obstructing ? obstructingColor : strengthened ? strengthenedColor : normalColor;
			if (_rays == null) return;
			// WallRay is a struct, so the loop works on copies. Because props and meshRenderer are
			// references, the colour still reaches the real renderers.
			foreach (WallRay ray in _rays)
			{
				ray.props.SetColor(ColorP, baseColor);
				ray.meshRenderer.SetPropertyBlock(ray.props);
			}
		}

		private void Update()
		{
			if (_rays == null) return;
			foreach (WallRay ray in _rays)
			{
				float timeOffsetS = ray.timeOffsetStart + Time.time * ray.swaySpeed;
				float timeOffsetE = ray.timeOffsetEnd + Time.time * ray.swaySpeed;
				float swayS = Mathf.Sin(timeOffsetS);
				float swayE = Mathf.Sin(timeOffsetE);
				// Each end moves up to swayStrength along swayDir; with the default of 0.1 and a
				// sine of 0.5, the start shifts 0.05 units.
				Vector3 start = ray.start + swayS * swayStrength * ray.swayDir;
				Vector3 end = ray.end + swayE * swayStrength * ray.swayDir;
				LineViews.TransformLineFromEndpoints(ray.lineTransform, start, end, 1);
			}
		}
	}
}
