/*
 * Places the left and right detail panels of a zoomed structure beside it on the canvas. OnMount
 * caches the structure view's radius and center once, and ties this panel's transform to the
 * structure's transform. Update then converts a world distance proportional to that radius into a
 * canvas distance, which drives both panel transitions.
 */
using Slipways.Main.Things.Nodes.Lenses;
using Slipways.Main.Things.Nodes.Views;
using Slipways.Main.Things.Structures;
using Meve.Worlds.Attributes;
using Meve.Worlds.UI;
using Slipways.General.Canvases;
using Slipways.General.UI;
using Slipways.Main.Things.Nodes;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Vector3 = UnityEngine.Vector3;

namespace Slipways.Main.Zooms.Structures
{
    [UsesPrefab("Zoomed/VStructureDetailInfo")]
    public class VStructureDetailInfo : VDetailedNodeInfo
    {
        /// <summary>
        /// Distance from the structure's center to each panel, in multiples of the structure's
        /// radius.
        /// </summary>
        public float panelDistance = 2.5f;
        
        private CanvasService _canvasSrv = null!;
        private float _structureRadius;
        private Vector3 _structurePos;

        protected override void OnMount()
        {
            base.OnMount();
            _canvasSrv = Services.Get<CanvasService>();
            var view = (INodeView)Target.Node.MainView!;
            _structureRadius = view.ObjectRadius;
            _structurePos = view.Center;
            _canvasSrv.StickTogether((RectTransform)transform, view.transform, Vector3.zero);
            // Update is called once here so the panels are placed before the first frame.
            Update();
        }
        
        private void Update()
        {
            // Example: radius 2 and panelDistance 2.5 give 5 world units. If that spans 120 canvas
            // units, start is (-120, 0) and end is (120, 0). The transitions run from ±120 to
            // ±192, and once the first transition reaches 1 the panels sit at ±120.
            var distance = _structureRadius * panelDistance;
            var worldCenter = _structurePos;
            var worldRightEdge = worldCenter + Vector3.right * distance;
            var screenDistance = Vector2.Distance(
                _canvasSrv.WorldToCanvasSpace(worldCenter),
                _canvasSrv.WorldToCanvasSpace(worldRightEdge));
            var start = new Vector2(-screenDistance, 0);
            var end = new Vector2(screenDistance, 0);
            Transitions[0]!.ChangeReferences(start, start * 1.6f);
            Transitions[1]!.ChangeReferences(end, end * 1.6f);
            if (Transitions[0]!.Transition >= 1)
            {
                leftPanel!.anchoredPosition = new Vector2(-screenDistance, 0);
                rightPanel!.anchoredPosition = new Vector2(screenDistance, 0);
            }
        }
    }
}
