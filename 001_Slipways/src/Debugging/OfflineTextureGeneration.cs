/*
 * Samples the unit-circle arc from 90° to 120° and normalizes the points to 0..1 on both axes. It
 * stores each point's height at the pixel given by its x and saves the result as a 256×1 grayscale
 * ramp PNG under Assets.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Slipways.Debugging
{
    /**
     *  Separated from DebugPlanet to avoid heaving reference to 
     *  whole planet generation.
     *
     * Add as component and call with NaughtyAttributes Button.
     */
    public class OfflineTextureGeneration : MonoBehaviour
    {
        [NaughtyAttributes.Button]
        private void GenerateCircularRamp()
        {

            int size = 256;
            float start = Mathf.PI*0.5f;
            float end = Mathf.PI*2f/3f;

            // The step is (2π/3 − π/2)/1024 = (π/6)/1024, giving about four samples per output
            // pixel.
            float step = (end - start) / (size*4);

            List<Vector2> values = new List<Vector2>();

            for (float alpha = start; alpha < end; alpha += step)
            {
                values.Add(new Vector2(Mathf.Cos(alpha), Mathf.Sin(alpha)));
            }

            // Over this arc x runs from 0 down to -0.5 and y from 1 down to about 0.866. After
            // normalizing, 120° maps to pixel 0 with value 0 and 90° maps to pixel 255 with value
            // 1.
            float minX = values.Select(s => s.x).Min();
            float minY = values.Select(s => s.y).Min();

            float maxX = values.Select(s => s.x).Max();
            float maxY = values.Select(s => s.y).Max();

            float[] fullValues = new float[size];

            foreach (var val in values)
            {
                float x = Mathf.InverseLerp(minX, maxX, val.x);
                float y = Mathf.InverseLerp(minY, maxY, val.y);

                Debug.Log(x);

                // Adding 0.49 before rounding gives x=1 → 255.49 → 255 and x=0 → 0, so the index
                // stays within 0..255. When several samples share an index, the last one wins.
                int index = Mathf.RoundToInt(x * (size-1) + .49f);
                fullValues[index] = y;
            }

            // A linear-space texture with no mipmaps, so the stored values are written without
            // sRGB conversion.
            var tex = new Texture2D(size, 1, TextureFormat.RGBA32, false, true);
            for (int i = 0; i < size; i++)
            {
                float val = fullValues[i];
                tex.SetPixel(i, 0, new Color(val, val, val, 1));
            }
            tex.Apply();
            System.IO.File.WriteAllBytes("Assets/Tex_CircleRamp.png", tex.EncodeToPNG());
        }
    }
}
