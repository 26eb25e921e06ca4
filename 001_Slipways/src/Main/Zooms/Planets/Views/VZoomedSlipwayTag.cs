/*
 * Shows a node's route tags as centered text on the dialogs canvas and keeps the tag following the
 * zoomed closeup on screen. On mount it fills its block list and joins the planet info view's
 * transitions. Every frame, Reposition projects a point in front of the closeup to the viewport
 * and clamps it to a safe box so the tag stays on screen.
 */
using System.Diagnostics.CodeAnalysis;
using Meve.BuiltinServices;
using Meve.Extensions;
using Meve.Utilities;
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using Slipways.General.Canvases;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.DumbElements;
using UnityEngine;

namespace Slipways.Main.Zooms.Planets.Views
{
    [UsesPrefab("Zoomed/VZoomedSlipwayTag")]
    public class VZoomedSlipwayTag : View<ZoomedSlipwayTag>
    {
        private static readonly Rect SafeBox = new(-0.48f, -0.47f, 0.96f, 0.89f);

        public DVUITransition transition;
        public RectTransform self;
        public RectTransform container;

        private Camera _camera;

        public override Transform DetermineHost() =>
            Services.Get<CanvasService>().Layer(CanvasLayer.Dialogs);
        
        protected override void OnMount()
        {
            _camera = Services.Get<CameraService>().Camera;
            
            var text = Target.RouteTags().JoinToString("\n");
            if (string.IsNullOrEmpty(text))
            {
                // The object is deactivated when there are no tags, so Update stops running and
                // the tag is not repositioned.
                gameObject.SetActive(false);
            }

            text = RichText.Center(text);
            
            HVBlockList.Spawn(this, container, new IUIBlock[] {
                Block.PlainWindow(BWindow.Transparent),
                Block.Text(text, 2) });

            var trans = GetComponent<DVUITransition>();
            World.Only<PlanetZoom>().View<VZoomedPlanetInfo>().AddTransition(trans);
            // Sibling index 0 draws the tag beneath the other elements on the dialogs layer.
            transform.SetSiblingIndex(0);
        }

        private void Reposition()
        {
            var targetPos = Target.Closeup.Transform.position;
            targetPos += Target.Closeup.WorldspaceDirection * 5f;
            
            // The viewport offset from the center is magnified tenfold. A point 0.03 right of
            // center becomes 0.3 and, if it lies inside the box, anchors at 0.8.
            var vpPos = (Vector2)_camera.WorldToViewportPoint(targetPos);
            vpPos -= Vector2.one * 0.5f;
            vpPos *= 10f;

            Vector2 pivot;
            (vpPos, pivot) = LimitToSafeBox(vpPos);
            
            self.anchorMin = 
                self.anchorMax = vpPos + Vector2.one * 0.5f;
            self.pivot = pivot;
        }
        
        /// <summary>
        /// The box is SafeBox scaled by a factor lerped from 1.08 at transition.Factor 0 to 1 at
        /// Factor 1. A position outside the box is scaled toward the origin along its own direction
        /// until the crossing coordinate sits on the edge; for example, x 0.96 against xMax 0.48
        /// halves the vector. The pivot then switches so the tag extends inward from that edge.
        /// </summary>
        private (Vector2 pos, Vector2 pivot) LimitToSafeBox(Vector2 pos)
        {
            var pivot = new Vector2(0.5f, 0);
            
            var limitBox = SafeBox.Scale(
                Mathf.Lerp(1.08f, 1f, transition.Factor));
            
            if (pos.x > limitBox.xMax)
            {
                pos *= limitBox.xMax / pos.x;
                pivot = new Vector2(1, 0);
            }
            
            if (pos.y > limitBox.yMax)
            {
                pos *= limitBox.yMax / pos.y;
                pivot = new Vector2(0.25f, 1);
            }

            if (pos.x < limitBox.xMin)
            {
                pos *= limitBox.xMin / pos.x;
                pivot = new Vector2(0, 0);
            }

            if (pos.y < limitBox.yMin)
            {
                pos *= limitBox.yMin / pos.y;
                pivot = new Vector2(0.25f, 0);
            }

            return (pos, pivot);
        }

        private void Update()
        {
            Reposition();
        }
    }
}
