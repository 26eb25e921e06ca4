/*
 * Draws the marker strip for a RipMarkerSegment. On mount it builds the mesh once from the model's
 * points, using a fixed half-width of 0.05 and the model's t scale. After that, each model change
 * only shows or hides the renderer from the model's visibility; geometry is rebuilt only when
 * Rebuild is called.
 */
using Meve.Worlds.Attributes;
using Meve.Worlds.Models;
using Meve.Worlds.UI.Extensions.Hovers;
using Meve.Worlds.Views;
using Slipways.General.UI.Tooltips;
using Slipways.Main.Things.Nodes.Views;
using Slipways.Main.Things.Rips;

namespace Slipways.Main.Things.Rips
{
    [UsesPrefab("Campaign/VRipMarkerSegment")]
    public class VRipMarkerSegment : View<RipMarkerSegment>
    {
        public UnityEngine.MeshRenderer targetRenderer;
        public UnityEngine.MeshFilter   targetMeshFilter;

        private UnityEngine.Mesh _mesh;

        protected override void OnMount()
        {
            Rebuild();
            UpdateView();

            // Changes only toggle visibility here; the mesh is not rebuilt.
            Target.ListenTo(Model.Events.AfterChanged, UpdateView);
        }

        public void Rebuild()
        {
            RebuildMesh();
        }

        private void RebuildMesh()
        {
            // Destroying the previous mesh before making a new one keeps repeated Rebuild calls
            // from piling up mesh objects.
            if (_mesh != null)
                UnityEngine.Object.Destroy(_mesh);

            _mesh = new UnityEngine.Mesh();

            transform.position = Target.Position;
            Target.SegmentKind.GenerateMarkerMesh(_mesh, Target.Points, new RipMeshKind.Settings {overrideWidth = 0.05f, tScale = Target.TScale});
            targetMeshFilter.sharedMesh = _mesh;
        }

        void UpdateView()
        {
            targetRenderer.enabled = Target.IsVisible;
        }
    }
}
