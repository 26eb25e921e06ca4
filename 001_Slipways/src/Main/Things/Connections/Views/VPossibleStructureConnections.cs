/*
 * Shows every valid connection in the ConnectionChecker as a thin line, but only while the preview
 * key is held. Update polls the key each frame, toggles the line container and raises
 * VisibilityChanged when the state flips. UpdateView runs on the checker's AfterChanged and does
 * nothing while hidden. When visible, it reuses a growing pool of Line entries, one per valid
 * connection, and deactivates the leftovers. All lines share one unit mesh and one property block,
 * and each line's length reaches the shader through _Length.
 */
using System.Collections.Generic;
using Meve.Utilities;
using Meve.Worlds.Attributes;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.Views;
using Slipways.General.UI;
using Slipways.Main.Things.Nodes;
using Slipways.Rendering.Meshes;
using UnityEngine;

namespace Slipways.Main.Things.Connections.Views
{
	/// <summary>
	/// Visualizes the currently encoded <see cref="ConnectionChecker"/> as a sea of thin lines.
	/// </summary>
	[UsesPrefab("UI/VPossibleStructureConnections")]
	public class VPossibleStructureConnections : View<ConnectionChecker>
	{
		public static class Events
		{
			/// <summary>
			/// Carries the new visibility value.
			/// </summary>
			public static readonly Event<bool> VisibilityChanged = new Event<bool>("VisibilityChanged");
		}

		public Transform lineContainer;
		public Material lineMaterial;
		public Material dimmedMaterial;

		/// <summary>
		/// Caches the renderer and transform of a pooled line so reuse needs no component lookups.
		/// </summary>
		private class Line
		{
			public GameObject   gob;
			public MeshRenderer renderer;
			public Transform    transform;
		}

		public bool IsVisible => _visible.Value;


		private List<Line>               _instances = new List<Line>();
		/// <summary>
		/// Starts false, so lines stay hidden until the preview key is first pressed.
		/// </summary>
		private Latch<bool>              _visible = false;
        private Mesh                     _rayMesh;
        private MaterialPropertyBlock    _props;


        protected override void OnMount()
        {
			// One shared 1x1 quad; each line is stretched in the shader through _Length rather
			// than given its own mesh.
			_rayMesh = MeshGeneration.GenerateLineQuad(MeshGeneration.BorrowMesh("Ray", this), 1f, 1f, true);
			_props = new MaterialPropertyBlock();

            transform.position = Vector3.zero; // To always get the lines out of the way of character clicks.
	        Target.ListenTo(Model.Events.AfterChanged, UpdateView, this);
		}


        private void Update()
        {
	        var visible = World.Only<CommonControls>().PreviewKeyPressed();
	        // Only a difference between the latched flag and this frame's key state toggles the
	        // container and sends the event.
	        if (_visible.WasNot(visible))
	        {
		        lineContainer.gameObject.SetActive(visible);
		        Trigger(Events.VisibilityChanged, _visible.Value);
	        }
        }


        private void UpdateView()
        {
	        // Changes arriving while hidden are ignored and the pool is left untouched.
	        if (!_visible.Value)
		        return;
	        
			// i counts valid connections and is the next pool slot; with 5 connections of which 2
			// are invalid, slots 0 to 2 are used and slots from 3 on are deactivated.
			var i = 0;
			foreach (var conn in Target.Connections)
			{
				if (!conn.invalid)
				{
					// The pool grows one entry at a time and never shrinks; surplus entries are
					// only deactivated.
					if (i >= _instances.Count)
					{
						_instances.Add(SpawnNewLine());
					}

					var line = _instances[i];
					line.gob.SetActive(true);
					ShowConnection(conn, line);
					i += 1;
				}
			}

			for (var j = i; j < _instances.Count; j++)
			{
				_instances[j].gob.SetActive(false);
			}
        }


        private void ShowConnection(ConnectionChecker.Connection conn, Line line)
        {
	        Vector3 from = conn.from;
	        Vector3 dest = conn.to.Position;
	        var mag = (dest - from).magnitude;
	        // Targets reporting AcceptsConnections get lineMaterial and all others get
	        // dimmedMaterial.
	        var accepts = conn.to.GetConnectivity(null).status == ConnectivityStatus.AcceptsConnections;

	        line.transform.localPosition = from;
	        line.transform.localRotation = Quaternions.SafeLook(dest - from, Vector3.back);
	        // The single block is refilled and applied for each line in turn.
	        _props.SetFloat("_Length", mag);
	        line.renderer.sharedMaterial = accepts ? lineMaterial : dimmedMaterial;
	        line.renderer.SetPropertyBlock(_props);
        }


        private Line SpawnNewLine()
        {
	        // New lines start with lineMaterial; ShowConnection sets the real material right
	        // afterwards.
	        var gob = MeshGeneration.CreateGameObjectForRendering(_rayMesh, lineMaterial, lineContainer);
	        return new Line
	        {
		        gob = gob,
		        renderer = gob.GetComponent<MeshRenderer>(),
		        transform = gob.transform
	        };
        }
	}
}
