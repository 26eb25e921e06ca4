/*
 * Draws a dashed line as a unit-length quad stretched between two points, feeding dash spacing and
 * scroll speed to its material through a property block. Spawn must be used so that Setup creates
 * the renderer and property block before Move, SetFlow or SetVisible run; the line discards itself
 * when its owner view is discarded.
 */
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using Slipways.Main.Things.Connections.Views;
using Slipways.Rendering.Meshes;
using UnityEngine;

namespace Slipways.General.UI.Views
{
    [NoPrefab]
    public class HVDashedLine : HeadlessView
    {
        /// <summary>
        /// Starts just above zero, and Move adds 0.001 to every measured length, so the divisions
        /// by it never hit zero, even for coincident endpoints.
        /// </summary>
        float _length = 0.001f;

        Settings _settings;
        MaterialPropertyBlock _props;
        MeshRenderer _line;
        float _flow;
        
        public class Settings
        {
            public Material material;
            public View owner;
            public float flow;
            public float dashLength = 0.3f;
            public float width = 0.1f;
        }
        
        public static HVDashedLine Spawn(ViewSystem viewSystem, Settings settings)
        {
            var view = viewSystem.SpawnHeadless<HVDashedLine>();
            view.Setup(settings);
            return view;
        }

        void Setup(Settings settings)
        {
            _settings = settings;

            var mesh = MeshGeneration.GenerateLineQuad(MeshGeneration.BorrowMesh("Line", this),
                width: _settings.width, length: 1f);
            var gob = MeshGeneration.CreateGameObjectForRendering(mesh, _settings.material, layer: 0, 
                parent: transform);
            _line = gob.GetComponent<MeshRenderer>();
            _props = new MaterialPropertyBlock();

            _settings.owner?.ListenTo(View.Events.AfterViewDiscarded, () => Discard(), owner: this);
            SetFlow(_settings.flow);
        }

        public HVDashedLine SetVisible(bool visible)
        {
            _line.enabled = visible;
            return this;
        }

        public HVDashedLine Move(Vector3 start, Vector3 end)
        {
            LineViews.TransformLineFromEndpoints(transform, start, end);
            _length = (end - start).magnitude + 0.001f;
            _props.SetFloat(Shader.PropertyToID("_DashLength"), _settings.dashLength / _length);
            _props.SetFloat(Shader.PropertyToID("_MovementSpeed"), -_flow / _length);
            _line.SetPropertyBlock(_props);
            return this;
        }

        public HVDashedLine SetFlow(float flow)
        {
            _flow = flow;
            // Flow is scaled by the current length in the same way as the dash length, and Move
            // recomputes it once the length changes.
            _props.SetFloat(Shader.PropertyToID("_MovementSpeed"), -_flow / _length);
            _line.SetPropertyBlock(_props);
            return this;
        }
    }
}
