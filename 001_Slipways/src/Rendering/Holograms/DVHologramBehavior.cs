/*
 * A marker component that `Hologramizer.Apply` reads from a `MeshRenderer`'s GameObject to choose
 * how that renderer is treated: get the hologram material (the default when there is no marker),
 * keep its own materials, or have its GameObject destroyed.
 */
using UnityEngine;

namespace Slipways.Rendering.Holograms;

public class DVHologramBehavior : MonoBehaviour
{
    public enum HologramBehavior
    {
        UseHologramMaterial,
        UseOriginalMaterial,
        Remove,
    }

    public HologramBehavior behavior;

    public static DVHologramBehavior UseOriginalMaterialOn (MeshRenderer mr)        => Modify(mr.gameObject,  HologramBehavior.UseOriginalMaterial);
    public static DVHologramBehavior UseOriginalMaterialOn (GameObject gob)         => Modify(gob,            HologramBehavior.UseOriginalMaterial);

    /// <summary>
    /// Each call adds a new component without checking for an existing one, so calling it twice
    /// leaves two markers on the same GameObject.
    /// </summary>
    public static DVHologramBehavior Modify (GameObject gob, DVHologramBehavior.HologramBehavior desiredBehavior)
    {
        var behavior = gob.AddComponent<DVHologramBehavior>();
        behavior.behavior = desiredBehavior;
        return behavior;
    }
}
