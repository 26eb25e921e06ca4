/*
 * Renders materials or meshes into RenderTextures with immediate-mode GL drawing. It then reads
 * the pixels back into Texture2Ds through AsyncGPUReadback and exposes each readback as a Task
 * completed inside the readback callback. Only three formats are mapped between TextureFormat and
 * RenderTextureFormat; any other throws ArgumentException. CopyToCPUTexture keeps a static map of
 * the copies in flight, keyed by destination texture, so repeated requests can share one readback.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Experimental.Rendering;
using UnityEngine.Rendering;
using Slipways.General;

namespace Slipways.Rendering.Generators {
    /// <summary>
    /// Provides functions to generate Texture2Ds.
    /// </summary>
    public static class TextureGeneration {
        private static readonly int PropColor = Shader.PropertyToID("_Color");

        public static RenderTexture TextureFromMaterial(int width, int height, TextureFormat format, Material material, bool mipmaps = false, bool linear = false) {
            // Depth 0 creates the render texture without a depth buffer.
            var rt = new RenderTexture(width, height, 0, MatchingRenderTextureFormat(format));
            rt.Create();
            DrawToRenderTexture(rt, material);
            return rt;
        }

        public static RenderTexture TextureFromMesh(int width, int height, TextureFormat format, Mesh mesh, Material material, Color? clearColor, Matrix4x4? meshTransform = null, bool mipmaps = false, bool linear = false) {
            var rt = new RenderTexture(width, height, 0, MatchingRenderTextureFormat(format));
            rt.Create();
            DrawMeshToRenderTexture(rt, material, mesh, clearColor, meshTransform);
            return rt;
        }

        public static RenderTexture SolidColor(int width, int height, TextureFormat format, Color color, bool mipmaps = false, bool linear = false) {
            var mat = new Material(Shader.Find("Simple/Solid"));
            mat.SetColor(PropColor, color);
            G.Collector.Collect(mat, 300);
            return TextureFromMaterial(width, height, format, mat, mipmaps, linear);
        }

        public static void ClearToColor(RenderTexture texture, Color color) {
            var mat = new Material(Shader.Find("Simple/Solid"));
            mat.SetColor(PropColor, color);
            G.Collector.Collect(mat, 300);
            DrawToRenderTexture(texture, mat);
        }

        /// <summary>
        /// Binds tex as the render target, clears color and depth to black and draws one quad over
        /// the 0..1 orthographic area with matching UVs. It then restores the matrices and unbinds
        /// the target.
        /// </summary>
        public static void DrawToRenderTexture(RenderTexture tex, Material material) {
            RenderTexture.active = tex;
            GL.Clear(true, true, Color.black);
            GL.PushMatrix();
            GL.LoadOrtho();
            // The material pass must be set before GL.Begin for the quad to be drawn with it.
            material.SetPass(0);
            GL.Begin(GL.QUADS);
            GL.TexCoord2(0f, 0f);
            GL.Vertex3(0f, 0f, 0f);
            GL.TexCoord2(0f, 1f);
            GL.Vertex3(0f, 1f, 0f);
            GL.TexCoord2(1f, 1f);
            GL.Vertex3(1f, 1f, 0f);
            GL.TexCoord2(1f, 0f);
            GL.Vertex3(1f, 0f, 0f);
            GL.End();
            GL.PopMatrix();
            RenderTexture.active = null;
        }

        public static void DrawMeshToRenderTexture(RenderTexture tex, Material material, Mesh mesh, Color? clearColor, Matrix4x4? meshTransform = null) {
            RenderTexture.active = tex;
            // With no clearColor the old contents stay and the mesh is drawn over them.
            if (clearColor is Color clr) GL.Clear(true, true, clr);
            GL.PushMatrix();
            GL.LoadOrtho();
            material.SetPass(0);
            // LoadOrtho maps 0..1 onto the texture, so shifting by 0.5 puts the mesh origin at the
            // center. E.g. a mesh spanning -0.5..0.5 covers the whole texture.
            var finalTransf = Matrix4x4.Translate(new Vector3(0.5f, 0.5f, 0f)) * (meshTransform ?? Matrix4x4.identity);
            Graphics.DrawMeshNow(mesh, finalTransf);
            GL.PopMatrix();
            RenderTexture.active = null;
        }

        public static Task<Texture2D> ReadToCPUTexture(RenderTexture renderTexture, bool generateMipmaps = false, bool linear = false) {
            // An ARGB32 render texture maps to an RGBA32 texture here.
            var format = MatchingTextureFormat(renderTexture.format);
            var tcs = new TaskCompletionSource<Texture2D>();
            AsyncGPUReadback.Request(renderTexture, 0, (req) => {
                // If the source was destroyed, only a warning is logged and the returned task is
                // left incomplete.
                if (renderTexture == null) {
                    Debug.LogWarning("The source RenderTexture was already destroyed, probably as a result of exiting play mode while generation is running.");
                    return;
                }
                var tex = new Texture2D(renderTexture.width, renderTexture.height, format, false, linear);
                if (req.hasError) {
                    tcs.SetException(new InvalidOperationException("Readback from generated texture failed."));
                    return;
                }
                // Loads the raw readback bytes as they are, so their layout must match the format
                // chosen above.
                tex.LoadRawTextureData(req.GetData<byte>());
                tex.Apply();
                // Copies the pixels into a texture with mipmaps, builds the chain with Apply(true)
                // and destroys the texture without them.
                if (generateMipmaps) {
                    var tmp = new Texture2D(renderTexture.width, renderTexture.height, format, true, linear);
                    tmp.SetPixels(tex.GetPixels());
                    tmp.Apply(true);
                    GameObject.Destroy(tex);
                    tex = tmp;
                }
                tcs.SetResult(tex);
            });
            return tcs.Task;
        }

        /// <summary>
        /// Maps each destination texture to the task of the latest copy registered for it.
        /// </summary>
        private static readonly Dictionary<Texture2D, Task> s_copiesUnderway = new();

        /// <summary>
        /// With dodgeIfCopyAlreadyThere, a copy into a texture that a copy is already underway for
        /// is not made again: the caller waits for that one.
        /// </summary>
        public static Task CopyToCPUTexture(RenderTexture renderTexture, Texture2D cpuTexture, bool applyWhenever = false, bool dodgeIfCopyAlreadyThere = false) {
            if (dodgeIfCopyAlreadyThere && s_copiesUnderway.TryGetValue(cpuTexture, out var underway)) return underway;
            var tcs = new TaskCompletionSource<object>();
            // Without dodgeIfCopyAlreadyThere, a new request replaces any entry already there for
            // this texture.
            s_copiesUnderway[cpuTexture] = tcs.Task;
            AsyncGPUReadback.Request(renderTexture, 0, (req) => {
                // The entry is removed only if it still holds this task, so a newer copy
                // registered for the same texture stays visible.
                if (s_copiesUnderway.GetValueOrDefault(cpuTexture) == tcs.Task) s_copiesUnderway.Remove(cpuTexture);
                if (renderTexture == null) {
                    Debug.LogWarning("The source RenderTexture was already destroyed, probably as a result of exiting play mode while generation is running.");
                    return;
                }
                if (req.hasError) {
                    tcs.SetException(new InvalidOperationException("Readback from generated texture failed."));
                    return;
                }
                cpuTexture.LoadRawTextureData(req.GetData<byte>());
                // applyWhenever skips the upload to the GPU, leaving Apply to the caller.
                if (!applyWhenever) cpuTexture.Apply();
                tcs.SetResult(null);
            });
            return tcs.Task;
        }

        public static RenderTextureFormat MatchingRenderTextureFormat(TextureFormat format) {
            switch (format) {
                case TextureFormat.ARGB32: return RenderTextureFormat.ARGB32;
                case TextureFormat.RHalf: return RenderTextureFormat.RHalf;
                case TextureFormat.R8: return RenderTextureFormat.R8;
            }
            throw new ArgumentException($"No matching RenderTextureFormat known for TextureFormat.{format}");
        }

        public static TextureFormat MatchingTextureFormat(RenderTextureFormat rtFormat) {
            switch (rtFormat) {
                case RenderTextureFormat.ARGB32: return TextureFormat.RGBA32;
                case RenderTextureFormat.RHalf: return TextureFormat.RHalf;
                case RenderTextureFormat.R8: return TextureFormat.R8;
            }
            throw new ArgumentException($"No matching TextureFormat known for RenderTextureFormat.{rtFormat}");
        }
    }
}
