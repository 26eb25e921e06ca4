// Stand-in for the game engine's rendering types (UnityEngine, UnityEngine.Rendering(.Universal),
// UnityEngine.U2D, UnityEngine.TextCore): plain holders of what is set on them; nothing is drawn.
// Textures keep their pixels on the CPU so reads, captures and image encoding work.
using System;
using System.Collections.Generic;
using Unity.Collections;
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>The named values a material or property block holds, keyed by property id.</summary>
    internal sealed class ShaderProperties
    {
        internal readonly Dictionary<int, object> Values = new Dictionary<int, object>();

        internal T Get<T>(int id, T fallback) => Values.TryGetValue(id, out var v) && v is T t ? t : fallback;
        internal void Set(int id, object value) => Values[id] = value;
        internal void CopyFrom(ShaderProperties other)
        {
            Values.Clear();
            foreach (var kv in other.Values) Values[kv.Key] = kv.Value;
        }
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();
        private static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();

        /// <summary>A stable id per name: FNV-1a of the name, so it is the same in every run.</summary>
        public static int PropertyToID(string name)
        {
            lock (s_ids)
            {
                // Unity hands out ids that hold only within one run. Here the same name gives the
                // same id in every run and in every process.
                if (s_ids.TryGetValue(name, out int id)) return id;
                uint h = 2166136261;
                foreach (char c in name) { h ^= c; h *= 16777619; }
                id = (int)h;
                s_ids[name] = id;
                return id;
            }
        }

        /// <summary>Every shader name exists: a placeholder shader of that name.</summary>
        public static Shader Find(string name)
        {
            lock (s_shaders)
            {
                // Unity returns null for a shader it does not have. Here any name, a misspelled
                // one included, yields a shader, so a null check after Find never fires.
                if (!s_shaders.TryGetValue(name, out var shader))
                    s_shaders[name] = shader = new Shader { name = name };
                return shader;
            }
        }
    }

    public class Material : Object
    {
        private readonly ShaderProperties _props = new ShaderProperties();
        private readonly HashSet<string> _keywords = new HashSet<string>();
        private readonly Dictionary<string, string> _tags = new Dictionary<string, string>();
        private readonly Dictionary<string, bool> _passes = new Dictionary<string, bool>();
        private int _renderQueue = -1;

        /// <summary>A blank placeholder material.</summary>
        private Material() : this((Shader)null) { }

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader?.name ?? "Material";
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            _props.CopyFrom(source._props);
            _keywords.UnionWith(source._keywords);
            foreach (var kv in source._tags) _tags[kv.Key] = kv.Value;
            foreach (var kv in source._passes) _passes[kv.Key] = kv.Value;
            _renderQueue = source._renderQueue;
        }

        public Shader shader { get; set; }
        public int renderQueue { get => _renderQueue < 0 ? (int)RenderQueue.Geometry : _renderQueue; set => _renderQueue = value; }

        public void SetFloat(string name, float value) => _props.Set(Shader.PropertyToID(name), value);
        public void SetFloat(int id, float value) => _props.Set(id, value);
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int id) => _props.Values.TryGetValue(id, out var v) ? v switch { float f => f, int i => i, _ => 0f } : 0f;
        public void SetInt(string name, int value) => _props.Set(Shader.PropertyToID(name), value);
        public void SetInt(int id, int value) => _props.Set(id, value);
        public void SetColor(string name, Color value) => _props.Set(Shader.PropertyToID(name), value);
        public void SetColor(int id, Color value) => _props.Set(id, value);
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Color GetColor(int id) => _props.Values.TryGetValue(id, out var v) ? v switch { Color c => c, Vector4 q => new Color(q.x, q.y, q.z, q.w), _ => default } : default;
        public void SetVector(string name, Vector4 value) => _props.Set(Shader.PropertyToID(name), value);
        public void SetVector(int id, Vector4 value) => _props.Set(id, value);
        public Vector4 GetVector(string name) => GetVector(Shader.PropertyToID(name));
        public Vector4 GetVector(int id) => _props.Values.TryGetValue(id, out var v) ? v switch { Vector4 q => q, Color c => new Vector4(c.r, c.g, c.b, c.a), _ => default } : default;
        public void SetTexture(string name, Texture value) => _props.Set(Shader.PropertyToID(name), value);
        public void SetTexture(int id, Texture value) => _props.Set(id, value);
        public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));
        public Texture GetTexture(int id) => _props.Get<Texture>(id, null);

        public void EnableKeyword(string keyword) => _keywords.Add(keyword);
        public void DisableKeyword(string keyword) => _keywords.Remove(keyword);
        public void SetOverrideTag(string tag, string value) => _tags[tag] = value;
        public void SetShaderPassEnabled(string passName, bool enabled) => _passes[passName] = enabled;
        /// <summary>Nothing is drawn; the pass is always ready.</summary>
        public bool SetPass(int pass) => true;
    }

    public sealed class MaterialPropertyBlock
    {
        private readonly ShaderProperties _props = new ShaderProperties();

        internal void Clear() => _props.Values.Clear();
        internal void CopyFrom(MaterialPropertyBlock other) => _props.CopyFrom(other._props);

        public void SetFloat(string name, float value) => _props.Set(Shader.PropertyToID(name), value);
        public void SetFloat(int id, float value) => _props.Set(id, value);
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int id) => _props.Get(id, 0f);
        public void SetColor(string name, Color value) => _props.Set(Shader.PropertyToID(name), value);
        public void SetColor(int id, Color value) => _props.Set(id, value);
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Color GetColor(int id) => _props.Values.TryGetValue(id, out var v) ? v switch { Color c => c, Vector4 q => new Color(q.x, q.y, q.z, q.w), _ => default } : default;
        public void SetVector(string name, Vector4 value) => _props.Set(Shader.PropertyToID(name), value);
        public void SetVector(int id, Vector4 value) => _props.Set(id, value);
        public Vector4 GetVector(string name) => GetVector(Shader.PropertyToID(name));
        public Vector4 GetVector(int id) => _props.Values.TryGetValue(id, out var v) ? v switch { Vector4 q => q, Color c => new Vector4(c.r, c.g, c.b, c.a), _ => default } : default;
        public void SetMatrix(string name, Matrix4x4 value) => _props.Set(Shader.PropertyToID(name), value);
        public void SetMatrix(int id, Matrix4x4 value) => _props.Set(id, value);
    }

    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

    public sealed class Mesh : Object
    {
        private Vector3[] _vertices = Array.Empty<Vector3>();
        private readonly List<int[]> _indices = new List<int[]> { Array.Empty<int>() };
        private readonly List<MeshTopology> _topologies = new List<MeshTopology> { MeshTopology.Triangles };
        private readonly Vector4[][] _uvs = new Vector4[8][];

        public IndexFormat indexFormat { get; set; } = IndexFormat.UInt16;
        public Vector3[] vertices { get => (Vector3[])_vertices.Clone(); set => _vertices = value == null ? Array.Empty<Vector3>() : (Vector3[])value.Clone(); }
        /// <summary>
        /// Unity returns a fresh copy of the normals on every read. Here this property, and
        /// tangents and colors below, hand out and keep the very array they hold, so editing the
        /// result edits the mesh.
        /// </summary>
        public Vector3[] normals { get; set; } = Array.Empty<Vector3>();
        public Vector4[] tangents { get; set; } = Array.Empty<Vector4>();
        public Color[] colors { get; set; } = Array.Empty<Color>();
        public Bounds bounds { get; set; }

        public Vector2[] uv { get => UVsAsVector2(0); set => SetUVs(0, value); }
        public Vector2[] uv2 { get => UVsAsVector2(1); set => SetUVs(1, value); }

        private Vector2[] UVsAsVector2(int channel)
        {
            var src = _uvs[channel];
            if (src == null) return Array.Empty<Vector2>();
            var r = new Vector2[src.Length];
            for (int i = 0; i < src.Length; i++) r[i] = new Vector2(src[i].x, src[i].y);
            return r;
        }

        public void SetVertices(List<Vector3> inVertices) => _vertices = inVertices.ToArray();
        public void SetVertices(Vector3[] inVertices) => vertices = inVertices;
        public void SetNormals(List<Vector3> inNormals) => normals = inNormals.ToArray();
        public void SetNormals(Vector3[] inNormals) => normals = (Vector3[])inNormals.Clone();
        public void SetTangents(List<Vector4> inTangents) => tangents = inTangents.ToArray();
        public void SetTangents(Vector4[] inTangents) => tangents = (Vector4[])inTangents.Clone();
        public void SetColors(List<Color> inColors) => colors = inColors.ToArray();
        public void SetColors(Color[] inColors) => colors = (Color[])inColors.Clone();

        public void SetUVs(int channel, List<Vector2> uvs) => SetUVs(channel, uvs.ToArray());
        public void SetUVs(int channel, Vector2[] uvs)
        {
            var r = new Vector4[uvs?.Length ?? 0];
            for (int i = 0; i < r.Length; i++) r[i] = new Vector4(uvs[i].x, uvs[i].y, 0, 0);
            _uvs[channel] = r;
        }
        public void SetUVs(int channel, List<Vector3> uvs) => SetUVs(channel, uvs.ToArray());
        public void SetUVs(int channel, Vector3[] uvs)
        {
            var r = new Vector4[uvs?.Length ?? 0];
            for (int i = 0; i < r.Length; i++) r[i] = new Vector4(uvs[i].x, uvs[i].y, uvs[i].z, 0);
            _uvs[channel] = r;
        }
        public void SetUVs(int channel, List<Vector4> uvs) => _uvs[channel] = uvs.ToArray();
        public void SetUVs(int channel, Vector4[] uvs) => _uvs[channel] = (Vector4[])uvs.Clone();

        public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds = true, int baseVertex = 0)
        {
            // Unity needs subMeshCount raised first and reports an error for a submesh index past
            // it. Here the lists grow to fit, and each new slot is an empty triangle list.
            while (_indices.Count <= submesh) { _indices.Add(Array.Empty<int>()); _topologies.Add(MeshTopology.Triangles); }
            var copy = new int[indices.Length];
            for (int i = 0; i < copy.Length; i++) copy[i] = indices[i] + baseVertex;
            _indices[submesh] = copy;
            _topologies[submesh] = topology;
            if (calculateBounds) RecalculateBounds();
        }
        public void SetIndices(List<int> indices, MeshTopology topology, int submesh, bool calculateBounds = true, int baseVertex = 0) =>
            SetIndices(indices.ToArray(), topology, submesh, calculateBounds, baseVertex);
        public int[] GetIndices(int submesh) => (int[])_indices[submesh].Clone();
        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds = true, int baseVertex = 0) =>
            SetIndices(triangles, MeshTopology.Triangles, submesh, calculateBounds, baseVertex);
        public void SetTriangles(List<int> triangles, int submesh, bool calculateBounds = true, int baseVertex = 0) =>
            SetIndices(triangles.ToArray(), MeshTopology.Triangles, submesh, calculateBounds, baseVertex);

        /// <summary>The axis-aligned box around the vertices.</summary>
        public void RecalculateBounds()
        {
            if (_vertices.Length == 0) { bounds = default; return; }
            Vector3 min = _vertices[0], max = _vertices[0];
            foreach (var v in _vertices)
            {
                min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
                max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
            }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }
    }

    public class MeshFilter : Component
    {
        private Mesh _mesh;

        /// <summary>On a placeholder prefab the filter holds a blank mesh, as the prefab's would be set.</summary>
        public Mesh sharedMesh
        {
            get
            {
                if (_mesh == null && Placeholders.IsPlaceholder(gameObject)) _mesh = new Mesh { name = name };
                return _mesh;
            }
            set => _mesh = value;
        }
    }

    public class Renderer : Component
    {
        private Material[] _shared = new Material[1];
        private bool _instanced;
        private readonly MaterialPropertyBlock _block = new MaterialPropertyBlock();

        public bool enabled { get; set; } = true;
        public bool receiveShadows { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;

        /// <summary>On a placeholder prefab an empty slot holds a blank material, as the prefab's would be set.</summary>
        private Material[] Slots
        {
            get
            {
                if (Placeholders.IsPlaceholder(gameObject))
                    for (int i = 0; i < _shared.Length; i++)
                        if (_shared[i] == null) _shared[i] = new Material(Shader.Find("Placeholder")) { name = name };
                return _shared;
            }
        }

        public Material sharedMaterial
        {
            get => Slots.Length > 0 ? Slots[0] : null;
            set { if (_shared.Length == 0) _shared = new Material[1]; _shared[0] = value; _instanced = false; }
        }

        public Material[] sharedMaterials { get => (Material[])Slots.Clone(); set { _shared = (Material[])value.Clone(); _instanced = false; } }

        /// <summary>As in the engine: the first read gives the renderer its own copies of its materials.</summary>
        public Material material
        {
            get { Instance(); return sharedMaterial; }
            set => sharedMaterial = value;
        }

        public Material[] materials
        {
            get { Instance(); return sharedMaterials; }
            set => sharedMaterials = value;
        }

        private void Instance()
        {
            if (_instanced) return;
            var slots = Slots;
            for (int i = 0; i < slots.Length; i++)
                if (slots[i] is Material m) slots[i] = new Material(m) { name = m.name + " (Instance)" };
            _instanced = true;
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null) _block.Clear(); else _block.CopyFrom(properties);
        }
        /// <summary>
        /// The material index is ignored, so one block serves every material here; Unity keeps a
        /// separate block for each material slot.
        /// </summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties, int materialIndex) => SetPropertyBlock(properties);
        public void GetPropertyBlock(MaterialPropertyBlock dest) => dest.CopyFrom(_block);
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class ParticleSystemRenderer : Renderer { }

    public enum TextureFormat
    {
        Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12,
        RGBA4444 = 13, BGRA32 = 14, RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20,
        R8 = 63, RG16 = 62,
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7,
        ARGB2101010 = 8, DefaultHDR = 9, ARGB64 = 10, ARGBFloat = 11, RGFloat = 12, RGHalf = 13, RFloat = 14, RHalf = 15,
        R8 = 16, ARGBInt = 17, RGInt = 18, RInt = 19, BGRA32 = 20,
    }

    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }

    public class Texture : Object
    {
        protected int _width, _height;
        public virtual int width { get => _width; set => _width = value; }
        public virtual int height { get => _height; set => _height = value; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
    }

    public class Texture2D : Texture
    {
        private Color[] _pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            _width = Math.Max(1, width);
            _height = Math.Max(1, height);
            format = textureFormat;
            _pixels = new Color[_width * _height];
        }

        public TextureFormat format { get; private set; }

        private void Reinitialize(int width, int height)
        {
            _width = Math.Max(1, width);
            _height = Math.Max(1, height);
            _pixels = new Color[_width * _height];
        }

        private Color GetPixel(int x, int y) => _pixels[Wrap(y, _height) * _width + Wrap(x, _width)];
        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= _width || y >= _height) return;
            _pixels[y * _width + x] = color;
        }

        private int Wrap(int v, int size)
        {
            switch (wrapMode)
            {
                case TextureWrapMode.Clamp: return Math.Clamp(v, 0, size - 1);
                case TextureWrapMode.Mirror:
                    int p = ((v % (2 * size)) + 2 * size) % (2 * size);
                    return p < size ? p : 2 * size - 1 - p;
                default: return ((v % size) + size) % size;
            }
        }

        /// <summary>Bilinear sample at normalised coordinates, texel centres at (i + 0.5) / size.</summary>
        public Color GetPixelBilinear(float u, float v)
        {
            float fx = u * _width - 0.5f, fy = v * _height - 0.5f;
            int x0 = (int)Math.Floor(fx), y0 = (int)Math.Floor(fy);
            float tx = fx - x0, ty = fy - y0;
            Color a = GetPixel(x0, y0), b = GetPixel(x0 + 1, y0), c = GetPixel(x0, y0 + 1), d = GetPixel(x0 + 1, y0 + 1);
            return Lerp(Lerp(a, b, tx), Lerp(c, d, tx), ty);
        }

        private static Color Lerp(Color a, Color b, float t) =>
            new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);

        public Color[] GetPixels() => (Color[])_pixels.Clone();
        public void SetPixels(Color[] colors) => Array.Copy(colors, _pixels, Math.Min(colors.Length, _pixels.Length));

        internal static Color32 ToColor32(Color c) => new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));
        internal static byte ToByte(float f) => (byte)Math.Clamp((int)Math.Round(f * 255f), 0, 255);

        /// <summary>
        /// Unity uploads the pixels to the GPU here. This stub keeps them only on the CPU, where
        /// reads already see each SetPixel at once, so Apply changes nothing.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }

        /// <summary>
        /// Unity throws when the bytes are too few for the texture. Here as many whole pixels as
        /// the bytes hold are filled, and the rest keep their old colours.
        /// </summary>
        public void LoadRawTextureData(byte[] data) => SetPixelData(data, 0);
        public void LoadRawTextureData(NativeArray<byte> data) => SetPixelData(data.ToArray(), 0);
        public void SetPixelData(NativeArray<byte> data, int mipLevel, int sourceDataStartIndex = 0) => SetPixelData(data.ToArray(), mipLevel, sourceDataStartIndex);

        /// <summary>Reads raw pixel bytes in this texture's format (8-bit, 16-bit half and 32-bit float layouts).</summary>
        public void SetPixelData(byte[] data, int mipLevel, int sourceDataStartIndex = 0)
        {
            int bpp = BytesPerPixel(format);
            for (int i = 0; i < _pixels.Length && sourceDataStartIndex + (i + 1) * bpp <= data.Length; i++)
            {
                int o = sourceDataStartIndex + i * bpp;
                float B(int k) => data[o + k] / 255f;
                float H(int k) => (float)BitConverter.ToHalf(data, o + k * 2);
                float F(int k) => BitConverter.ToSingle(data, o + k * 4);
                _pixels[i] = format switch
                {
                    TextureFormat.Alpha8 => new Color(0, 0, 0, B(0)),
                    TextureFormat.R8 => new Color(B(0), 0, 0, 1),
                    TextureFormat.RG16 => new Color(B(0), B(1), 0, 1),
                    TextureFormat.RGB24 => new Color(B(0), B(1), B(2), 1),
                    TextureFormat.RGBA32 => new Color(B(0), B(1), B(2), B(3)),
                    TextureFormat.ARGB32 => new Color(B(1), B(2), B(3), B(0)),
                    TextureFormat.BGRA32 => new Color(B(2), B(1), B(0), B(3)),
                    TextureFormat.RHalf => new Color(H(0), 0, 0, 1),
                    TextureFormat.RGHalf => new Color(H(0), H(1), 0, 1),
                    TextureFormat.RGBAHalf => new Color(H(0), H(1), H(2), H(3)),
                    TextureFormat.RFloat => new Color(F(0), 0, 0, 1),
                    TextureFormat.RGFloat => new Color(F(0), F(1), 0, 1),
                    TextureFormat.RGBAFloat => new Color(F(0), F(1), F(2), F(3)),
                    _ => new Color(B(0), B(1), B(2), B(3)),
                };
            }
        }

        internal static int BytesPerPixel(TextureFormat f) => f switch
        {
            TextureFormat.Alpha8 or TextureFormat.R8 => 1,
            TextureFormat.RG16 or TextureFormat.RHalf or TextureFormat.R16 or TextureFormat.RGB565 or TextureFormat.ARGB4444 or TextureFormat.RGBA4444 => 2,
            TextureFormat.RGB24 => 3,
            TextureFormat.RGHalf or TextureFormat.RFloat => 4,
            TextureFormat.RGBAHalf or TextureFormat.RGFloat => 8,
            TextureFormat.RGBAFloat => 16,
            _ => 4,
        };

        /// <summary>The pixels as 8-bit RGBA rows, top row first (image files store rows top-down).</summary>
        internal byte[] ToRgbaTopDown(bool withAlpha)
        {
            int comp = withAlpha ? 4 : 3;
            var bytes = new byte[_width * _height * comp];
            for (int y = 0; y < _height; y++)
                for (int x = 0; x < _width; x++)
                {
                    var c = _pixels[y * _width + x];
                    int o = ((_height - 1 - y) * _width + x) * comp;
                    bytes[o] = ToByte(c.r); bytes[o + 1] = ToByte(c.g); bytes[o + 2] = ToByte(c.b);
                    if (withAlpha) bytes[o + 3] = ToByte(c.a);
                }
            return bytes;
        }

        /// <summary>Replaces size and pixels with decoded 8-bit RGBA rows, top row first.</summary>
        internal void FromRgbaTopDown(byte[] rgba, int width, int height)
        {
            Reinitialize(width, height);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    int o = ((height - 1 - y) * width + x) * 4;
                    _pixels[y * width + x] = new Color(rgba[o] / 255f, rgba[o + 1] / 255f, rgba[o + 2] / 255f, rgba[o + 3] / 255f);
                }
        }
    }

    public sealed class Texture2DArray : Texture
    {
        public Texture2DArray(int width, int height, int depth, TextureFormat textureFormat, bool mipChain)
            : this(width, height, depth, textureFormat, mipChain, false) { }
        public Texture2DArray(int width, int height, int depth, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            _width = width; _height = height;
            this.depth = depth;
            format = textureFormat;
        }
        public int depth { get; }
        public TextureFormat format { get; }
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }
    }

    public class RenderTexture : Texture
    {
        /// <summary>A blank placeholder render target of one pixel.</summary>
        private RenderTexture() : this(1, 1, 0, RenderTextureFormat.Default) { }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            _width = width; _height = height;
            this.depth = depth;
            this.format = format;
        }

        public static RenderTexture active { get; set; }
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public bool Create() => true;
        public void Release() { }

        internal static int BytesPerPixel(RenderTextureFormat f) => f switch
        {
            RenderTextureFormat.R8 => 1,
            RenderTextureFormat.RHalf => 2,
            RenderTextureFormat.ARGBHalf or RenderTextureFormat.RGFloat or RenderTextureFormat.ARGB64 => 8,
            RenderTextureFormat.ARGBFloat => 16,
            _ => 4,
        };
    }

    public class Sprite : Object
    {
        public Rect rect { get; private set; }

        /// <summary>A blank placeholder sprite of one pixel.</summary>
        internal Sprite() { rect = new Rect(0, 0, 1, 1); }
    }

    public class Camera : Behaviour
    {
        private static readonly List<Camera> s_all = new List<Camera>();

        public Camera() { lock (s_all) s_all.Add(this); }

        /// <summary>The first live, enabled camera.</summary>
        public static Camera main
        {
            get
            {
                lock (s_all)
                {
                    s_all.RemoveAll(c => c == null);
                    foreach (var c in s_all) if (c.enabled) return c;
                    return null;
                }
            }
        }

        /// <summary>Only set while a camera renders, which never happens here.</summary>
        public static Camera current => null;

        public float fieldOfView { get; set; } = 60f;
        public RenderTexture targetTexture { get; set; }
        private float aspect => pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight;
        /// <summary>
        /// Fixed at Unity's defaults of 0.3 and 1000; in Unity nearClipPlane and farClipPlane are
        /// public and can be set.
        /// </summary>
        private const float nearClipPlane = 0.3f, farClipPlane = 1000f;
        private int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        private int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;

        private float HalfHeightAt(float distance) => distance * (float)Math.Tan(fieldOfView * Math.PI / 360.0);

        /// <summary>Camera space: the transform's local space, looking along +z.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var p = transform.InverseTransformPoint(position);
            float h = HalfHeightAt(p.z);
            if (h == 0) return new Vector3(0.5f, 0.5f, p.z);
            return new Vector3(0.5f + p.x / (h * aspect) * 0.5f, 0.5f + p.y / h * 0.5f, p.z);
        }

        private Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float h = HalfHeightAt(position.z);
            var local = new Vector3((position.x - 0.5f) * 2f * h * aspect, (position.y - 0.5f) * 2f * h, position.z);
            return transform.TransformPoint(local);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position) => new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z);
        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));

        public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewportPoint(position));
        private Ray ViewportPointToRay(Vector3 position)
        {
            var near = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            var far = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane + 1f));
            return new Ray(near, (far - near).normalized);
        }

        /// <summary>OpenGL-style perspective projection, as the engine reports it.</summary>
        public Matrix4x4 projectionMatrix
        {
            get
            {
                float n = nearClipPlane, f = farClipPlane;
                float cot = 1f / (float)Math.Tan(fieldOfView * Math.PI / 360.0);
                return new Matrix4x4 { m00 = cot / aspect, m11 = cot, m22 = -(f + n) / (f - n), m23 = -2f * f * n / (f - n), m32 = -1f };
            }
        }

        /// <summary>World to camera space, with the camera looking down -z as in OpenGL.</summary>
        public Matrix4x4 worldToCameraMatrix => Matrix4x4.Scale(new Vector3(1, 1, -1)) * transform.worldToLocalMatrix;
    }

    public static class GL
    {
        public const int QUADS = 7;

        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadOrtho() { }
        public static void MultMatrix(Matrix4x4 m) { }
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Color(Color c) { }
        public static void TexCoord(Vector3 v) { }
        public static void TexCoord2(float x, float y) { }
        public static void Vertex(Vector3 v) { }
        public static void Vertex3(float x, float y, float z) { }
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth = 1f) { }
        /// <summary>
        /// Returned unchanged; Unity adjusts the matrix to the graphics API, for example flipping Y
        /// or remapping depth on Direct3D.
        /// </summary>
        public static Matrix4x4 GetGPUProjectionMatrix(Matrix4x4 proj, bool renderIntoTexture) => proj;
    }

    public static class Graphics
    {
        public static void CopyTexture(Texture src, int srcElement, Texture dst, int dstElement) { }
        public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix) { }
    }

    public static class RenderSettings
    {
        /// <summary>A scene's render settings hold a skybox material: a blank placeholder.</summary>
        public static Material skybox { get; set; } = new Material(Shader.Find("Skybox/Procedural")) { name = "Default-Skybox" };
    }

    public class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
        public Color color { get; set; } = Color.white;
    }

    public class ParticleSystem : Component
    {
        private float _startSize = 1f, _startLifetime = 5f, _startLifetimeMul = 1f, _startSpeedMul = 1f;
        private MinMaxGradient _startColor = new MinMaxGradient(Color.white);
        private MinMaxCurve _rateOverTime = 10f;
        private float _rateOverTimeMul = 1f, _rateOverDistanceMul = 1f, _forceY;
        private readonly List<Burst> _bursts = new List<Burst>();
        private bool _playing;
        private float _time;

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ForceOverLifetimeModule forceOverLifetime => new ForceOverLifetimeModule(this);
        public bool isPlaying => _playing;

        public void Play() => _playing = true;
        public void Stop() => _playing = false;
        public void Clear() { }
        /// <summary>Nothing is simulated: emitted particles are not kept.</summary>
        public void Emit(int count) { }
        public void Emit(EmitParams emitParams, int count) { }
        /// <summary>
        /// Only the time is stored; Unity advances the particles by t seconds.
        /// </summary>
        public void Simulate(float t) => _time = t;

        public struct MainModule
        {
            private readonly ParticleSystem _ps;
            internal MainModule(ParticleSystem ps) { _ps = ps; }
            public MinMaxCurve startSize { get => _ps._startSize; set => _ps._startSize = value.constant; }
            public MinMaxCurve startLifetime { get => _ps._startLifetime; set => _ps._startLifetime = value.constant; }
            public float startLifetimeMultiplier { get => _ps._startLifetimeMul; set => _ps._startLifetimeMul = value; }
            public float startSpeedMultiplier { get => _ps._startSpeedMul; set => _ps._startSpeedMul = value; }
            public MinMaxGradient startColor { get => _ps._startColor; set => _ps._startColor = value; }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem _ps;
            internal EmissionModule(ParticleSystem ps) { _ps = ps; }
            public MinMaxCurve rateOverTime { get => _ps._rateOverTime; set => _ps._rateOverTime = value; }
            public float rateOverTimeMultiplier { get => _ps._rateOverTimeMul; set => _ps._rateOverTimeMul = value; }
            public float rateOverDistanceMultiplier { get => _ps._rateOverDistanceMul; set => _ps._rateOverDistanceMul = value; }
            public Burst GetBurst(int index) => index < _ps._bursts.Count ? _ps._bursts[index] : default;
            public void SetBurst(int index, Burst burst)
            {
                while (_ps._bursts.Count <= index) _ps._bursts.Add(default);
                _ps._bursts[index] = burst;
            }
        }

        public struct ForceOverLifetimeModule
        {
            private readonly ParticleSystem _ps;
            internal ForceOverLifetimeModule(ParticleSystem ps) { _ps = ps; }
            public float yMultiplier { get => _ps._forceY; set => _ps._forceY = value; }
        }

        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant) { this.constant = constant; }
            public float constant { get; set; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            private readonly Color _min, _max;
            public MinMaxGradient(Color color) { _min = color; _max = color; }
            public MinMaxGradient(Color min, Color max) { _min = min; _max = max; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        public struct Burst
        {
            public MinMaxCurve count { get; set; }
        }

        public struct EmitParams
        {
            public Vector3 position { get; set; }
        }
    }

    public static class ScreenCapture
    {
        /// <summary>Nothing is rendered: the capture is a blank texture of the screen's size.</summary>
        public static Texture2D CaptureScreenshotAsTexture() =>
            new Texture2D(Screen.width, Screen.height, TextureFormat.RGBA32, false) { name = "Screenshot" };
    }

    /// <summary>Image files through the served stb ports: real PNG/JPG bytes of the pixels.</summary>
    public static class ImageConversion
    {
        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            var data = tex.ToRgbaTopDown(true);
            using var ms = new System.IO.MemoryStream();
            new StbImageWriteSharp.ImageWriter().WritePng(data, tex.width, tex.height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms);
            return ms.ToArray();
        }

        public static byte[] EncodeToJPG(this Texture2D tex) => EncodeToJPG(tex, 75);
        public static byte[] EncodeToJPG(this Texture2D tex, int quality)
        {
            var data = tex.ToRgbaTopDown(false);
            using var ms = new System.IO.MemoryStream();
            new StbImageWriteSharp.ImageWriter().WriteJpg(data, tex.width, tex.height, StbImageWriteSharp.ColorComponents.RedGreenBlue, ms, Math.Clamp(quality, 1, 100));
            return ms.ToArray();
        }

        /// <summary>Decodes PNG/JPG/... bytes into the texture, which takes the image's size.</summary>
        public static bool LoadImage(this Texture2D tex, byte[] data) => LoadImage(tex, data, false);
        /// <summary>
        /// markNonReadable is ignored, while Unity drops the CPU copy of the pixels. On bytes that
        /// do not decode, the texture keeps its old size and pixels; Unity instead replaces it with
        /// a small red question-mark image.
        /// </summary>
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
        {
            try
            {
                var img = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
                tex.FromRgbaTopDown(img.Data, img.Width, img.Height);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
    public enum IndexFormat { UInt16 = 0, UInt32 = 1 }
    public enum RenderQueue { Background = 1000, Geometry = 2000, AlphaTest = 2450, GeometryLast = 2500, Transparent = 3000, Overlay = 4000 }
    public enum CompareFunction { Disabled = 0, Never = 1, Less = 2, Equal = 3, LessEqual = 4, Greater = 5, NotEqual = 6, GreaterEqual = 7, Always = 8 }
    public enum BlendMode { Zero = 0, One = 1, DstColor = 2, SrcColor = 3, OneMinusDstColor = 4, SrcAlpha = 5, OneMinusSrcColor = 6, DstAlpha = 7, OneMinusDstAlpha = 8, SrcAlphaSaturate = 9, OneMinusSrcAlpha = 10 }

    public class RenderPipelineAsset : ScriptableObject { }

    public static class GraphicsSettings
    {
        public static RenderPipelineAsset renderPipelineAsset { get; set; } = new UnityEngine.Rendering.Universal.UniversalRenderPipelineAsset();
    }

    public sealed class VolumeProfile : ScriptableObject { }

    public class Volume : Behaviour
    {
        public float weight { get; set; } = 1f;
        public VolumeProfile sharedProfile { get; set; }
    }

    /// <summary>A finished read-back of a blank render target: zero bytes of the texture's size.</summary>
    public struct AsyncGPUReadbackRequest
    {
        private readonly int _bytes;
        internal AsyncGPUReadbackRequest(int bytes) { _bytes = bytes; }
        public bool hasError => false;
        public NativeArray<T> GetData<T>(int layer = 0) where T : unmanaged
        {
            unsafe { return new NativeArray<T>(_bytes / sizeof(T), Allocator.Temp); }
        }
    }

    public static class AsyncGPUReadback
    {
        /// <summary>Answers at once: the callback runs before Request returns.</summary>
        public static AsyncGPUReadbackRequest Request(Texture src, int mipIndex = 0, Action<AsyncGPUReadbackRequest> callback = null)
        {
            int bpp = src is RenderTexture rt ? RenderTexture.BytesPerPixel(rt.format)
                : src is Texture2D t2 ? Texture2D.BytesPerPixel(t2.format) : 4;
            var req = new AsyncGPUReadbackRequest(Math.Max(1, src.width >> mipIndex) * Math.Max(1, src.height >> mipIndex) * bpp);
            callback?.Invoke(req);
            return req;
        }
    }
}

namespace UnityEngine.Rendering.Universal
{
    public enum MsaaQuality { Disabled = 1, _2x = 2, _4x = 4, _8x = 8 }

    public class UniversalRenderPipelineAsset : RenderPipelineAsset
    {
        public int msaaSampleCount { get; set; } = 1;
        public float renderScale { get; set; } = 1f;
    }
}

namespace UnityEngine.TextCore.LowLevel
{
    public enum GlyphRenderMode { SMOOTH_HINTED = 4121, SMOOTH = 4117, RASTER_HINTED = 4105, RASTER = 4101, SDF = 4134, SDF8 = 8230, SDF16 = 16422, SDF32 = 32806, SDFAA_HINTED = 4169, SDFAA = 4165 }
}

namespace UnityEngine.U2D
{
    public class SpriteAtlas : Object
    {
        private readonly Dictionary<string, Sprite> _sprites = new Dictionary<string, Sprite>();

        /// <summary>A placeholder atlas holds a blank sprite under every name.</summary>
        public Sprite GetSprite(string name)
        {
            // Unity returns null for a name the atlas lacks and a fresh clone on each call. Here
            // every name gives a sprite, and the same object comes back on each call for that
            // name.
            if (!_sprites.TryGetValue(name, out var s))
                _sprites[name] = s = new Sprite();
            s.name = name;
            return s;
        }
    }
}

namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat { None = 0, R8_UNorm = 5, R8G8B8A8_UNorm = 8, R16_SFloat = 45 }
}
