/*
 * Animates a gate each frame. The mesh's Z angle is set to Time.time × rotationSpeed degrees, so
 * the angle is absolute and not accumulated. The nexus gets a random _SizeFactor in 1 ±
 * nexusJitter (0.85–1.15 by default), passed through a property block.
 */
using UnityEngine;
using static UnityEngine.Random;

namespace Slipways.Main.Things.Connections.Views
{
    public class DVSlipwayGate : MonoBehaviour
    {
        public Transform meshTransform;
        public MeshRenderer nexusRenderer;
        public float rotationSpeed = 10f;
        public float nexusJitter = 0.15f;
        
        public static readonly int SizeFactorP = Shader.PropertyToID("_SizeFactor");
        
        private MaterialPropertyBlock _props;
        
        private void Start()
        {
            // The block is created in Start, which Unity runs before the first Update that uses
            // it.
            _props = new MaterialPropertyBlock();
        }

        private void Update()
        {
            meshTransform.localRotation = Quaternion.Euler(
                0f,
                0f,
                Time.time * rotationSpeed
            );
            
            _props.SetFloat(SizeFactorP, Range(1f - nexusJitter, 1f + nexusJitter));
            nexusRenderer.SetPropertyBlock(_props);
        }
    }
}
