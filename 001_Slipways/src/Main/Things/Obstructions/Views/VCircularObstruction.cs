/*
 * Draws a disc for a CircularObstruction under its owner's main view, scaled by ObstructionRadius.
 * The disc is shown only while the obstruction blocks something or its owner is blocked, and it
 * refreshes whenever either relation changes.
 */
using Meve.Worlds.Models;
using Meve.Worlds.Views;
using Slipways.Main.Things.Obstructions;
using Slipways.Rendering.Meshes;
using UnityEngine;

namespace Slipways.Main.Things.Obstructions.Views {
	public class VCircularObstruction : View<CircularObstruction> {
		
		public Material material;
		
		GameObject _discGob;
		
		public override Transform DetermineHost() => ((IModel) Target.ParentModel).MainView.transform;
		
		protected override void OnInitialize() {
			_discGob = CreateDisc();
			// Runs once at start so visibility is correct before any relation event arrives.
			UpdateView();
			Target.ListenTo(Obstruction.Relations.Obstructs.Events.Changed, UpdateView, this);
			Target.ParentModel.ListenTo(Obstruction.Relations.IsObstructedBy.Events.Changed, UpdateView, this);
		}
		
		GameObject CreateDisc() {
			var gob = MeshGeneration.CreateGameObjectForRendering(
				World.Only<CommonMeshes>().NormalizedDisc,
				material, transform
			);
			
			gob.transform.localScale = Vector3.one * Target.ObstructionRadius;
			
			return gob;
		}
		
		void UpdateView() {
			
			bool obstructsAnything = Target.IsObstructingAnything() || 
				Target.Owner.IsObstructedByAnything();
			
			_discGob.SetActive(obstructsAnything);
		}
		
	}
}
