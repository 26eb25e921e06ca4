/*
 * Draws the filled polygon of a TransientPolygonObstruction under its owner's main view. It is
 * shown only while the obstruction blocks something or its owner is blocked, and it refreshes
 * whenever either relation changes.
 */
using Meve.Worlds.Models;
using Meve.Worlds.Views;
using Slipways.Main.Things.Obstructions;
using Slipways.Rendering.Meshes;
using UnityEngine;

namespace Slipways.Main.Things.Obstructions.Views {
	public class VPolygonObstruction : View<TransientPolygonObstruction> {
		
		public Material material;
		
		GameObject _shapeGob;
		
		public override Transform DetermineHost() => ((IModel) Target.ParentModel).MainView.transform;
		
		protected override void OnInitialize() {
			_shapeGob = CreateRenderObject();
			UpdateView();
			Target.ListenTo(Obstruction.Relations.Obstructs.Events.Changed, UpdateView, this);
			Target.ParentModel.ListenTo(Obstruction.Relations.IsObstructedBy.Events.Changed, UpdateView, this);
		}
		
		GameObject CreateRenderObject() {
			var mesh = new Mesh();
			// The fan is built from the object-space Vertices, not the world-space Shape, because
			// the mesh sits under the owner's view transform.
			MeshGeneration.GenerateFanMesh(mesh, Target.Vertices);
			return MeshGeneration.CreateGameObjectForRendering(mesh, material, transform);
		}
		
		void UpdateView() {
			
			bool obstructsAnything = Target.IsObstructingAnything() || 
				Target.Owner.IsObstructedByAnything();
			
			_shapeGob.SetActive(obstructsAnything);
		}
		
	}
}
