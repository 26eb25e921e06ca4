/*
 * Draws a straight line between two points and fades it in and out through the shader's _InOut
 * value. Setup stores the settings first, because GenerateLine reads them. It then builds the line
 * mesh, stretches it between the endpoints and starts the in-animation. The mesh is either the
 * shared slipway line mesh or a per-view quad whose texture coordinates are stretched along its
 * length. OnDiscard plays the out-animation and returns a pollable that waits for it.
 */
using DG.Tweening;
using Meve.Async;
using Meve.Worlds.Attributes;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.Views;
using Slipways.General.Animations;
using Slipways.General.Data;
using Slipways.Main.Things.Connections.Views;
using Slipways.Main.Things.Nodes.Views.Chromes;
using Slipways.Rendering.Meshes;
using System.Linq;
using UnityEngine;

namespace Slipways.Main.Things.Nodes.Markers
{
	[UsesPrefab("Chrome/HVLineMarker")]
	public class HVLineMarker : HeadlessView
	{
		private static readonly int InOutP = Shader.PropertyToID("_InOut");

		public KeyedMaterial[] materials;
		public Transform lineHost;

		private Settings _settings;
		private MeshRenderer _lineRenderer;
		private MaterialPropertyBlock _props;

		public void Setup(Settings settings)
		{
			_settings = settings;
			var lineGO = GenerateLine();
			LineViews.TransformLineFromEndpoints(lineGO, _settings.From, _settings.To, _settings.Width);
			_lineRenderer = lineGO.GetComponent<MeshRenderer>();
			_props = new MaterialPropertyBlock();
			_props.SetFloat("_InverseLength", 4f / Vector3.Distance(_settings.From, _settings.To));
			// -1 hides the line; AnimateIn tweens it to 0 and AnimateOut to 1.
			_props.SetFloat(InOutP, -1f);
			_lineRenderer.SetPropertyBlock(_props);

			AnimateIn();
		}

		private Transform GenerateLine()
		{
			// First throws InvalidOperationException if no material has the requested key.
			var mtl = materials.First(m => m.key == _settings.Material).material;
			Mesh mesh;
			if (_settings.SlipwayMaterialMode)
			{
				mesh = World.Only<CommonMeshes>().SlipwayLine;
			}
			else
			{
				float length = (_settings.To - _settings.From).magnitude;
				// Multiplies each UV's y by the line length, so on a 5-unit line a coordinate of 1
				// becomes 5.
				mesh = MeshGeneration.GenerateLineQuad(MeshGeneration.BorrowMesh("Line", this), 1f, 1f).TransformUV(uv => Vector2.Scale(uv, new Vector2(1f, length)));
			}
			var lineGO = MeshGeneration.CreateGameObjectForRendering(mesh, mtl, lineHost);
			return lineGO.transform;
		}

		protected override Pollable OnDiscard()
		{
			return AnimateOut().WaitFor();
		}

		private Tween AnimateIn()
		{
			return _lineRenderer.DoPropertyBlock(_props, InOutP, 0f, _settings.TransitionTime);
		}

		private Tween AnimateOut()
		{
			return _lineRenderer.DoPropertyBlock(_props, InOutP, 1f, _settings.TransitionTime);
		}

		public class Settings
		{
			public string Material { get; set; }
			public Vector2 From { get; set; }
			public Vector2 To { get; set; }
			public float Width { get; set; } = 1f;
			public float TransitionTime { get; set; } = 0.2f;
			/// <summary>
			/// True by default; TutorialLineMarker turns it off to get the stretched quad instead
			/// of the shared slipway mesh.
			/// </summary>
			public bool SlipwayMaterialMode { get; set; } = true;
		}
	}
}
