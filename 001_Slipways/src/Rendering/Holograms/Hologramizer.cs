using System.Linq;
using Slipways.Rendering.Holograms;
using UnityEngine;

namespace Slipways.Rendering.Holograms;

/// <summary>
/// Applies a hologram material to object hierarchies.
/// It has a _referenceColor used for tracking what the 'correct' color is.
/// </summary>

public class Hologramizer
{
    public static readonly int BaseColor       = Shader.PropertyToID("_BaseColor");
    public static readonly int HologramLayer   = LayerMask.NameToLayer("Hologram");

    Material _material;
    Color _referenceColor;

    /// <param name="material">The material we're going to be applying if this is going to hologramize.</param>
    public Hologramizer (Material material)
    {
        // A copy, so SetColor changes only objects made by this instance and not the shared source
        // material.
        _material = new Material(material);
        _referenceColor = material.GetColor(BaseColor);
    }

    public void Apply (Transform transform)
    {
        // Also includes inactive children, so objects that become visible later are converted too.
        var renderers = transform.GetComponentsInChildren<MeshRenderer>();

        foreach (var mr in renderers)
        {
            var desiredBehavior = DVHologramBehavior.HologramBehavior.UseHologramMaterial;

            var dvBehavior = mr.GetComponent<DVHologramBehavior>();
            if (dvBehavior != null) desiredBehavior = dvBehavior.behavior;

            if (desiredBehavior == DVHologramBehavior.HologramBehavior.UseOriginalMaterial) continue;
            if (desiredBehavior == DVHologramBehavior.HologramBehavior.Remove)
            {
                // Destroy happens at the end of the frame, so children of this object may still be
                // handled in this loop.
                UnityEngine.Object.Destroy(mr.gameObject);
                continue;
            }
            
            var count = mr.sharedMaterials.Length;
            // Every material slot gets the same copy, keeping the submesh count.
            mr.sharedMaterials = Enumerable.Repeat(_material, count).ToArray();
            // NameToLayer returns -1 when the layer does not exist; setting the layer then fails.
            mr.gameObject.layer = (int)HologramLayer;            
        }
    }

    public void SetColor (Color color) => _material.SetColor(BaseColor, color);

    public void RestoreColor () => _material.SetColor(BaseColor, _referenceColor);
}
