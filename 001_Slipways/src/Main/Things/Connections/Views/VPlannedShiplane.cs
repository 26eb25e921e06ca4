/*
 * Previews a planned shiplane as a dashed bent line from start to end, with a hologram ship over
 * the arc's midpoint. The preview redraws whenever the plan changes, and swaps to invalid visuals
 * while the operation is invalid. The ShiplaneBuilt sound plays when the operation executes.
 */
using DG.Tweening;
using Meve.Utilities;
using Meve.Worlds.Views;
using Slipways.General;
using Slipways.General.Audio;
using Slipways.Main.Commands;
using Slipways.Rendering.Holograms;
using Slipways.Rendering.Meshes;
using UnityEngine;

namespace Slipways.Main.Things.Connections.Views
{
    public class VPlannedShiplane : View<PlannedConnection>
    {
        public Color invalidColor = Color.red;
        public Transform lineHost;
        public Material lineMaterial;
        public Material invalidMaterial;
        public Material hologramMaterial;
        public Transform ship;
        
        private static readonly int PropBend = Shader.PropertyToID("_Bend");
        private static readonly int PropDashLength = Shader.PropertyToID("_DashLength");
        
        private MeshRenderer _lineRenderer;
        private MaterialPropertyBlock _lineProps;
        private Vector3 _start;
        private Vector3 _end;
        private Hologramizer _hologram;

        protected override void OnInitialize()
        {
            _lineRenderer = MakeLine().GetComponent<MeshRenderer>();
            _lineProps = new MaterialPropertyBlock();
            _hologram = SetupHologram();

            UpdateView();
            
            Target.ListenTo(Meve.Worlds.Models.Model.Events.AfterChanged, UpdateView, this);
            
            this.WireSound<ICommand>(PlannedOperation.Events.OperationExecuted, SoundCue.ShiplaneBuilt);
        }

        private Transform MakeLine()
        {
            // A 0.03-wide unit-length quad with 40 segments. Its UVs are remapped from 0..1 to
            // -1..1.
            return MeshGeneration.CreateGameObjectForRendering(MeshGeneration
                    .TransformUV(MeshGeneration
                            .GenerateSegmentedLineQuad(MeshGeneration
                                .BorrowMesh("Line", this), 0.03f, 1f, steps: 40), 
                        uv => new Vector2(uv.x * 2 - 1, uv.y * 2 - 1)), 
                    lineMaterial, lineHost)
                .transform;
        }

        private Hologramizer SetupHologram()
        {
            var hologram = new Hologramizer(hologramMaterial);
            hologram.Apply(ship);
            return hologram;
        }

        private void UpdateView()
        {
            RecalculatePositions();
            // The unit-length line is stretched to the start–end distance.
            LineViews.TransformLineFromEndpoints(lineHost, _start, _end);
            UpdateLineAndShip();
            UpdateValidity();
        }

        private void UpdateValidity()
        {
            // Invalid plans get invalidMaterial on the line and invalidColor on the hologram;
            // valid plans restore both.
            var material = Target.OperationValid() ? lineMaterial : invalidMaterial;
            _lineRenderer.sharedMaterial = material;
            if (Target.OperationValid())
            {
                _hologram.RestoreColor();
            }
            else
            {
                _hologram.SetColor(invalidColor);
            }
        }
        
        private void RecalculatePositions()
        {
            _start = Target.StartPoint;
            _end = Target.EndPoint;
        }

        private void UpdateLineAndShip()
        {
            var distance = Vector3.Distance(_start, _end);
            // The bend is sin(π/13) × half the distance. For example, a distance of 4 gives 0.2393
            // × 2 ≈ 0.479.
            var bendHeight = Mathf.Sin(Mathf.PI / 13f) * distance * 0.5f;
            // Dash length is expressed relative to the line's length, e.g. 0.15 / 4 = 0.0375 for a
            // distance of 4.
            var dashLen = 0.15f / distance;

            _lineProps.SetVector(PropBend, Vector3.up * bendHeight);
            _lineProps.SetFloat(PropDashLength, dashLen);
            _lineRenderer.SetPropertyBlock(_lineProps);

            // The ship sits at the midpoint, moved by bendHeight along Vector3.back.
            ship.position = (_start + _end) * 0.5f + bendHeight * Vector3.back;
            // The ship faces along the segment, then is turned 180° about Y.
            ship.rotation = Quaternions.SafeLook(_end - _start, Vector3.back)
                            * Quaternion.Euler(0f, 180f, 0f);

            // On lines of 1.5 units or shorter the ship is hidden.
            ship.gameObject.SetActive(distance > 1.5f);
        }
    }
}
