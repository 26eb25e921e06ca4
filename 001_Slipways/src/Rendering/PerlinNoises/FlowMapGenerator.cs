using System;
using UnityEngine;

namespace Slipways.Rendering.PerlinNoises
{
    /// <summary>
    /// Makes flow maps: square textures whose red and green channels hold a 2D flow vector around
    /// (0.5, 0.5). The direction comes from one noise field and the length from another, both sampled
    /// like PerlinGenerator's, so a seed and radius always give the same map. The two noise fields are
    /// scratch buffers reused from map to map until the generator is disposed.
    /// </summary>
    public sealed class FlowMapGenerator : IDisposable
    {
        /// <summary>Moves the strength field away from the direction field, so the two are unrelated.</summary>
        private static readonly Vector3 s_strengthOffset = new Vector3(71.3f, -23.9f, 45.1f);

        /// <summary>Noise values sit mostly around 0.5, so they are spread over two turns.</summary>
        private const float DirectionTurns = 2f;

        private readonly int _size;
        private readonly PerlinGenerator _direction;
        private readonly PerlinGenerator _strength;
        private float[] _directionValues;
        private float[] _strengthValues;

        /// <summary>
        /// The shader and materials are the engine's assembly and noise passes; the same work is done
        /// here on the CPU, so they are not drawn.
        /// </summary>
        public FlowMapGenerator(Shader flowAssemblerShader, Material flowMapDirection, Material flowMapStrength, int size)
        {
            _size = Math.Max(1, size);
            _direction = new PerlinGenerator(flowMapDirection, _size, _size, TextureFormat.R8);
            _strength = new PerlinGenerator(flowMapStrength, _size, _size, TextureFormat.R8);
        }

        public Texture Generate(Vector3 seed, float radius)
        {
            int count = _size * _size;
            _directionValues ??= new float[count];
            _strengthValues ??= new float[count];
            _direction.Fill(_directionValues, seed, radius);
            _strength.Fill(_strengthValues, seed + s_strengthOffset, radius);

            var pixels = new Color[count];
            for (int i = 0; i < count; i++)
            {
                float angle = _directionValues[i] * DirectionTurns * 2f * Mathf.PI;
                float length = _strengthValues[i];
                pixels[i] = new Color(
                    0.5f + 0.5f * length * Mathf.Cos(angle),
                    0.5f + 0.5f * length * Mathf.Sin(angle),
                    0f,
                    1f);
            }

            var texture = new Texture2D(_size, _size, TextureFormat.RG16, false) { name = "FlowMap" };
            texture.SetPixels(pixels);
            texture.Apply();
            return texture;
        }

        public void Dispose()
        {
            _directionValues = null;
            _strengthValues = null;
        }
    }
}
