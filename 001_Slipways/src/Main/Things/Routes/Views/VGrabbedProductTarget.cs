/*
 * Draws the drop zone of one GrabbedProductTarget: a ring around the node and a small gate ring on
 * the slipway edge facing along the route, both tinted through one shared MaterialPropertyBlock.
 * Four static tables hold the shader values for the dark, highlighted, blink and extinguished
 * looks. The Highlighted event tweens the rings between dark and highlighted and marks the route's
 * connections. Discarding while highlighted plays a blink-and-fade burst and returns a Pollable so
 * removal waits for it. VGrabbedProduct reads GatePosition to pull the dragged product onto the
 * gate.
 */
using System.Linq;
using Meve.BuiltinServices;
using Meve.Extensions;
using Meve.Worlds.Attributes;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.UI.Extensions.Drags;
using Meve.Worlds.Views;
using Slipways.General.Canvases;
using Slipways.General.Maths;
using Slipways.Main.Things.Nodes.Views;
using UnityEngine;
using Slipways.Rendering.Meshes;
using DG.Tweening;
using Slipways.General.Animations;
using System.Collections.Generic;
using Slipways.Main.Things.Connections;
using Slipways.Main.Things.Nodes;
using Meve.Async;
using Meve.Utilities;
using Slipways.General.Cursors;
using Slipways.General.Gamepads;

namespace Slipways.Main.Things.Routes.Views;

[UsesPrefab("UI/VGrabbedProductTarget")]
public class VGrabbedProductTarget : View<GrabbedProductTarget> {
    public Material discMaterial;
    public Material gateMaterial;

    public Vector3 GatePosition { get; private set; } = Vector3.zero;
    private MeshRenderer[] _renderers;
    private MaterialPropertyBlock _block;
    private bool _highlighted;

    protected override void OnMount() {
        transform.position = Target.Node.NodeView.Center;
        // ToArray runs the iterator to its end, which is required because the outer ring's
        // rotation is only set after the second yield.
        _renderers = GenerateDiscs().ToArray();
        _block = new MaterialPropertyBlock();
        _block.SetAll(DarkValues);
        _renderers.ForEach(r => r.SetPropertyBlock(_block));

        Target.ListenTo<bool>(GrabbedProductTarget.Events.Highlighted, UpdateHighlight, this);
    }

    private IEnumerable<MeshRenderer> GenerateDiscs() {
        Mesh discMesh = World.Only<CommonMeshes>().NormalizedFullRing;
        GameObject gob = MeshGeneration.CreateGameObjectForRendering(discMesh, discMaterial, transform, 0);
        // Scale sets the outer ring to 1.8 times the node's slipway radius.
        gob.transform.localScale = Target.Node.NodeView.SlipwayRadius * 1.8f * Vector3.one;
        yield return gob.GetComponent<MeshRenderer>();

        GameObject gateGob = MeshGeneration.CreateGameObjectForRendering(discMesh, gateMaterial, transform, 0);
        Vector3 center = Target.Node.NodeView.Center;
        // The gate direction runs from this node to the other end of the route's last connection.
        Vector3 otherCenter = Target.Offer.Route.path.Last().OtherEnd(Target.Node).NodeView.Center;
        // The gate sits on the slipway edge toward that node. For example, center (0,0,0), other
        // center (10,0,0) and radius 2 give (2,0,0).
        GatePosition = center + (otherCenter - center).normalized * Target.Node.NodeView.SlipwayRadius;
        gateGob.transform.position = GatePosition;
        gateGob.transform.localScale = Vector3.one * .5f;
        gateGob.transform.localRotation =
            Quaternion.Euler(0, 0, 90) * Quaternions.SafeLook(Vector3.forward, otherCenter - center);
        yield return gateGob.GetComponent<MeshRenderer>();

        // Turns the outer ring 180 degrees from the gate's rotation, which is why this step must
        // come after the gate rotation is computed.
        gob.transform.localRotation = Quaternion.Euler(0, 0, 180) * gateGob.transform.localRotation;
    }

    private static readonly int HighlightP = Shader.PropertyToID("_Highlight");
    private static readonly int ThinningP = Shader.PropertyToID("_Thinning");
    private static readonly int PulseWidthP = Shader.PropertyToID("_PulseWidth");
    private static readonly int PulseStrengthP = Shader.PropertyToID("_PulseStrength");

    private static readonly Dictionary<int, float> DarkValues = new() {
        { HighlightP, .5f },
        { ThinningP, 6f },
        { PulseWidthP, .2f },
        { PulseStrengthP, .3f }
    };

    private static readonly Dictionary<int, float> HighlightedValues = new() {
        { HighlightP, 2f },
        { ThinningP, 5f },
        { PulseWidthP, .4f },
        { PulseStrengthP, .3f }
    };

    private static readonly Dictionary<int, float> BlinkValues = new() {
        { HighlightP, 3f },
        { ThinningP, 4f },
        { PulseWidthP, 0 },
        { PulseStrengthP, 0 }
    };

    private static readonly Dictionary<int, float> ExtinguishedValues = new() {
        { HighlightP, -1f },
        { ThinningP, 8f },
        { PulseWidthP, 0 },
        { PulseStrengthP, 0 }
    };

    protected override Pollable OnDiscard() {
        DOTween.Kill(this);

        // The burst plays only for a target that was highlighted; any other target is removed with
        // no wait.
        if (_highlighted) {
            MarkConnections(false);
            Tween tween = null;
            foreach (MeshRenderer mr in _renderers) {
                // The shared block is reset to the blink values before each renderer's fade
                // starts, so every ring begins its tween from the blink look.
                _block.SetAll(BlinkValues);
                mr.SetPropertyBlock(_block);
                mr.DoPropertyBlock(_block, ExtinguishedValues, .4f).SetEase(Ease.OutCirc);
                tween = mr.transform.DoScale(mr.transform.localScale.x * 1.5f, .4f).SetEase(Ease.OutCirc);
            }

            // Removal waits on the scale tween of the last renderer; every tween here lasts 0.4
            // seconds.
            return tween.WaitFor();
        }

        return null;
    }

    private void MarkConnections(bool visible) {
        INode last = Target.Offer.Route.Producer;
        // Walks the path starting from the producer, so each connection's mark points toward the
        // node further along the route. Passing false clears every mark.
        foreach (IConnection connection in Target.Offer.Route.path) {
            INode other = connection.OtherEnd(last);
            connection.Mark(visible ? ConnectionMark.InDirectionOf(other) : null);
            last = other;
        }
    }

    public void UpdateHighlight(bool highlighted) {
        if (Target.WasDiscarded) {
            return;
        }

        _highlighted = highlighted;

        // Killing the tweens tagged with this id first keeps an unfinished transition from
        // fighting the new one; OnDiscard kills the same id.
        DOTween.Kill(this);
        foreach (MeshRenderer mr in _renderers) {
            mr.DoPropertyBlock(_block, highlighted ? HighlightedValues : DarkValues, .2f).SetEase(Ease.OutCirc)
                .SetId(this);
        }

        MarkConnections(highlighted);
    }
}
