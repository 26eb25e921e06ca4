/*
 * Draws meshes straight into a `RenderTexture` with immediate-mode GL. `PrepareRender` makes the
 * target active, saves the matrix and loads an orthographic 0–1 projection, then binds pass 0 of
 * the material. Each sprite is drawn with `DrawMeshNow`, and `CleanupRender` restores the matrix
 * and clears the active target. Prepare must come before the draws and cleanup after them, or the
 * matrix stack and active texture stay changed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Slipways.Rendering.Meshes;

public class TextureDrawing
{
    public static void ClearToColor (RenderTexture target, Color color)
    {
        RenderTexture.active = target;
        GL.Clear(true, true, color);
        RenderTexture.active = null;
    }

    public static void RenderSpriteToTexture(RenderTexture target, Mesh mesh, Material spriteMaterial, TextureSprite sprite)
    {
        PrepareRender(target, spriteMaterial);
        RenderSingleSprite(mesh, sprite);
        CleanupRender();
    }

    public static void RenderSpritesToTexture (RenderTexture target, Mesh mesh, Material spriteMaterial, IEnumerable<TextureSprite> sprites)
    {
        PrepareRender(target, spriteMaterial);
        foreach (var sprite in sprites)
            RenderSingleSprite(mesh, sprite);
        CleanupRender();
    }

    static void PrepareRender (RenderTexture target, Material spriteMaterial)
    {
        RenderTexture.active = target;
        GL.PushMatrix();
        GL.LoadOrtho();
        spriteMaterial.SetPass(0);
    }

    static void CleanupRender ()
    {
        GL.PopMatrix();
        RenderTexture.active = null;
    }

    static void RenderSingleSprite (Mesh mesh, TextureSprite s)
    {
        // The mesh is scaled first and then translated. With center (0.5,0.5) and size (0.2,0.1),
        // the mesh point (1,1) lands at (0.7,0.6) in the 0–1 ortho space.
        var m = Matrix4x4.Translate(new Vector3(s.center.x, s.center.y, 0f)) *
                Matrix4x4.Scale(     new Vector3(s.size  .x, s.size  .y, 1f));
        Graphics.DrawMeshNow(mesh, m);
    }
}
