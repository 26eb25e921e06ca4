/*
 * Small satellite view attached to a node that has projects. Once the node's view exists, the
 * satellite scales its offset once by that view's radius, then bobs its mesh up and down on a sine
 * wave with a random phase. Its tooltip lists each project with a centred name and an aside-styled
 * description at this node, anchored to the offset transform.
 */
using System.Collections.Generic;
using Meve.Randomizing;
using Meve.Worlds.UI.Events;
using Slipways.General.UI.Tooltips;
using Slipways.General.UI.Tooltips.CtrlHighlights;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Nodes.Views;
using UnityEngine;

namespace Slipways.Main.Things.Planets.Views
{
    public class VProjectSatellite : Meve.Worlds.Views.View<INode>, ITooltipped
    {
        public Transform offsetTransform;
        public Transform meshTransform;

        public float sway = 0.05f;
        public float swaySpeed = 1f;

        /// <summary>
        /// Set after the offset is scaled, so the scaling happens only once.
        /// </summary>
        private bool _attachedProperly;
        private float _timeOffset;

        protected override void OnMount()
        {
            // A random phase keeps satellites from bobbing together.
            _timeOffset = Randomness.Float(0, 100f);
        }

        void Update()
        {
            if (!_attachedProperly && Target.NodeView != null)
            {
                // Assumes the node view implements IViewWithRadius. Example: an offset of (0,1,0)
                // with ObjectRadius 0.75 becomes (0,0.75,0).
                offsetTransform.localPosition *= ((IViewWithRadius) Target.NodeView).ObjectRadius;
                _attachedProperly = true;
            }

            var time = Time.time + _timeOffset;
            // The height swings by sway in each direction, 0.05 by default, with a period of 2π
            // divided by swaySpeed seconds.
            meshTransform.localPosition = Vector3.up * Mathf.Sin(time * swaySpeed) * sway;
        }

        public Meve.Worlds.UI.UIResult Handle(UIEvent evt)
        {
            if (evt is UIEPointTo)
            {
                // really, ideally, i would only accept points to the satellite itself, and this would otherwise be an acceptble, but...
                // unity's hit detections aren't really that accurate, for these tiny little bads
                return Meve.Worlds.UI.UIResult.Handled;
            }

            return Meve.Worlds.UI.UIResult.Ignored;
        }

        public Tooltip GenerateTooltip()
        {
            var lines = new List<string>();
            foreach (var p in Target.Projects)
            {
                var line = $"<align=\"center\">{p.Kind.LName}</align>\n[s:TooltipAside]{p.Kind.LDescriptionAt(Target)}[/s]";
                lines.Add(line);
            }
            // The tooltip is positioned relative to offsetTransform, so it follows the scaled
            // satellite rather than the node.
            var data = Tooltip.With(lines, 200f, Tooltip.Direction.Up, Vector2.up * 0.4f);
            data.relativeTo = offsetTransform;
            return data;
        }
    }
}
