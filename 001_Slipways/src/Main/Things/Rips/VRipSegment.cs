/*
 * Shows a RipSegment. On mount it binds the fog-of-war mask to the shared material, then builds
 * the display mesh and trigger colliders and sets edge and glow colors through a per-renderer
 * property block. Any model change rebuilds all three, while an obstruction change only recolors.
 * When the rip becomes closed, the colors and width multiplier tween over 0.3 seconds toward the
 * closed material's values; reopening sets them at once.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Meve.Utilities;
using Meve.Worlds.Attributes;
using Meve.Worlds.Models;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.UI.Extensions.Hovers;
using Meve.Worlds.Views;
using Slipways.General.Animations;
using Slipways.General.UI.Tooltips;
using Slipways.Main.Commands;
using Slipways.Main.Things.Fogs;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Nodes.Views;
using Slipways.Main.Things.Rips;
using UnityEngine;
using static Slipways.General.Localizations.Localization;


namespace Slipways.Main.Things.Rips
{
    [UsesPrefab("Campaign/VRipSegment")]
    public class VRipSegment : View<RipSegment>, IHoverableView, ITooltipped, IViewWithRadius
    {
        public UnityEngine.MeshRenderer    targetRenderer;
        public UnityEngine.MeshFilter      targetMeshFilter;
        public UnityEngine.Transform       colliderHost;

        public UnityEngine.Material normalMaterial;
        public UnityEngine.Material closedMaterial;

        [ColorUsage(true, true)]
        public UnityEngine.Color obstructedColor = Color.red;
        public UnityEngine.Color obstructedGlow  = Color.red * 0.5f;

        /// <summary>
        /// The hover radius is fixed at 0.5 around the transform position.
        /// </summary>
        UnityEngine.Vector3 IViewWithRadius.Center       => transform.position;
        float               IViewWithRadius.ObjectRadius => 0.5f;

        private UnityEngine.Mesh _mesh;

        private static readonly int EdgeColorP        = UnityEngine.Shader.PropertyToID("_EdgeColor");
        private static readonly int EdgeColor2P       = UnityEngine.Shader.PropertyToID("_EdgeColor2");
        private static readonly int GlowColorP        = UnityEngine.Shader.PropertyToID("_GlowColor");
        private static readonly int WidthMultiplierP  = UnityEngine.Shader.PropertyToID("_WidthMultiplier");

        private UnityEngine.MaterialPropertyBlock _props;

        protected override void OnMount()
        {
            _props = new();

            // BindFOWMask writes to sharedMaterial, so the mask texture and scale apply to every
            // renderer using that material, not just this segment.
            BindFOWMask();

            Rebuild();

            Target.ListenTo(RipSegment.Events.ObstructionChanged, UpdateMaterialImmediate);
            Target.ListenTo(RipSegment.Events.OpenedOrClosed, OpenStateChanged);

            Target.ListenTo(Model.Events.AfterChanged, Rebuild);
        }

        public void Rebuild()
        {
            RebuildMesh();
            RegenerateUnityColliders();
            UpdateMaterialImmediate();
        }

        private void RebuildMesh()
        {
            if (_mesh != null)
                UnityEngine.Object.Destroy(_mesh);

            _mesh = new UnityEngine.Mesh();

            // Position is set before the mesh is built because the mesh vertices are local to it.
            transform.position = Target.Position;
            Target.SegmentKind.GenerateDisplayMesh(_mesh, Target.Points, new());
            targetMeshFilter.sharedMesh = _mesh;
        }

        private void BindFOWMask()
        {
            var mask = World.Only<FogOfWar>().Mask;
            targetRenderer.sharedMaterial.SetTexture("_MaskTexture", mask);
            targetRenderer.sharedMaterial.SetFloat("_MaskScale", 238f);
        }

        public void UpdateMaterialImmediate()
        {
            // Colors might be mid-tween, better take them from the original material
            DG.Tweening.DOTween.Kill(this);

            // Only the segment that ShowsUpAsObstructing swaps in the obstructed edge and glow
            // colors; the width multiplier always comes from the chosen material.
            var mat = World.Only<Slipways.Main.Things.Rips.N.RipManager>().IsClosed(Target.Rip) ? closedMaterial : normalMaterial;

            var eclr1 = Target.ShowsUpAsObstructing ? (Vector4) obstructedColor : mat.GetVector(EdgeColorP);
            var eclr2 = Target.ShowsUpAsObstructing ? (Vector4) obstructedColor : mat.GetVector(EdgeColor2P);
            var gclr  = Target.ShowsUpAsObstructing ? (Vector4) obstructedGlow  : mat.GetVector(GlowColorP);
            var wmul  = mat.GetFloat(WidthMultiplierP);

            _props.SetVector(EdgeColorP, eclr1);
            _props.SetVector(EdgeColor2P, eclr2);
            _props.SetVector(GlowColorP, gclr);
            _props.SetFloat(WidthMultiplierP, wmul);

            // Using a property block keeps the shared materials unchanged while each segment gets
            // its own colors.
            targetRenderer.SetPropertyBlock(_props);
        }

        void OpenStateChanged()
        {
           // Closing is animated, while opening snaps to the new colors.
           if (World.Only<Slipways.Main.Things.Rips.N.RipManager>().IsClosed(Target.Rip))
               AnimateMaterial();
           else UpdateMaterialImmediate();
        }

        void AnimateMaterial()
        {
            // This repeats the choice in UpdateMaterialImmediate; since it is reached only when
            // the rip is closed, mat resolves to closedMaterial.
            var mat = World.Only<Slipways.Main.Things.Rips.N.RipManager>().IsClosed(Target.Rip) ? closedMaterial : normalMaterial;

            var eclr1 = Target.ShowsUpAsObstructing ? (Vector4) obstructedColor : mat.GetVector(EdgeColorP);
            var eclr2 = Target.ShowsUpAsObstructing ? (Vector4) obstructedColor : mat.GetVector(EdgeColor2P);
            var gclr  = Target.ShowsUpAsObstructing ? (Vector4) obstructedGlow  : mat.GetVector(GlowColorP);
            var wmul  = mat.GetFloat(WidthMultiplierP);

            // Both tweens share the id this, so the Kill in UpdateMaterialImmediate stops the
            // color tween and the width tween together.
            Tweening.DoPropertyBlock(targetRenderer, _props, new Dictionary<int, Vector4> {[EdgeColorP] = eclr1, [EdgeColor2P] = eclr2, [GlowColorP] = gclr }, 0.3f)
                .SetEase(Ease.InOutSine).SetId(this);
            Tweening.DoPropertyBlock(targetRenderer, _props, new Dictionary<int, float> {[WidthMultiplierP] = wmul}, 0.3f)
                .SetEase(Ease.InOutSine).SetId(this);
        }

        private void RegenerateUnityColliders()
        {
           // Old boxes are removed first so that each rebuild leaves exactly one set of colliders.
           colliderHost.DestroyAllChildrenSafely();
           Target.SegmentKind.CreateUnityColliders(colliderHost, Target.Points, new ());
        }


        public UIResult Handle(UIEvent evt)
        {
            // Every UI event is reported as ignored.
            return UIResult.Ignored;
        }

        public Tooltip GenerateTooltip()
        {
            // While any planned operation exists in the world, the tooltip is empty.
            if (World.Any<IPlannedOperation>() != null)
                return Tooltip.Empty;
            
            return NodeViews.NodeTooltip(this,
                LS("structure.space_rip"),
                LS("structure.space_rip.desc")
            );
        }
    }
}
