/*
 * Draws a ray between the two nodes of each given influence, with optional text tags near either
 * end. OnMount builds one line-quad mesh, borrowed under "Ray", and moves the view to the target
 * node's center. Show then spawns a renderer per influence that shares that mesh. Each renderer
 * takes its material from the influence type and its color from the sentiment, and its size comes
 * from per-renderer shader properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Slipways.General.Canvases;
using Slipways.Main.GameActions;
using Slipways.Rendering.Meshes;
using Meve.Utilities;
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using UnityEngine;

namespace Slipways.Main.Things.Nodes.Views;

[UsesPrefab("VNodeInfluences")]
public class VNodeInfluences : View<INode>
{
    [Serializable]
    public struct MaterialAssignment
    {
        public InfluenceType type;
        public Material material;
        public float rayWidth;
    }
    
    [Serializable]
    public struct SentimentColor
    {
        public InfluenceSentiment sentiment;
        public Color color;
    }

    public MaterialAssignment[] typeMaterials;
    public SentimentColor[] sentimentColors;

    private Mesh _rayMesh;
    
    protected override void OnMount()
    {
        _rayMesh = MeshGeneration.GenerateLineQuad(
            MeshGeneration.BorrowMesh("Ray", this),
            1f, 1f, true);
        
        // The quad is 1 × 1 and is never scaled here, since its length and width are passed only
        // as shader properties; the 100-unit bounds keep culling from relying on the unit size.
        _rayMesh.bounds = new Bounds(Vector3.zero, Vector3.one * 100f);

        transform.position = Target.NodeView.Center;
    }

    public void Show(IEnumerable<NodeInfluence> influences)
    {
        foreach (var inf in influences)
        {
            SpawnVisualsFor(inf);
        }
    }

    private void SpawnVisualsFor(NodeInfluence inf)
    {
        var posA = inf.InfluencedNode.NodeView.Center;
        var posB = inf.InfluencingNode.NodeView.Center;

        var type = inf.Type;
        var sentiment = inf.Sentiment;
        
        // First throws when nothing matches, so typeMaterials and sentimentColors need an entry
        // for every type and sentiment that occurs.
        var assignedMaterial = typeMaterials.First(e=>e.type == type);
        var assignedColor = sentimentColors.First(e=>e.sentiment == sentiment);

        var rayLength = (posB - posA).magnitude;

        var rayMesh = MeshGeneration.CreateGameObjectForRendering(_rayMesh,
            assignedMaterial.material,
            transform, 0);

        var rayDir = (posB - posA).normalized;
        // This perpendicular within the drawing plane moves the ray's start sideways by
        // inf.Offset.
        var rayRight = Vector3.Cross(rayDir, Vector3.back);
        
        rayMesh.transform.position = posA + (inf.Offset * rayRight);
        rayMesh.transform.rotation = Quaternions.SafeLook(posB-posA, Vector3.back);
        
        var offsetProps = new MaterialPropertyBlock();
        offsetProps.SetFloat("_Width", assignedMaterial.rayWidth);
        offsetProps.SetFloat("_Length", rayLength);
        offsetProps.SetColor("_Color", assignedColor.color);
        
        rayMesh.GetComponent<MeshRenderer>().SetPropertyBlock(offsetProps);

        if (inf.OutputTag != null)
        {
            // Each tag sits 1.5 slipway radii in from its node's center along the ray: the output
            // tag at the influenced end and the input tag at the influencing end.
            var tagPosA = posA + rayDir * (inf.InfluencedNode.NodeView.SlipwayRadius * 1.5f);
            AddTag(tagPosA, inf.OutputTag);
        }

        if (inf.InputTag != null)
        {
            var tagPosB = posB - rayDir * (inf.InfluencingNode.NodeView.SlipwayRadius * 1.5f);
            AddTag(tagPosB, inf.InputTag);
        }
    }

    private VInfluenceTag AddTag(Vector3 position, string text)
    {
        var tag = ViewSystem.SpawnHeadless<VInfluenceTag>();
        
        tag.Show(this, text);
        
        // The anchor is a child of this view, so the canvas keeps the tag over a world position
        // that moves with the view.
        var tagTarget = new GameObject("TagAnchor");
        tagTarget.transform.SetParent(transform);
        tagTarget.transform.position = position;

        Services.Get<CanvasService>()
            .StickTogether(tag.GetComponent<RectTransform>(), tagTarget.transform);

        return tag;
    }
}
