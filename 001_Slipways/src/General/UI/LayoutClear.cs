/*
 * Extension that removes auto-layout from a UI hierarchy. It forces an immediate layout rebuild so
 * the current sizes and positions are worked out. It then destroys every component of the listed
 * layout types on the root and its active descendants.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.General.UI;

public static class LayoutClear
{
    /// <summary>
    /// Matching also covers subclasses, so LayoutGroup here catches horizontal, vertical and grid
    /// groups.
    /// </summary>
    private static readonly Type[] RemovedTypes =
    {
        typeof(ContentSizeFitter), 
        typeof(LayoutGroup),
        typeof(LayoutElement),
        typeof(LayoutExtensions.ContentFit)
    };

    public static void RemoveLayoutComponents(this Component rootComponent)
    {
        var root = rootComponent.GetComponent<RectTransform>();
        
        // Rebuilding first leaves each rect at its final laid-out size before the components that
        // drive it are removed.
        LayoutRebuilder.ForceRebuildLayoutImmediate(root);
        foreach (var removedType in RemovedTypes)
        {
            var components = root.GetComponentsInChildren(removedType);
            foreach (var component in components)
            {
                // Unity defers Destroy to the end of the frame, so the components still exist
                // until then.
                UnityEngine.Object.Destroy(component);
            }
        }
    }
}
