/*
 * Keeps a square grid of noise values sampled from a texture and returns tiling, bilinearly
 * smoothed noise for any coordinates. OnInitialize must run before GetNoise, because it fills the
 * grid that every lookup reads.
 */
using Meve.Worlds.Services;
using UnityEngine;

namespace Slipways.General.Noises
{
    public class NoiseService : MonoBehaviourService
    {
        public int noiseResolution = 256;
        public int noiseCoordMask = 255;
        
        public Texture2D noiseTexture;
        private float[,] _noise;

        public override void OnInitialize()
        {
            _noise = GrabNoise();
        }

        private float[,] GrabNoise()
        {
            var noise = new float[noiseResolution, noiseResolution];
            // Samples are spread evenly: a 1024 by 1024 texture at resolution 256 gives span 4 and
            // jump 3 × 1024 = 3072, so one grid row steps 256 × 4 = 1024 pixels (one texture row)
            // and the jump then skips three more rows.
            var span = noiseTexture.width / noiseResolution;
            var jump = ((noiseTexture.height / noiseResolution) - 1) * noiseTexture.width;

            var pixels = noiseTexture.GetPixels();

            var jumpCounter = 0;
            for (var row = 0; row < noiseResolution; row++)
            {
                for (var column = 0; column < noiseResolution; column ++)
                {
                    // The green channel, 0 to 1, is shifted to -0.5 to 0.5; the grid is indexed
                    // column first.
                    noise[column,row] = pixels[jumpCounter].g - 0.5f;
                    jumpCounter += span;
                }

                jumpCounter += jump;
            }
            
            return noise;
        }

        public float GetNoise(Vector2 uv) => GetNoise(uv.x, uv.y);
        public float GetNoise(float u, float v)
        {
            // Only the fractional part is kept, so the noise repeats every whole unit: u = 1.3
            // becomes 0.3, giving x = 76.8, ix = 76 and tx = 0.8 at resolution 256.
            u -= Mathf.Floor(u);
            v -= Mathf.Floor(v);
            
            var x = noiseResolution * u;
            var y = noiseResolution * v;

            var ix = Mathf.FloorToInt(x);
            var iy = Mathf.FloorToInt(y);

            var tx = x - ix;
            var ty = y - iy;
            
            // Masking wraps correctly when the mask is resolution minus one and resolution is a
            // power of two, as with 256 and 255.
            ix &= noiseCoordMask;
            iy &= noiseCoordMask;
            
            var c00 = _noise[ix,iy];
            // Addition binds before &, so ix+1 & mask is (ix+1) & mask, turning 256 back into 0 at
            // the grid edge.
            var c10 = _noise[ix+1 & noiseCoordMask,iy];
            var c01 = _noise[ix,iy+1 & noiseCoordMask];
            var c11 = _noise[ix+1 & noiseCoordMask,iy+1 & noiseCoordMask];

            var c0 = Mathf.Lerp(c00, c01, ty);
            var c1 = Mathf.Lerp(c10, c11, ty);
            
            return Mathf.Lerp(c0, c1, tx);
        }
    }
}
