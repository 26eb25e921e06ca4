using System;
using System.Threading.Tasks;
using UnityEngine;

namespace Slipways.Rendering.PerlinNoises
{
    /// <summary>
    /// Fills textures with fractal Perlin noise. The texture wraps a sphere (longitude across, latitude
    /// up), and each pixel samples 3D noise at seed + direction * radius, so the noise is seamless around
    /// the sphere, the same seed and radius always give the same texture, and nearby radii give related
    /// fields. Values lie in 0..1; single-channel formats hold them in red, others in every colour channel.
    /// </summary>
    public class PerlinGenerator
    {
        private const int Octaves = 6;
        private const double BaseFrequency = 2.0;
        private const double Lacunarity = 2.0;
        private const double Persistence = 0.5;

        private static readonly int[] s_perm = BuildPermutation();

        private readonly int _width;
        private readonly int _height;
        private readonly TextureFormat _format;

        /// <summary>
        /// The material is the engine's noise shader. The noise is computed here on the CPU from the same
        /// inputs (seed and radius), so the material is not drawn.
        /// </summary>
        public PerlinGenerator(Material material, int width, int height, TextureFormat format)
        {
            _width = Math.Max(1, width);
            _height = Math.Max(1, height);
            _format = format;
        }

        public Texture GenerateNoise(Vector3 seed, float radius, bool mipmaps = false)
        {
            var values = new float[_width * _height];
            Fill(values, seed, radius);

            bool singleChannel = _format == TextureFormat.R8 || _format == TextureFormat.RHalf
                || _format == TextureFormat.RFloat || _format == TextureFormat.R16;
            var pixels = new Color[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                float v = values[i];
                pixels[i] = singleChannel ? new Color(v, 0f, 0f, 1f) : new Color(v, v, v, 1f);
            }

            var texture = new Texture2D(_width, _height, _format, mipmaps) { name = "PerlinNoise" };
            texture.SetPixels(pixels);
            texture.Apply(mipmaps);
            return texture;
        }

        /// <summary>
        /// Writes the noise of every pixel, row by row from the bottom (the south pole), into values.
        /// </summary>
        internal void Fill(float[] values, Vector3 seed, float radius)
        {
            double sx = seed.x, sy = seed.y, sz = seed.z;
            Parallel.For(0, _height, y =>
            {
                double latitude = ((y + 0.5) / _height - 0.5) * Math.PI;
                double cosLat = Math.Cos(latitude), sinLat = Math.Sin(latitude);
                for (int x = 0; x < _width; x++)
                {
                    double longitude = (x + 0.5) / _width * 2.0 * Math.PI;
                    double px = sx + cosLat * Math.Cos(longitude) * radius;
                    double py = sy + sinLat * radius;
                    double pz = sz + cosLat * Math.Sin(longitude) * radius;
                    values[y * _width + x] = Fractal(px, py, pz);
                }
            });
        }

        /// <summary>Octaves of noise summed and mapped from -1..1 to 0..1.</summary>
        private static float Fractal(double x, double y, double z)
        {
            double sum = 0, amplitude = 1, frequency = BaseFrequency, total = 0;
            for (int o = 0; o < Octaves; o++)
            {
                sum += amplitude * Noise(x * frequency, y * frequency, z * frequency);
                total += amplitude;
                amplitude *= Persistence;
                frequency *= Lacunarity;
            }

            double v = sum / total * 0.5 + 0.5;
            return (float)Math.Clamp(v, 0.0, 1.0);
        }

        /// <summary>Gradient noise on the integer lattice (Perlin's improved noise), in -1..1.</summary>
        internal static double Noise(double x, double y, double z)
        {
            double fx = Math.Floor(x), fy = Math.Floor(y), fz = Math.Floor(z);
            int xi = (int)((long)fx & 255), yi = (int)((long)fy & 255), zi = (int)((long)fz & 255);
            x -= fx;
            y -= fy;
            z -= fz;
            double u = Fade(x), v = Fade(y), w = Fade(z);

            var p = s_perm;
            int a = p[xi] + yi, aa = p[a] + zi, ab = p[a + 1] + zi;
            int b = p[xi + 1] + yi, ba = p[b] + zi, bb = p[b + 1] + zi;

            return Lerp(w,
                Lerp(v,
                    Lerp(u, Grad(p[aa], x, y, z), Grad(p[ba], x - 1, y, z)),
                    Lerp(u, Grad(p[ab], x, y - 1, z), Grad(p[bb], x - 1, y - 1, z))),
                Lerp(v,
                    Lerp(u, Grad(p[aa + 1], x, y, z - 1), Grad(p[ba + 1], x - 1, y, z - 1)),
                    Lerp(u, Grad(p[ab + 1], x, y - 1, z - 1), Grad(p[bb + 1], x - 1, y - 1, z - 1))));
        }

        private static double Fade(double t) => t * t * t * (t * (t * 6 - 15) + 10);

        private static double Lerp(double t, double a, double b) => a + t * (b - a);

        private static double Grad(int hash, double x, double y, double z)
        {
            int h = hash & 15;
            double u = h < 8 ? x : y;
            double v = h < 4 ? y : (h == 12 || h == 14 ? x : z);
            return ((h & 1) == 0 ? u : -u) + ((h & 2) == 0 ? v : -v);
        }

        /// <summary>
        /// A fixed shuffle of 0..255, repeated once so lookups of index + 1 need no wrapping. Fixed, so
        /// the seed alone decides the noise.
        /// </summary>
        private static int[] BuildPermutation()
        {
            var table = new int[256];
            for (int i = 0; i < 256; i++)
            {
                table[i] = i;
            }

            uint state = 0x2545F491u;
            for (int i = 255; i > 0; i--)
            {
                state = state * 1664525u + 1013904223u;
                int j = (int)((state >> 8) % (uint)(i + 1));
                (table[i], table[j]) = (table[j], table[i]);
            }

            var perm = new int[512];
            for (int i = 0; i < 512; i++)
            {
                perm[i] = table[i & 255];
            }
            return perm;
        }
    }
}
