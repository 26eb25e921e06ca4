using System.Collections.Generic;
using System.Reflection;
using Slipways.General.Configs;
using Slipways.Rendering.Planets.TerrainTypes;
using UnityEngine;
using static Slipways.Main.Generation.PlanetEngines;
using Blended = Slipways.Main.Things.Planets.Views.PlanetBlending;

namespace Slipways.Main.Generation;

public class EngineConfig : Config
{
    public PlanetTerrainsData terrains;

    /// <summary>
    /// The raw underlying values for external code to use to get handles dynamically.
    /// </summary>
    private IReadOnlyDictionary<string, object> _rawConfigValues;

    /// <summary>
    /// Copies the values so later changes to the caller's dictionary don't affect tagged lookups.
    /// </summary>
    public EngineConfig(IReadOnlyDictionary<string, object> values) : base(values)
    {
        // Keep a copy of the raw values for lookups by tagged key.
        var rawValues = new Dictionary<string, object>();
        foreach (var kv in values)
            rawValues[kv.Key] = kv.Value;
        _rawConfigValues = rawValues;
    }


    public Blended BlendingConfig(Material mat)
    {
        return GetTaggedKey<Blended>("blending", mat);
    }

    public Material ZoomedVersion(Material mat)
    {
        return GetTaggedKey<Material>("closeup", mat);
    }

    private T GetTaggedKey<T>(string baseName, Material mat)
    {
        var tag = MaterialTag(mat);
        // Untagged materials use the bare key; tag "x" on base "closeup" gives key "closeup.x".
        var name = tag == null ? baseName : $"{baseName}.{tag}";
        if (_rawConfigValues.ContainsKey(name))
            return ExtractValueOfType<T>(_rawConfigValues[name]);
        // A missing key yields default, null for Material and Blended, rather than throwing.
        return default;
    }

    /// <summary>
    /// Only public instance fields of type Material are replaced; null fields stay null.
    /// </summary>
    public void CloneMaterials(string postfix)
    {
        var fields = GetType().GetFields(BindingFlags.Public | BindingFlags.Instance);
        foreach (var field in fields)
        {
            if (field.FieldType == typeof(Material))
            {
                var material = (Material)field.GetValue(this);
                if (material != null)
                {
                    var clone = CloneMaterial(material, postfix);
                    // Swaps each field to its own clone so edits to it don't reach the shared
                    // source material.
                    field.SetValue(this, clone);
                }
            }
        }
    }

    /// <summary>
    /// Basic protected helper method to clone a material, using the given postfix to
    ///    append a name to clarify that things have diverged (even though they share
    ///    a source definition at this point).
    /// </summary>
    protected Material CloneMaterial(Material source, string postfix)
    {
        var clone = new Material(source);
        // A clone of "Rock" with postfix "a" is named "Rock[a]".
        clone.name = $"{clone.name}[{postfix}]";
        return clone;
    }
}
