/*
 * A region map made from a texture and radial falloffs. The model reads its settings, caches the
 * texture and rotation terms once the world is fully set up, and answers whether a world position
 * lies inside the region by sampling the texture's alpha. The view sets up a quad and a material
 * with the same settings, plus the fog-of-war mask. The same 238 factor appears in the CPU
 * sampling, the quad scale and the shader's mask scale.
 */
using Meve.Worlds.Models;
using Meve.Worlds.Attributes;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.Views;
using UnityEngine;
using Newtonsoft.Json;
using Slipways.General;
using Slipways.Main.Things.Nodes;
using System.Collections.Generic;
using Slipways.Main.Scripts;

namespace Slipways.Main.Things.Regions;

[SpawnsView(typeof(VTextureBasedRegions))]
public class TextureBasedRegions : Model
{
    #nullable disable
    #region data

    [Saved]
    public TextureSettings Settings { get; private set; }

    [System.Serializable]
    [JsonObject(MemberSerialization.OptOut)]
    public class TextureSettings
    {
        public float Rotation { get; set; }
        public Vector2 Offset { get; set; } = Vector2.zero;
        public float Scale { get; set; } = 1;
        public float Threshold { get; set; } = 0.5f;

        public string TexturePath { get; set; }
        public string RenderMaterialPath { get; set; }

        public float ZeroRadius { get; set; }
        public float BaseRadius { get; set; }
        public float OneRadius { get; set; }

        public void ApplyToMaterial(Material m)
        {
            // The texture is loaded again each time this method runs.
            var texture = UnityEngine.Resources.Load<Texture2D>(this.TexturePath);

            m.SetTexture("_RegionMap", texture);
            m.SetVector("_RegOffset", (Vector4)this.Offset);
            m.SetFloat("_RegRotation", this.Rotation);
            m.SetFloat("_RegScale", this.Scale);
            m.SetFloat("_RegThreshold", this.Threshold);

            m.SetFloat("_ZeroRadius", this.ZeroRadius);
            m.SetFloat("_BaseRadius", this.BaseRadius);
            m.SetFloat("_OneRadius", this.OneRadius);
        }

        public static TextureSettings From(IDictionary<object, object> dict)
            => new TextureSettings().FillFieldsFromPythonDict(dict);
    }

    #endregion

    #region methods

    // caching idk
    private Texture2D _valueTexture;
    private Vector2 _uvCorrection;
    private float _invMaskScale;
    private float _cos;
    private float _sin;
    private Vector2 _offset;

    // cache over world positions
    private Dictionary<Vector2, float> _valueCache = new();

    private TextureBasedRegions() { } // for serialization

    public TextureBasedRegions(TextureSettings settings)
    {
        this.Settings = settings;
    }

    public TextureBasedRegions(IDictionary<object, object> settings)
    {
        this.Settings = TextureSettings.From(settings);
    }

    protected override void OnInitialize()
    {
        // Makes this model reachable from scripts under the name "regions".
        G.Scripting.RegisterGlobal("regions", this);
    }

    protected override void OnFullyInitialized()
    {
        // ValueAt depends on these cached fields, so it must not run before this method.
        var t = this.Settings;

        // textures cache up
        _valueTexture = UnityEngine.Resources.Load<Texture2D>(t.TexturePath);

        // min value, two per pixel
        _uvCorrection = Vector2.one / (2 * _valueTexture.width);

        _invMaskScale = 1 / 238.0f;

        // Mathf trig takes radians, so Rotation is in radians.
        _cos = Mathf.Cos(t.Rotation);
        _sin = Mathf.Sin(t.Rotation);
        _offset = new Vector2(0.5f, 0.5f) + t.Offset - _uvCorrection;
    }

    /// <summary>
    /// Local mask value at world position in [-threshold; 1 - threshold], result > 0 means region
    /// </summary>
    public float ValueAt(Vector2 worldPos)
    {
        // Positions are divided by 238 and multiplied by Scale, rotated, and then shifted into
        // texture coordinates.
        var ret = worldPos * _invMaskScale;
        ret *= this.Settings.Scale;

        // rotate
        ret = new Vector2(
            _cos * ret.x - _sin * ret.y,
            _sin * ret.x + _cos * ret.y);

        // takes [-0.5; 0.5] somesuch to [0; 1]
        ret += _offset;

        // texture value
        var mask = _valueTexture.GetPixelBilinear(ret.x, ret.y).a;

        // radial bonus value
        var magn = worldPos.magnitude;
        // InverseLerp clamps to [0,1], so the radial term oner − zert stays in [-1,1]. For
        // example, with ZeroRadius 0, BaseRadius 100, OneRadius 200 and magn 50: zert = 0.5 and
        // oner = 0, so 0.5 is subtracted.
        var zert = Mathf.InverseLerp(Settings.BaseRadius, Settings.ZeroRadius, magn);
        var oner = Mathf.InverseLerp(Settings.BaseRadius, Settings.OneRadius, magn);

        return mask + (oner - zert) - Settings.Threshold;
    }

    public bool PresentAt(Vector2 worldPos)
    {
        return this.ValueAt(worldPos) > 0;
    }

    /// <summary>
    /// Local mask value at model position in [-threshold; 1 - threshold], etc
    /// </summary>
    public float ValueFor(IPositionedModel model)
    {
        var pos = model.Position;
        // Entries are keyed on the exact position and never removed. A model that has moved gets a
        // new entry, and the old one stays.
        if (_valueCache.TryGetValue(pos, out float cached))
            return cached;

        float value = this.ValueAt(pos);
        _valueCache[pos] = value;
        return value;
    }

    public bool PresentFor(IPositionedModel model)
    {
        return this.ValueFor(model) > 0;
    }

    #endregion
}

[UsesPrefab("Campaign/VTextureBasedRegions")]
public class VTextureBasedRegions : View<TextureBasedRegions>
{
    #nullable disable

    public Transform quadTransform;
    public MeshRenderer regionRenderer;

    protected override void OnMount()
    {
        // The quad uses the same 238 factor that ValueAt divides by, so the rendered map and the
        // CPU samples line up.
        this.quadTransform.localScale = Vector3.one * 238;

        this.regionRenderer.material = UnityEngine.Resources.Load<Material>(
            this.Target.Settings.RenderMaterialPath);

        // The mask texture and scale are set first, then ApplyToMaterial adds the region settings
        // to the same material.
        var mask = World.Only<Fogs.FogOfWar>().Mask;
        this.regionRenderer.material.SetTexture("_MaskTexture", mask);
        this.regionRenderer.material.SetFloat("_MaskScale", 238);
        this.Target.Settings.ApplyToMaterial(this.regionRenderer.material);
    }
}
